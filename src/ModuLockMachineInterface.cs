/*
 * Drives a serial-connected locker controller. Bin ids are turned into row, column, cell mode and
 * lock number, packed into a ten-byte frame and written to the port, and the first reply character
 * decides success. Initialize must run before any send: it reads the crib settings, sets DebugMode
 * when the configured port is DEBUG, and builds the SerialPort that WriteToComPort opens and
 * closes around each exchange. An open goes through VendSelection into WriteToComPort. After an
 * acknowledged open it waits the lock burst time and sends a reset to the same controller through
 * ResetControllerBoard, handing over the controller offset in the shared _resetAddressBump field.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using CommonResources;
using System.IO.Ports;
using System.Text;
using System.Threading;
using ValviVik.ATR.MachineManagement;
using ValviVik.ATR.MachineManagement.Hardware;
using ValviVik.ATR.Hardware;
using ValviVik.ATR.Data;
using Csla.WORMapper;

namespace ModuLockHardware
{
    public class ModuLockMachineInterface : IVendSelection, IResetController, IOpenable
    {
        /// <summary>
        /// Lock numbers are split across controllers in blocks of this size, so lock 81 falls on
        /// controller 1 as that controller's lock 1; ComputeRowCol wraps ordinals by the same
        /// value.
        /// </summary>
        public const int MaxModulocks = 80; //Maximum lockers per controller

        private Int32 _crib;
        private String _comPort;
        private Int32 _writeTry; //Number of times to try sending the three byte op code
        private Int32 _readTry; //Number of tiems to try reading the success byte from the modulock board
        /// <summary>
        /// Milliseconds to sleep after an acknowledged open before the reset frame is sent.
        /// </summary>
        private Int32 _lockBurst;
        /// <summary>
        /// Controller offset read by ResetControllerBoard; WriteToComPort sets it just before the
        /// reset that follows an open, and it stays 0 until then.
        /// </summary>
        Int32 _resetAddressBump; //Addres bump for the controller board reset command

        private SerialPort _port;

        public ModuLockMachineInterface(int crib)
        {
            _crib = crib;
        }

        public event HardwareEventHandler ReportStatus;

        private bool DebugMode { get; set; }

        public void Initialize()
        {
            var settings = Properties.Settings.Default.GetCribSettings( _crib, typeof(ModuLockMachine)) as global::ModuLockHardware.Properties.Settings;
            _comPort = settings.ComPort;
            // A port name of DEBUG, in any letter case, means no SerialPort is created and every
            // send reports success.
            DebugMode = _comPort.Equals("DEBUG", StringComparison.CurrentCultureIgnoreCase);
            _writeTry = settings.WriteTry;
            _readTry = settings.ReadTry;
            _lockBurst = settings.LockBurst;

            if (!DebugMode)
            {
                _port = new SerialPort(_comPort);
                _port.BaudRate = 9600;
                _port.Parity = Parity.None;
                _port.DataBits = 8;
                _port.StopBits = StopBits.One;
                // Both timeouts are in milliseconds; a write that exceeds its timeout ends
                // WriteToComPort through its TimeoutException handler.
                _port.WriteTimeout = _port.ReadTimeout = 500;

                // The port is opened only to prove it is reachable and is then closed again, since
                // WriteToComPort reopens it for each exchange. A failure is reported to the
                // machine manager rather than thrown, so Initialize still returns.
                try
                {
                    //here we check port connection
                    _port.Open();
                    _port.Close();
                }
                catch (Exception ex)
                {
                    MachineManager.GlobalManager.OnMachineError(
                        "Unable to initialize machine\r\nPlease contact an administrator",
                        String.Format("Problem opening com port: {0}\r\nMake sure the hardware is connected properly\r\nand that no other applications are using {0}", _comPort), ex);
                }
            }
        }


        public HardwareStatus QueryStatus(string cribBin)
        {
            // No status is read from the controller; every bin reports OK.
            return HardwareStatus.OK;
        }

        

        #region IDisposable Members

        public void Dispose()
        {
            // In debug mode no port was created, so only the field is cleared.
            if (_port != null && !DebugMode)
            {
                if (_port.IsOpen) _port.Close();
                _port.Dispose();
            }
            _port = null;
        }

        #endregion

        #region IVendSelection Members

        /// <summary>
        /// Accepts either a bin id string, parsed by GetHardwareAddress, or the four-item array
        /// that method returns. Anything else, or an array of another length, yields false without
        /// touching the port; otherwise the boxed bool from WriteToComPort is returned.
        /// </summary>
        public object VendSelection(object hardwareAddress)
        {
            if (this.DebugMode) return true;

            object[] addressInfo = null;
            if (hardwareAddress is string) //it is called 
            {
                addressInfo = GetHardwareAddress(hardwareAddress as string) as Object[];
            }
            else addressInfo = hardwareAddress as object[];

            if (addressInfo != null && addressInfo.Length == 4)
            {
                // The station number from the machine manager is the base bus address; the
                // controller index is added to it in byte 3.
                int stationNumber = MachineManager.GlobalManager.StationNumberProvider(_crib);
                var theRow = (int)addressInfo[0];
                var theCol = (int)addressInfo[1];
                var mode = (char)addressInfo[2];
                int lockNumber = (int)addressInfo[3];

                // Zero-based controller index: locks 1 to 80 give 0, locks 81 to 160 give 1.
                int controllerNumber = (lockNumber - 1) / MaxModulocks;

                //Build the OPEN command
                var command = new byte[10];
                command[0] = 0x02; //Start
                command[1] = 0x30; //0
                command[2] = 0x30; //0

                command[3] = (byte)(0x80 + stationNumber + controllerNumber);
                command[4] = (byte)mode; // open cell or connector 'C'
                // Row and column share one byte with the row in the high nibble: row 2, column 1
                // gives 0x80 + 32 + 1 = 0xA1.
                command[5] = (byte)(0x80 + theRow * 16 + theCol); //Address byte
                command[6] = 0xff; //delay byte

                // The checksum is the plain sum of bytes 1 to 6. Each of the two bytes below keeps
                // its low eight bits, one with the upper nibble forced to ones and the other with
                // the lower nibble forced to ones. Example: a sum of 0x1A3 gives 0xF3 and 0xAF.
                int checkSum = command[1] + command[2] + command[3] + command[4] + command[5] + command[6];
                int horisontalCheckSum = checkSum | 0xF0;
                int verticalCheckSum = checkSum | 0x0F;

                command[7] = (byte)horisontalCheckSum; //checkSum high byte
                command[8] = (byte)verticalCheckSum; //checkSum low byte
                command[9] = 0x03; //End

                // Passing true marks this as an open, so an acknowledged reply is followed by a
                // reset of the same controller.
                return WriteToComPort(command, true, controllerNumber);
            }

            return false;
        }

        #endregion

        #region IOpenable Members

        public object GetHardwareAddressFromCribBin(string cribBin)
        {
            return GetHardwareAddress(cribBin);
        }

        //retrieves LockSelect address from cribBin
        public static object GetHardwareAddress(string cribBin)
        {
            //Calculate ordinal value from bin
            int lockerOrdinal = 0;
            // The part after the first dash is the locker; anything after a second dash is ignored
            // here. An id with fewer than two parts throws.
            string[] binInfo = cribBin.Split('-');
            if (binInfo.Length < 2)
                throw new Exception(string.Format(ATRMessage.Invalid_bin_identifier_0_Bin_id_should_be_in_the_format_CribLocker, cribBin));
            string binPart = binInfo[1].Trim();

            // A leading letter selects a block of eight, so "B3" gives (66 - 65) * 8 + 3 = 11.
            // Otherwise the part must be a plain number, and int.Parse throws if it is not.
            if (char.IsLetter(binPart[0]))//when we have a letter at the beginning, like A1 (i.e. Nova lockers)
                lockerOrdinal = (binPart[0] - 65) * 8 + int.Parse(binPart.Substring(1));//current behavoir
            else
                lockerOrdinal = int.Parse(binPart);//new behavior

            int theRow = -1;
            int theCol = -1;
            char mode = 'C';

            ComputeRowCol(lockerOrdinal, out theRow, out theCol, out mode);

            // The order row, column, mode, lock number is what VendSelection and ModuLockMachine
            // read back by index.
            return new object[] { theRow, theCol, mode, lockerOrdinal };
        }

        static void ComputeRowCol(int ordinal, out int theRow, out int theCol, out char mode)
        {
            // Ordinal 0 maps to the first cell in 'O' mode.
            if (ordinal == 0)
            {
                theCol = 0;
                theRow = 0;
                mode = 'O';
                return;
            }

            // Ordinals wrap per controller, but a multiple of 80 is kept as 80 rather than 0:
            // ordinal 81 is treated as 1 and 160 as 80.
            int lockerOrdinal = ordinal % MaxModulocks;
            if (lockerOrdinal == 0)
                lockerOrdinal = MaxModulocks;

            /*
               * Even lockers are 'open' cell 
               * Odd lockers  are 'connector' cell
               * 
               * row zero based
               * column zero based
               */
            mode = 'C';
            // Odd ordinals get mode 'O' and even ones keep 'C'.
            if (lockerOrdinal % 2 != 0) mode = 'O';
            // Ten ordinals per row and two per column. Example: ordinal 23 is odd, so mode is 'O';
            // row is (22 / 10) + 1 = 3 and column is ((22 / 2) % 5) + 1 = 2, which become row 2,
            // column 1 after the zero-based shift.
            theRow = ((lockerOrdinal - 1) / 10) + 1;
            theCol = (((lockerOrdinal - 1) / 2) % 5) + 1;
            theRow--; //zero based
            theCol--; //zero based
        }

        /// <summary>
        /// Sends the reset frame to station number plus _resetAddressBump, so after an open it
        /// targets the controller that was just used. It is written with vending false, so no
        /// further reset follows it.
        /// </summary>
        public object ResetControllerBoard()
        {
            var addressBump = this._resetAddressBump;
            int stationNumber = MachineManager.GlobalManager.StationNumberProvider(_crib);

            //Build the RESET command
            var command = new byte[10];
            command[0] = 0x02; //Start
            command[1] = 0x30; //0
            command[2] = 0x30; //0

            command[3] = (byte)(0x80 + stationNumber + addressBump);//which device to reset
            command[4] = (byte)'R'; // Reset
            command[5] = 0xff; //Address byte alwasy 0xFF
            command[6] = 0xff; //delay byte alwasy 0xFF

            int checkSum = command[1] + command[2] + command[3] + command[4] + command[5] + command[6];
            int horisontalCheckSum = checkSum | 0xF0;
            int verticalCheckSum = checkSum | 0x0F;
            
            command[7] = (byte)horisontalCheckSum; //checkSum high byte
            command[8] = (byte)verticalCheckSum; //checkSum low byte
            command[9] = 0x03; //End

            return WriteToComPort(command, false, addressBump);
        }

        /// <summary>
        /// Makes up to _writeTry attempts. Each one opens the port, clears both buffers, writes the
        /// frame, waits 100 ms, then polls up to _readTry times one millisecond apart. The first
        /// data read decides, and it counts as success only when its first character is ACK. Other
        /// exceptions are swallowed and start the next attempt. Before returning, the port is
        /// closed and a failure is reported to the machine manager.
        /// </summary>
        private bool WriteToComPort(byte[] command, bool vending, int addressBump)
        {
            if (DebugMode) return true;//exit on debug;
            String stringResponse = null;
            bool success = false;

            for (int j = 0; j < _writeTry; j++)
            {
                try
                {
                    if (!_port.IsOpen) _port.Open();

                    _port.DiscardOutBuffer();
                    _port.DiscardInBuffer();
                                       
                    try
                    {//send open command
                        _port.Write(command, 0, command.Length);
                    }
                    catch (TimeoutException ex)
                    {
                        MachineManager.GlobalManager.OnMachineError(ATRMessage.Error_communicating_with_ModuLock_Hardware_No_transaction_booked,
                            ATRMessage.Serial_Port_Timeout_Error_Check_cableswires_for_connectivitiy, ex);
                        _port.Close();
                        // A write timeout ends all attempts at once, with its own error message.
                        return false;
                    }

                    Thread.Sleep(100);

                    var response = new StringBuilder(); //response string

                    for (int i = 0; i < _readTry; i++)
                    {
                        if (_port.BytesToRead > 0)
                        {
                            //TimeoutException is raised here due to a bug in .Net Framework
                            try
                            {
                                response.Append(_port.ReadExisting());
                            }
                            catch (TimeoutException ex)
                            {//in case of bug                               
                                MachineManager.GlobalManager.OnMachineError(ATRMessage.Error_communicating_with_ModuLock_Hardware_No_transaction_booked_1,
                                    ATRMessage.Serial_Port_Timeout_Error_Check_cableswires_for_connectivitiy, ex);
                                _port.Close();
                                return false;
                            }
                          
                            stringResponse = response.ToString();//calculate content

                            if (!String.IsNullOrEmpty(stringResponse) && stringResponse[0] == (byte)ASCIIControlCodes.AcknowledgementChar)
                                success = true;//receive 6

                            if (vending)//in case or operation for lockers
                            {
                                Thread.Sleep(_lockBurst); //wait until for lock operation is finished

                                //Now reset the controller board
                                this._resetAddressBump = addressBump;
                                ResetControllerBoard();
                            }

                            break; //the first answer decides, and a reset after an open has closed the port
                        }
                        Thread.Sleep(1); //give the answer time to arrive before the next poll
                    }

                    // An ACK or NAK stops the retries; a NAK leaves success false, so the failure
                    // is reported below. An empty response makes the [0] index throw, and the
                    // catch turns that into another attempt.
                    if ((stringResponse = response.ToString())[0] == ((byte)ASCIIControlCodes.AcknowledgementChar)
                        || (stringResponse)[0] == ((byte)ASCIIControlCodes.NAK))
                    {
                        break;//successfull reset or successfull message receiveing
                    }                   
                }
                catch
                {
                    success = false;//just continue
                }
                if (success) break;//cycle ending
            }

            _port.Close();
            
            if (!success)
            {
                MachineManager.GlobalManager.OnMachineError(ATRMessage.Error_communicating_with_ModuLock_Hardware_No_transaction_booked_2,
                    ATRMessage.Error_communicating_with_ModuLock_Hardware_Check_cableswires_for_connectivity, new Exception("Communication error"));
            }
            
            return success;
        }

        public bool Open(string bin)
        {
            // The bin id goes through VendSelection's string path, so only the locker ordinal
            // matters, not any joined count.
            return (bool)this.VendSelection(bin);//VendSelection treats cribBin on its own
        }

        public bool OpenAll()
        {
            //open all lockers
            foreach (var cribBin in MachineManager.GlobalManager.CribBinProvider(this._crib))
            {
                // Each bin is issued through the machine manager with quantity 0 and current
                // quantity 0; the results are not checked, and true is returned.
                MachineManager.GlobalManager.Issue(cribBin, 0, 0);
            }
            return true;
        }

        public int NumberOfOpenables
        {
            // Counts the crib's bins, not the physical doors.
            get { return MachineManager.GlobalManager.CribBinProvider(this._crib).Count(); }
        }


        #endregion
    }
}
