using System;
using ValviVik.ATR.MachineManagement;
using ValviVik.ATR.MachineManagement.MachineSpecificBL;
using ValviVik.ATR.MachineManagement.Hardware;
using ValviVik.ATR.Hardware.MachineSpecificBL;
using ValviVik.ATR.Hardware;
using ValviVik.ATR;
using CommonResources;
using Csla.WORMapper;
using ValviVik.ATR.Data;
using System.Linq;

namespace ModuLockHardware
{
    /// <summary>
    /// Locker machine whose bins may span several joined doors; works out which doors to open from
    /// stock counts and drives them through ModuLockMachineInterface.
    /// </summary>
    [FriendlyName("ModuLock")]
    public class ModuLockMachine : IMachine, IAdjust, ICount, IIssue, IReturn
    {
        IMachineHardwareInterface _hardware;
        bool _smartLockers;

        public void Initialize()
        {
            // Settings are per crib, so Crib has to be assigned before Initialize.
            var settings = Properties.Settings.Default.GetCribSettings(this.Crib,  this.GetType()) as global::ModuLockHardware.Properties.Settings;
            _smartLockers = settings.SmartLockers;
            _hardware = new ModuLockMachineInterface(this.Crib);
            _hardware.Initialize();
        }

        public ValviVik.ATR.MachineManagement.Hardware.IMachineHardwareInterface HardwareInterface
        {
            get { return _hardware; }
            set { _hardware = value; }
        }

        public int Crib { get; set; }


        public IssueMode MachineIssueMode
        {
            get { return IssueMode.IssueAuto; }
        }

        public int CribType
        {
            get { return (int)CribTypeModel.ModuLock; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (_hardware != null) _hardware.Dispose();
        }

        #endregion

        public bool Adjust(string cribBin, int newQuantity)
        {
            return true;
        }

        //opens only nescessary lockers
        public bool Issue(string cribBin, int quantity, int currentBinQty)
        {
            //how many lockers to open
            int repeat = 1; 

            // A third part such as "5-10-3" means the bin spans 3 joined lockers starting at
            // locker 10.
            string[] cribBinParts = cribBin.Split('-');
            int joinedLockers = 1;
            
            //retrieve lock id from CribBin
            var address = ModuLockMachineInterface.GetHardwareAddress(cribBin) as Object[];
            // Index 3 of the hardware address is the locker ordinal parsed from the bin's second
            // part.
            var locker = (int)address[3];
            
            if (cribBinParts.Length == 3 && int.TryParse(cribBinParts[2], out joinedLockers))
            {//joined

                // Quantity 0 is the open-all request, as used by OpenAll, so every joined door
                // opens.
                if (quantity == 0)
                {
                    //open all lockers if there's no rule, quantity 0
                    repeat = joinedLockers;
                }
                else
                {
                    var station = WORMapperBusinessBase<STATION>.Get(cribBin);
                    // Each door holds EffectiveDefaultQty items, so integer division gives full
                    // doors now and the door reached after the take. Example: qty 10 per door, 25
                    // in bin, taking 7 gives current 2 and next (18/10)+1 = 2.
                    var currentLockerQuantity = currentBinQty/station.EffectiveDefaultQty;
                    var nextLockerQuantity = (currentBinQty - quantity)/station.EffectiveDefaultQty + 1;

                    // Without a configured capacity, the current count stands in for capacity.
                    var locker_capacity = !station.BinCapacity.HasValue ? currentBinQty /* Number of items in bin */ : station.BinCapacity.Value;

                    // locker capacity is the total number of items in the locker
                    // multiply by the number of smartLockers joined together 
                    // to get the total number of items in the smartLocker (CribBin ID)
                    // divide this total by the quantity per station to get the number of stations in the  smartlocker
                    // (at least one, since the current count standing in for capacity may fill less)
                    var stations_per_locker = Math.Max(1, locker_capacity / joinedLockers / station.EffectiveDefaultQty);
                    /* Logic for the scenario keep taking but we have more than one locker/door for one ciprobin where 
                       the server wants to only open the door that it thinks is half empty. This will open all the
                       related doors COUNT with an IF for efficiency
                    */
                    if (_smartLockers && joinedLockers > 1 && currentLockerQuantity != 0 && locker_capacity != 0)
                    {
                        //if we took an entire door, then get the next one
                        int indexOfFirstLocker = joinedLockers - ((currentLockerQuantity + stations_per_locker - 1) / stations_per_locker);
                        // Door index counted from the start: the fuller the bin, the lower the
                        // index, since doors empty from the first toward the last. Example: 3
                        // joined, 1 station per door, current 2 gives first index 1.
                        var indexOfNextLocker = joinedLockers - ((nextLockerQuantity + stations_per_locker - 1) / stations_per_locker);

                        // open the locker from the first door we need to open 
                        // to the one we need before this next issue action
                        locker += indexOfFirstLocker;
                        // Opens a run of doors from the first one still holding stock to the one
                        // the take will reach.
                        repeat = indexOfNextLocker - indexOfFirstLocker + 1;
                    }
                    /* End of locker group scope in SC */
                    else if (joinedLockers > 1)
                    {
                        //in case of joined lockers
                        int usedLockersNumber = joinedLockers - ((currentBinQty) / station.EffectiveDefaultQty);

                        // Clamped so the start door stays within the joined range when the count
                        // exceeds capacity or drops to zero.
                        if (usedLockersNumber < 0) usedLockersNumber = 0;
                        if (usedLockersNumber >= joinedLockers) usedLockersNumber = joinedLockers - 1;

                        locker += usedLockersNumber;

                        // One door per EffectiveDefaultQty taken, a part door counting as a whole
                        // one, capped by the doors left after the start.
                        repeat = (quantity + station.EffectiveDefaultQty - 1) / station.EffectiveDefaultQty;
                        if (repeat > joinedLockers - usedLockersNumber) repeat = joinedLockers - usedLockersNumber;
                    }
                }
            }
            return this.OpenLockers(repeat, locker); //open repeat times
        }

        /// <summary>
        /// Opens consecutive lockers starting at locker. Returns only the last door's result, and
        /// false when repeat is 0 or the hardware cannot vend.
        /// </summary>
        private bool OpenLockers(int repeat, int locker)
        {
            var openable = _hardware as IVendSelection;//only openable interfaces could support scan and load
            bool result = false;
            if (openable != null)
            {
                for (int i = 0; i < repeat; i++)
                {
                    int currentLocker = locker + i;
                    // The "X-n" string goes back through GetHardwareAddress, which only reads the
                    // part after the dash.
                    var address = String.Format("X-{0}", currentLocker);//called with nonparsed address

                    result = (bool)openable.VendSelection(address);
                }
            }
            return result;
        }
        

        public bool UserChoosesIssueQuantity(string cribBin)
        {
            return true;
        }

        /// <summary>
        /// Opens the empty doors of a joined bin, starting back from the first empty one by the
        /// number of door-loads being returned.
        /// </summary>
        public bool Return(string bin, int returnQuantity)
        {
            int repeat = 1;

            var cribBinParts =bin.Split('-');
            int joinedLockers = 1;

            //retrieve LockSelect from CribBin
            var address = ModuLockMachineInterface.GetHardwareAddress(bin) as Object[];
            var locker = (int)address[3];

            if (cribBinParts.Length == 3 && int.TryParse(cribBinParts[2], out joinedLockers))
            {

                var station = WORMapperBusinessBase<STATION>.Get(bin);
                int currentPhysicalBinQuantity = !station.BinQuantity.HasValue ? 0 : station.BinQuantity.Value; //bin quantity
                // Full doors are taken as filled from the end, so the empty ones sit at the front
                // of the run.
                int emptyLockersNumber = joinedLockers - (currentPhysicalBinQuantity / station.EffectiveDefaultQty);

                //close used lockers
                if (emptyLockersNumber < 0) emptyLockersNumber = 0;
                if (emptyLockersNumber > joinedLockers) emptyLockersNumber = joinedLockers; //all used

                locker += emptyLockersNumber;
                locker -= ((returnQuantity + station.EffectiveDefaultQty - 1) / station.EffectiveDefaultQty); //return to the first locker with available capacity

                // Never step back past the bin's own first locker; integer division can overshoot.
                if (locker < Int32.Parse(cribBinParts[1])) locker = Int32.Parse(cribBinParts[1]); //due division...

                //how many open: the door-loads returned, a part load counting as a whole one
                repeat = (returnQuantity + station.EffectiveDefaultQty - 1) / station.EffectiveDefaultQty;
                if (repeat > emptyLockersNumber) repeat = emptyLockersNumber;
            }            
            return (repeat > 0) && OpenLockers(repeat, locker); //open repeat times
        }


    }
}
