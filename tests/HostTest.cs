using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ModuLockHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModuLockHardware.Tests
{
    /// <summary>
    /// Starts machines through the example host, as the host program joins them, and keeps what they
    /// write to standard output (the CA board) and standard error (machine errors).
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        private readonly TextWriter _out = Console.Out, _error = Console.Error;
        private readonly List<Host> _hosts = new List<Host>();
        protected readonly StringWriter Output = new StringWriter(), Errors = new StringWriter();

        protected HostTest()
        {
            Console.SetOut(Output);
            Console.SetError(Errors);
        }

        protected Host Start(params string[] args)
        {
            var host = new Host(args);
            _hosts.Add(host);
            return host;
        }

        /// <summary>The doors the CA board was told to open since the last call, one list per open.</summary>
        protected string Doors()
        {
            var doors = string.Join(" | ", Regex.Matches(Output.ToString(), "open doors ([0-9,]+)").Cast<Match>().Select(m => m.Groups[1].Value));
            Output.GetStringBuilder().Clear();
            return doors;
        }

        public virtual void Dispose()
        {
            _hosts.ForEach(h => h.Dispose());
            Console.SetOut(_out);
            Console.SetError(_error);
        }
    }
}
