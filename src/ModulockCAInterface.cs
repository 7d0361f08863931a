/*
 * Opens doors on a CA board for the MultiStore machine. Crib must be set before Initialize, which
 * reads that crib's settings and creates the CABoardMultiOpen on the configured port and baud
 * rate. VendSelection takes a list of zero-based door numbers and opens them together using the
 * lock burst setting. Open goes through the machine manager, and OpenAll uses fixed door ranges.
 * BinOpenInfo parses a bin id into its first locker, joined count and grouped count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CABoardInterface;
using ModuLockHardware.Properties;
using ValviVik.ATR.Hardware;
using ValviVik.ATR.MachineManagement.Hardware;
using System.IO.Ports;
using CommonResources;

namespace ModuLockHardware
{
    class ModulockCAInterface : IVendSelection, IOpenable
    {
        public event HardwareEventHandler ReportStatus;

        CABoardMultiOpen _board;
        private Settings _settings;

        public ModulockCAInterface()
        {
        }

        /// <summary>
        /// Set through MultiStoreElectronicLockMachine's Crib property; Initialize and
        /// NumberOfOpenables read it.
        /// </summary>
        public int Crib { get; internal set; }

        public void Initialize()
        {
            _settings = Settings.Default.GetCribSettings(Crib, typeof(ModuLockMachine)) as Settings;
            _board = new CABoardMultiOpen(_settings.ComPort, _settings.BaudRate);
        }

        public HardwareStatus QueryStatus(string cribBin)
        {
            return HardwareStatus.OK;
        }

        public void Dispose()
        {
            if (_board != null) _board.Dispose();
        }

        public object VendSelection(object hardwareAddress)
        {
            // Anything other than a List<int>, or a call before Initialize, opens nothing; true is
            // returned in every case.
            var doorNumbers = hardwareAddress as List<int>;
            if (_board != null && doorNumbers != null)
                _board.OpenMultiple(doorNumbers, _settings.LockBurst);
            
            return true;
        }        

        #region IOpenable Members

        public object GetHardwareAddressFromCribBin(string cribBin)
        {
            return new BinOpenInfo(cribBin);
        }

        public bool Open(string bin)
        {
            // Issues the bin with quantity 0 through the machine manager instead of opening a door
            // directly.
            return ValviVik.ATR.Hardware.MachineManager.GlobalManager.Issue(bin, 0, 0);
        }

        public bool OpenAll()
        {
            //first bank
            var doorNumbers = new List<int>(Enumerable.Range(0, 12));
            this.VendSelection(doorNumbers);

            //scond bank
            doorNumbers = new List<int>(Enumerable.Range(12, 12));
            this.VendSelection(doorNumbers);
            return true;
        }

        public int NumberOfOpenables
        {
            get { return ValviVik.ATR.Hardware.MachineManager.GlobalManager.CribBinProvider(this.Crib).Count(); }
        }


        #endregion

        #region Inner class
        //helper class to calculate the LockID from the bin
        internal class BinOpenInfo
        {
            protected BinOpenInfo()
            {
                Grouped = 0;
            }

            public BinOpenInfo(string cribBin)
                : this()
            {
                // Accepted third parts: "3" gives Joined 3, "G4" gives Grouped 4, and "2G3" gives
                // Joined 2 and Grouped 3. A failed TryParse sets that count to 0, and without a
                // third part both counts stay 1.
                var binInfo = cribBin.Split(new char[] { '-' });
                int lockerNumber = -1;
                int joined = 1;
                int grouped = 1;
                if (binInfo.Length > 1)
                {
                    // int.Parse throws on a non-numeric locker part.
                    lockerNumber = int.Parse(binInfo[1]);
                    if (binInfo.Length > 2)
                    {
                        var extractInfo = binInfo[2];
                        if (extractInfo.StartsWith("G") || extractInfo.StartsWith("g"))
                        {
                            int.TryParse(extractInfo.Substring(1), out grouped);
                        }
                        else if (extractInfo.Contains('G') || extractInfo.Contains('g'))
                        {
                            var jg = extractInfo.Split(new char[] {'G', 'g'});
                            // A part with more than one G leaves both defaults in place.
                            if (jg.Length == 2)
                            {
                                int.TryParse(jg[0], out joined);
                                int.TryParse(jg[1], out grouped);
                            }
                        }
                        else
                        {
                            int.TryParse(extractInfo, out joined);
                        }
                    }

                }
                // lockerNumber is still -1 only when the id has no dash, and that case throws.
                if (lockerNumber != -1)
                {
                    this.StartingLocker = lockerNumber;
                    this.Joined = joined;
                    this.Grouped = grouped;
                }
                else throw new Exception("Wrong bin format");
            }
          
            /// <summary>
            /// Locker number of the first locker
            /// </summary>
            public int StartingLocker { get; protected set; }

            /// <summary>
            /// Number of lockers needed to combine to access one bin
            /// </summary>
            public int Joined { get; protected set; }

            /// <summary>
            /// Number of multibins are in one locker
            /// </summary>
            public int Grouped { get; protected set; }
        }
        #endregion
    }
}
