using System;

namespace ModuLockHost
{
    /// <summary>
    /// Example host: starts one machine of the plug-in and runs one command a line from standard input.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: ModuLockHost.exe MACHINE CRIB [NAME=VALUE]... [BIN[:DEFAULTQTY[:BINQTY[:CAPACITY]]]]...");
                return 1;
            }
            using (var host = new Host(args))
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    Console.WriteLine("> " + line);
                    Console.WriteLine(host.Run(line));
                }
            }
            return 0;
        }
    }
}
