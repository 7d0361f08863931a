using System;
using System.Collections.Generic;
using ATR.DateTime.Helpers;
using Csla.WORMapper;
using ValviVik.ATR.ApplicationInfo;
using ValviVik.ATR.Controls.Interfaces;
using ValviVik.ATR.Data;
using ValviVik.ATR.Hardware;
using ValviVik.ATR.MachineManagement;
using ValviVik.ATR.MachineManagement.Hardware;
using ValviVik.ATR.MachineManagement.MachineSpecificBL;
using ValviVik.ATR.BusinessObjects;
using QueryStatus = ValviVik.ATR.MachineManagement.QueryStatus;
using System.Linq;

namespace ModuLockHardware
{
    [FriendlyName("ProLock")]
    public class ProLockerMachine : IMachine, IAdjust, ICount, IIssue, IReturn
    {
        public void Initialize()
        {
            // Settings are looked up per crib, so Crib must be set before Initialize; the same
            // crib gets the same settings object each time.
            _settings = Properties.Settings.Default.GetCribSettings(Crib, typeof(ProLockerMachine)) as Properties.Settings;
            _hardware.Initialize();
        }

        #region Boilerplate
        public event ReceiveReporter Received;

        public IMachineHardwareInterface HardwareInterface
        {
            get { return _hardware; }
            // A hardware interface of any other type leaves the field null.
            set { _hardware = value as ModulockCAInterface; }
        }

        public int Crib
        {
            get { return _hardware.Crib; }
            set { _hardware.Crib = value; }
        }
        #endregion

        private Properties.Settings _settings;
        private ModulockCAInterface _hardware;

        public ValviVik.ATR.Hardware.IssueMode MachineIssueMode
        {
            get { return IssueMode.BinToBin; }
        }

        public int CribType
        {
            // Must match the value GetCribType returns for this machine type in the settings
            // class.
            get { return (int)CribTypeModel.ProLock; }
        }

        public ProLockerMachine()
        {
            _hardware = new ModulockCAInterface();
        }

        public void Dispose()
        {
            _hardware.Dispose();
        }

        public bool Adjust(string cribBin, int newQuantity)
        {
            return true;
        }

        public bool Issue(string cribBin, int quantity, int currentBinQty)
        {
            ModulockCAInterface.BinOpenInfo specifics = _hardware.GetHardwareAddressFromCribBin(cribBin) as ModulockCAInterface.BinOpenInfo;

            List<int> locks = new List<int>();
            // Quantity 0 with bin quantity 0 means open every locker of the bin; Stock and the
            // receive helper both rely on this call shape to open whole bins.
            if (quantity == 0 && currentBinQty == 0)
            {
                //issue all from this bin
                int total = specifics.Joined*specifics.Grouped;
                for (int itemNum = 0; itemNum < total; itemNum++)
                    locks.Add(specifics.StartingLocker + itemNum - 1);
            }
            else
            {
                int holder = specifics.StartingLocker;
                int actualNumberToOpen = 1;
                if (specifics.Grouped > 1)
                {
                    int itemsPerLocker = 1;
                    var bin = WORMapperBusinessBase<STATION>.Get(cribBin);
                    if (bin != null)
                    {
                        itemsPerLocker = bin.EffectiveDefaultQty;
                        // One group per default quantity, a part quantity counting as a whole
                        // group; when the bin record is missing, one group is opened whatever the
                        // quantity.
                        actualNumberToOpen = (quantity + itemsPerLocker - 1)/itemsPerLocker;
                    }

                    // Lockers in a group are counted from the far end: with Joined 2, Grouped 3, 2
                    // items per locker and 4 items left, holder = start + 2*(3-2) = start+2, so
                    // the next full group is opened first.
                    holder += specifics.Joined*(specifics.Grouped - currentBinQty/itemsPerLocker);
                }

                // Each opened group spans Joined physical lockers, so the count is scaled before
                // the lock numbers are listed.
                actualNumberToOpen *= specifics.Joined;
                for (int itemNum = 0; itemNum < actualNumberToOpen; itemNum++)
                    locks.Add(holder + itemNum - 1);
            }
            // Success means only that VendSelection returned something, not that any door reported
            // open.
            return _hardware.VendSelection(locks) != null;
        }

        /// <summary>
        /// Used for ProLockers only, this method will cause ATR to allow the user to choose the amount to issue in any bin where an item is stored in a group
        /// (since those items are more important). MultiLockers and StandardBins shall default to issuing the default qty.
        /// The settings also allows for this setting to be changed by turning on "SmartLockers"
        /// </summary>
        /// <param name="cribBin">The bin in question</param>
        /// <returns>True if the user is able to choose quantity, FALSE otherwise</returns>
        public bool UserChoosesIssueQuantity(string cribBin)
        {
            // A bin name with a 'g' or 'G' lets the user choose the quantity; other bins allow it
            // only when SmartLockers is on.
            if (cribBin.Contains('g') || cribBin.Contains('G') || _settings.SmartLockers) return true; //for ProLockers only

            return false;
        }

        /// <summary>
        /// This method will allow the first locker to be used for any return.
        /// </summary>
        /// <param name="cribBin">The crib/bin to return to</param>
        /// <param name="quantity">The amount to return, in unit amounts</param>
        /// <returns>True if successful, false otherwise</returns>
        public bool Return(string cribBin, int quantity)
        {
            ModulockCAInterface.BinOpenInfo specifics = _hardware.GetHardwareAddressFromCribBin(cribBin) as ModulockCAInterface.BinOpenInfo;

            List<int> locks = new List<int>();

            int holder = specifics.StartingLocker;
            int actualNumberToOpen = 1;
            int itemsPerLocker = 1;
            if (specifics.Grouped > 1)
            {
                int currentQty = 0;
                var bin = WORMapperBusinessBase<STATION>.Get(cribBin);
                if (bin != null)
                {
                    itemsPerLocker = bin.EffectiveDefaultQty;
                    currentQty = bin.BinQuantity.GetValueOrDefault(0)/itemsPerLocker;
                }

                // A return goes to the empty slots just behind the ones still full, found by
                // subtracting both the stock on hand and the returned groups from Grouped, and
                // opens one group for each returned group, a part quantity counting as a whole.
                actualNumberToOpen = (quantity + itemsPerLocker - 1)/itemsPerLocker;
                holder += specifics.Joined * (specifics.Grouped - currentQty - actualNumberToOpen);
            }

            actualNumberToOpen *= specifics.Joined;
            for (int itemNum = 0; itemNum < actualNumberToOpen; itemNum++)
                locks.Add(holder + itemNum - 1);
            
            
            return _hardware.VendSelection(locks) != null;
        }

        /// <summary>
        /// Given a Dictionary of bins (string) and quanities (int), this method will determine that standard stocking quantities should be followed,
        /// set the bins to at least those quanties, and then open the doors of those specific bins only.
        /// </summary>
        /// <param name="binQuanties">A Dictionary of bins (containing at least the shortage qty) to be stocked in a standard way</param>
        /// <returns>A Dictionary of only those Bins stocked by the hardware in the same format the param was provided</returns>
        public Dictionary<string, int> Stock(Dictionary<string, int> binQuanties)
        {
            var defaults = MachineManager.GlobalManager.StandardStock(binQuanties, Crib);

            //dictionary of things stocked
            Dictionary<string, int> stocked = new Dictionary<string, int>();

            //open each door that needs a refill
            foreach (var item in defaults)
            {
                // Only bins whose doors were sent an open command are reported as stocked.
                if (Issue(item.Key, 0, 0))
                    stocked.Add(item.Key, item.Value);
            }

            return stocked;
        }

        public void Receive(List<string> bins, ReceiveModes mode)
        {
            ProLockReceiveHelper helper = new ProLockReceiveHelper();

            helper.MyCrib = Crib;

            helper.Received += Helper_Received;

            helper.SpecialReceive(mode);

            // Unhooked after the receive so the helper holds no reference back to this machine.
            helper.Received -= Helper_Received;
        }

        private void Helper_Received(string cribBin, bool successful)
        {
            if (Received != null)
                Received(cribBin, successful);
        }

        public class ProLockReceiveHelper : ReceiveHelper
        {
            public ProLockReceiveHelper() : base(new Sorter()) { }

            #region Overrides of ReceiveHelper

            protected override bool HardwareAction(string bin)
            {
                // Goes through the global manager rather than this instance, so the issue lands on
                // whichever machine the manager maps the bin to.
                return MachineManager.GlobalManager.Issue(bin, 0, 0);
            }

            #endregion
        }
    }
}
