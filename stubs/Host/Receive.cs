// Stand-in for the host program's receive support: a helper that runs a machine's hardware action on
// each bin of its crib in the sorter's order and reports each result.
using System.Collections.Generic;
using System.Linq;
using ATR.DateTime.Helpers;
using ValviVik.ATR.ApplicationInfo;
using ValviVik.ATR.Controls.Interfaces;
using ValviVik.ATR.Hardware;

namespace ValviVik.ATR.Controls.Interfaces
{
    public delegate void ReceiveReporter(string cribBin, bool successful);
}

namespace ValviVik.ATR.ApplicationInfo
{
    public enum ReceiveModes
    {
        Standard
    }
}

namespace ATR.DateTime.Helpers
{
    public class Sorter
    {
        public IEnumerable<string> Sort(IEnumerable<string> bins)
        {
            return bins.OrderBy(b => b, System.StringComparer.Ordinal);
        }
    }
}

namespace ValviVik.ATR.BusinessObjects
{
    public abstract class ReceiveHelper
    {
        private readonly Sorter _sorter;

        protected ReceiveHelper(Sorter sorter)
        {
            _sorter = sorter;
        }

        public int MyCrib { get; set; }

        public event ReceiveReporter Received;

        public void SpecialReceive(ReceiveModes mode)
        {
            foreach (var bin in _sorter.Sort(MachineManager.GlobalManager.CribBinProvider(MyCrib)).ToList())
            {
                var result = HardwareAction(bin);
                if (Received != null) Received(bin, result);
            }
        }

        protected abstract bool HardwareAction(string bin);
    }
}
