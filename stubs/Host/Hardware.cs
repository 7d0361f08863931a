// Stand-in for the host program's machine contracts (ValviVik.ATR.Hardware): the interfaces a
// plug-in machine implements and the settings-screen contracts, with only the members the plug-in uses.
using System;
using System.Collections.Generic;
using System.Configuration;
using ValviVik.ATR.MachineManagement.Hardware;

namespace ValviVik.ATR.Hardware
{
    public interface IMachine : IDisposable
    {
        void Initialize();
        IMachineHardwareInterface HardwareInterface { get; set; }
        int Crib { get; set; }
        IssueMode MachineIssueMode { get; }
        int CribType { get; }
    }

    public interface IAdjust
    {
        bool Adjust(string cribBin, int newQuantity);
    }

    public interface ICount
    {
    }

    public interface IIssue
    {
        bool Issue(string cribBin, int quantity, int currentBinQty);
        bool UserChoosesIssueQuantity(string cribBin);
    }

    public interface IReturn
    {
        bool Return(string bin, int returnQuantity);
    }

    public enum IssueMode
    {
        IssueAuto,
        BinToBin
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class SettingChoice
    {
        public object Value { get; set; }
        public string ValueDisplay { get; set; }
    }

    public interface ISettingsHelper
    {
        ApplicationSettingsBase GetCribSettings(int crib, Type machineType);
        bool IsBrowsable(string propertyName);
        string GetCategory(string propertyName);
        bool IsReadOnly(string propertyName);
        int? GetCribType();
    }

    public interface IProvideSettingsChoices
    {
        IEnumerable<SettingChoice> GetChoices(string propertyName);
    }
}

namespace ValviVik.ATR.Hardware.MachineSpecificBL
{
    public interface ITakeAfterIssue
    {
    }
}
