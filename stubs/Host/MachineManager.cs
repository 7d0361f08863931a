// Stand-in for the host program's machine manager: the host sets its providers and registers each
// crib's machine; the plug-in asks it for stations and bins, issues through it and reports errors to it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Csla.WORMapper;
using ValviVik.ATR.Data;

namespace ValviVik.ATR.Hardware
{
    public class MachineManager
    {
        private readonly Dictionary<int, IIssue> _machines = new Dictionary<int, IIssue>();

        public static MachineManager GlobalManager { get; } = new MachineManager();

        /// <summary>crib -> station number</summary>
        public Func<int, int> StationNumberProvider { get; set; }

        /// <summary>crib -> its bins</summary>
        public Func<int, IEnumerable<string>> CribBinProvider { get; set; }

        public void Register(int crib, IIssue machine)
        {
            _machines[crib] = machine;
        }

        /// <summary>Hands the issue to the machine registered for the bin's crib.</summary>
        public bool Issue(string cribBin, int quantity, int currentBinQty)
        {
            return _machines[int.Parse(cribBin.Split('-')[0])].Issue(cribBin, quantity, currentBinQty);
        }

        public void OnMachineError(string caption, string message, Exception exception)
        {
            Console.Error.WriteLine("{0}: {1} ({2})", caption, message, exception.Message);
        }

        public void OnMachineError(string caption, string message, MessageBoxButtons buttons, Exception exception)
        {
            OnMachineError(caption, message, exception);
        }

        /// <summary>The requested bins of the crib, each quantity raised to at least its default quantity.</summary>
        public Dictionary<string, int> StandardStock(Dictionary<string, int> binQuantities, int crib)
        {
            return binQuantities.Where(b => b.Key.Split('-')[0] == crib.ToString()).ToDictionary(b => b.Key, b =>
            {
                var station = WORMapperBusinessBase<STATION>.Get(b.Key);
                return station == null ? b.Value : Math.Max(b.Value, station.EffectiveDefaultQty);
            });
        }
    }
}
