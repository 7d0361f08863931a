/*
 * Runs a door-based machine in which each bin opens one door or a run of doors on the CA board.
 * The constructor creates the ModulockCAInterface first, because the Crib property stores its
 * value on that object. Initialize reads the settings and turns every crib bin into a zero-based
 * door address. It then builds Groups from the gaps between those addresses and initializes the
 * board. Issue and Return both look up the bin's door in Groups and send the resulting door list
 * to VendSelection; quantities play no part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValviVik.ATR.MachineManagement;
using ValviVik.ATR.MachineManagement.MachineSpecificBL;
using ValviVik.ATR.Hardware.MachineSpecificBL;
using ValviVik.ATR.Hardware;
using ModuLockHardware.Properties;
using ValviVik.ATR.MachineManagement.Hardware;
using CommonResources;
using System.Windows.Forms;
using ValviVik.ATR.BOL;
using CabLockHardware;

namespace ModuLockHardware
{
    [FriendlyName("MultiStore-EL")]
    public class MultiStoreElectronicLockMachine : IMachine, IAdjust, ICount, IIssue, IReturn, ITakeAfterIssue
    {
        /// <summary>
        /// Keyed by the zero-based door of a bin whose number skips past unused doors. The value
        /// holds every door from just after the previous bin's door up to and including the key.
        /// </summary>
        public Dictionary<int, int[]> Groups { get; private set; }

        Settings _mySettings;//machine settings
        ModulockCAInterface _hardware;

        public MultiStoreElectronicLockMachine()
        {
            _hardware = new ModulockCAInterface();
        }

        public void Initialize()
        {
            _mySettings = Settings.Default.GetCribSettings(this.Crib, this.GetType()) as global::ModuLockHardware.Properties.Settings;
            var addresses = new List<int>();
            foreach (var cribBin in MachineManager.GlobalManager.CribBinProvider(this.Crib))
            {//collect all door numbers
                var address = this.GetHardwareAddressFromCribBin(cribBin);
                // Invalid bins come back as -1 and are left out. Duplicates are kept once, because
                // the gap count below depends on each list position matching one distinct door.
                if (address != -1 && !addresses.Contains(address))
                    addresses.Add(address);
            }
            addresses.Sort();//ascending sort

            
            //grouping logic: the doors on one line open together
            //d1
            //d2
            //d3 d4
            //d5 d6 d7

            {
                int curCount = 0;
                Groups = new Dictionary<int, int[]>();

                // Example: bins on doors 1, 2, 4 and 7 give addresses 0, 1, 3 and 6. The first two
                // are contiguous and get no entry. Address 3 skips one door, so Groups[3] = {2,
                // 3}. Address 6 skips two more, so curCount reaches 3 and Groups[6] = {4, 5, 6}.
                for (int i = 0; i < addresses.Count; i++)
                {
                    var value = addresses[i];
                    // curCount holds the doors already absorbed by earlier groups, so this is the
                    // number of unused doors between the previous address and this one.
                    var numOfDoors = value - i - curCount;
                    if (numOfDoors == 0) continue;
                    curCount += numOfDoors;
                    var pred = i > 0 ? addresses[i - 1] : -1;

                    var doors = new List<int>();
                    for (int j = pred + 1; j <= value; j++)
                    {
                        doors.Add(j);
                    }
                    this.Groups[value] = doors.ToArray();                    
                }
            }

            _hardware.Initialize();
        }

        public int GetHardwareAddressFromCribBin(string cribBin)
        {
            string[] cribBinParts = cribBin.Split('-');
            int doorNumber = -1;
            // A failed parse is reported to the machine manager and leaves doorNumber at 0, so -1
            // is returned and Initialize skips the bin.
            if (!int.TryParse(cribBinParts[1], out doorNumber))
            {
                MachineManager.GlobalManager.OnMachineError(String.Format(ATRMessage.Invalid_CribBin_Format_0, cribBin),
                    String.Format(ATRMessage.Bin_0_has_an_invalid_format_The_expected_CribBin_format_for_this_machine_is_CRIBDOORNUMBERXX, cribBin),
                    MessageBoxButtons.OK, new Exception("Invalid Bin Format"));
            }
           
            return doorNumber - 1;//the first door has address 0, since numering starts with 1 it should be shifted by 1
        }

        #region IMachine Members

        #region hardware


        public IMachineHardwareInterface HardwareInterface
        {
            get
            {
                return _hardware;
            }
            set
            {
                _hardware = value as ModulockCAInterface;
            }
        }

        /// <summary>
        /// Stored on the hardware object, which is why the constructor must create that object
        /// before this is set.
        /// </summary>
        public int Crib
        {
            get
            {
                return this._hardware.Crib;
            }
            set
            {
                this._hardware.Crib = value;
            }
        }

        public IssueMode MachineIssueMode
        {
            get {return IssueMode.IssueAuto; }
        }

        #endregion

        public int CribType
        {
            get { return (int) CribTypeModel.MultiStoreEl; }
        }

        public void Dispose()
        {
            _hardware.Dispose();
        }

        #endregion

        #region IAdjust Members

        public bool Adjust(string cribBin, int newQuantity)
        {
            return true;
        }

        #endregion

        #region IIssue Members

        public bool Issue(string cribBin, int quantity, int currentBinQty)
        {
            //Prepare taking cabs for multistore since it is unison with CABLOCK logic
            ATRLiteManager.Global.TakeAfterIssue = CabLockMultistore.TakeAfterIssue;
            // Issue ignores quantity and currentBinQty; the bin always opens its full door list.
            var binInfo = new BinOpenInfo(cribBin, this.Groups);

            return (bool)_hardware.VendSelection(binInfo.DoorsToOpen);
        }
        
        internal class BinOpenInfo
        {
            public BinOpenInfo(string cribBin, Dictionary<int, int[]> groups)
            {
                string[] binInfo = cribBin.Split('-');
                int lockerNumber = -1;
                if (binInfo.Length < 2 || !Int32.TryParse(binInfo[1], out lockerNumber))
                    throw new Exception("Bin format not supported");

                // Door 1 becomes address 0; a door number of 0 becomes -1 and throws below.
                lockerNumber--;//address starts with zero

                DoorsToOpen = new List<int>();

                if (lockerNumber != -1)
                {
                    // A bin whose door is a group key opens every door of that group; any other
                    // bin opens its own door only.
                    if (groups.ContainsKey(lockerNumber))
                    {
                        DoorsToOpen.AddRange(groups[lockerNumber]);
                    }
                    else
                    {
                        DoorsToOpen.Add(lockerNumber);
                    }
                }
                else throw new Exception("Wrong bin format");
            }

            internal List<int> DoorsToOpen { get; private set; }
        }

        public bool UserChoosesIssueQuantity(string cribBin)
        {
            return false;
        }

        #endregion

        


        #region IReturn Members

        /// <summary>
        /// A return opens the same doors as an issue, and returnQuantity is not used.
        /// </summary>
        public bool Return(string bin, int returnQuantity)
        {
            var binInfo = new BinOpenInfo(bin, this.Groups);
            return (bool)_hardware.VendSelection(binInfo.DoorsToOpen);
        }

        #endregion
    }

}
