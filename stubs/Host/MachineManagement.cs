// Stand-in for the host program's hardware contracts (ValviVik.ATR.MachineManagement): the interfaces a
// plug-in's hardware layer implements, the com-port helper and the crib type numbers.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using ValviVik.ATR.Hardware;

namespace ValviVik.ATR.MachineManagement.Hardware
{
    public enum HardwareStatus
    {
        OK
    }

    public delegate void HardwareEventHandler(object sender, HardwareStatus status);

    public interface IMachineHardwareInterface : IDisposable
    {
        void Initialize();
        HardwareStatus QueryStatus(string cribBin);
        event HardwareEventHandler ReportStatus;
    }

    public interface IVendSelection : IMachineHardwareInterface
    {
        object VendSelection(object hardwareAddress);
    }

    public interface IOpenable : IMachineHardwareInterface
    {
        object GetHardwareAddressFromCribBin(string cribBin);
        bool Open(string bin);
        bool OpenAll();
        int NumberOfOpenables { get; }
    }

    public interface IResetController
    {
        object ResetControllerBoard();
    }
}

namespace ValviVik.ATR.MachineManagement
{
    public static class Utilities
    {
        public static IEnumerable<SettingChoice> GetAvailableComPorts()
        {
            return SerialPort.GetPortNames().Select(p => new SettingChoice { Value = p, ValueDisplay = p }).ToList();
        }
    }

    public class QueryStatus
    {
    }
}

namespace ValviVik.ATR.MachineManagement.MachineSpecificBL
{
    public enum CribTypeModel
    {
        ProLock = 13,
        ModuLock = 14,
        MultiStoreEl = 19
    }
}
