// Stand-in for the CA door board (a device): writes one line for each open it is sent.
using System;
using System.Collections.Generic;

namespace CABoardInterface
{
    public class CABoardMultiOpen : IDisposable
    {
        private readonly string _port;
        private readonly int _baud;

        public CABoardMultiOpen(string port, int baud)
        {
            _port = port;
            _baud = baud;
        }

        public void OpenMultiple(List<int> doors, int burst)
        {
            Console.WriteLine("CA board {0}@{1}: open doors {2} ({3} ms)", _port, _baud, string.Join(",", doors), burst);
        }

        public void Dispose()
        {
        }
    }
}
