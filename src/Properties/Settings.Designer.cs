using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using ValviVik.ATR.Hardware;
using ValviVik.ATR.MachineManagement;
using ValviVik.ATR.MachineManagement.MachineSpecificBL;

namespace ModuLockHardware.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase, ISettingsHelper, IProvideSettingsChoices
    {
        private static Settings defaultInstance = ((Settings) (global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        private static Dictionary<int, Settings> _cribSettings = new Dictionary<int, Settings>();

        private Type _machineType;

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        public Settings()
        {
        }

        public Settings(int crib) : base(crib.ToString())
        {
            SettingChanging += SettingChangingEventHandler;
        }

        private void SettingChangingEventHandler(object sender, SettingChangingEventArgs e)
        {
        }

        private void SettingsSavingEventHandler(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        public ApplicationSettingsBase GetDefaultSettings(Type machineType)
        {
            return Default;
        }

        public ApplicationSettingsBase GetCribSettings(int crib, Type machineType)
        {
            if (!_cribSettings.ContainsKey(crib))
                _cribSettings[crib] = new Settings(crib);

            var set = _cribSettings[crib];
            set._machineType = machineType;

            if (machineType == typeof (ProLockerMachine) || machineType == typeof (MultiStoreElectronicLockMachine))
            {
                set.Properties["LockBurst"].DefaultValue = 1000;
                set.CABoard = true;
            }

            return set;
        }

        public bool IsBrowsable(string propertyName)
        {
            var choices = new List<string>(BrowsableProperties());

            if (_machineType == typeof (MultiStoreElectronicLockMachine))
                choices.Remove("SmartLockers");
            return choices.Contains(propertyName);
        }

        private static List<string> _browsables = null;

        private static List<string> BrowsableProperties()
        {
            if (_browsables == null)
            {
                _browsables = new List<string>();
                _browsables.Add("LockBurst");
                _browsables.Add("SmartLockers");
                _browsables.Add("ComPort");
                _browsables.Add("BaudRate");
            }

            return _browsables;
        }

        public IEnumerable<string> GetAllCategories()
        {
            return new List<string>(GetPropertyCategories().Select(o => o.Value).Distinct());
        }

        public string GetCategory(string propertyName)
        {
            if (!GetPropertyCategories().ContainsKey(propertyName)) return string.Empty;

            return GetPropertyCategories()[propertyName];
        }

        private static Dictionary<string, string> _propertyCategories = null;
        private static Dictionary<string, string> GetPropertyCategories()
        {
            if (_propertyCategories == null)
            {
                _propertyCategories = new Dictionary<string, string>();
            }

            return _propertyCategories;
        }

        public IEnumerable<ValviVik.ATR.Hardware.SettingChoice> GetChoices(string propertyName)
        {
            if (propertyName.ToUpper().Contains("PORT")) return ValviVik.ATR.MachineManagement.Utilities.GetAvailableComPorts();
            if (string.Equals(propertyName, "BaudRate", StringComparison.CurrentCultureIgnoreCase)) return new List<SettingChoice> { new SettingChoice{Value = 9600, ValueDisplay = "9600"}, new SettingChoice{Value = 38400, ValueDisplay = "38400"}, new SettingChoice { Value = 115200, ValueDisplay = "115200" } };

            return null;
        }

        private static string[] _readOnly = new [] {"ComPort", "CABoard", "BaudRate"};

        public bool IsReadOnly(string propertyName)
        {
            return _readOnly.Any(r => string.Equals(r, propertyName, StringComparison.InvariantCultureIgnoreCase));
        }

        public bool IsMasked(string propertyName)
        {
            return false;
        }

        public int? GetCribType()
        {
            if (_machineType == typeof(ModuLockMachine)) return (int)CribTypeModel.ModuLock;
            if (_machineType == typeof(MultiStoreElectronicLockMachine)) return (int)CribTypeModel.MultiStoreEl;
            if (_machineType == typeof(ProLockerMachine)) return (int)CribTypeModel.ProLock;
            return null;
        }

        public bool IsVisibleCentrally(string propertyName)
        {
            return IsBrowsable(propertyName);
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsDescription("Com port value for the machine control board. Default = COM1.")]
        [global::System.Configuration.DefaultSettingValueAttribute("COM1")]
        public string ComPort
        {
            get
            {
                return ((string)(this["ComPort"]));
            }
            set
            {
                this["ComPort"] = value;
            }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int WriteTry
        {
            get
            {
                return ((int)(this["WriteTry"]));
            }
            set
            {
                this["WriteTry"] = value;
            }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int ReadTry
        {
            get
            {
                return ((int)(this["ReadTry"]));
            }
            set
            {
                this["ReadTry"] = value;
            }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsDescription("The amount of time, in milliseconds, during which the solenoid fires to open a locker. Default = 300.")]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public int LockBurst
        {
            get
            {
                return ((int)(this["LockBurst"]));
            }
            set
            {
                this["LockBurst"] = value;
            }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsDescription("If FALSE, the user cannot issue more than the Default Issue Quantity.  If TRUE, the user is allowed" +
            " to issue more than the Default Issue Quantity by opening additional lockers which" +
            " contain the same item. Default = FALSE.")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SmartLockers
        {
            get
            {
                return ((bool)(this["SmartLockers"]));
            }
            set
            {
                this["SmartLockers"] = value;
            }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CABoard
        {
            get
            {
                return ((bool)(this["CABoard"]));
            }
            set
            {
                this["CABoard"] = value;
            }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("38400")]
        public int BaudRate
        {
            get
            {
                return ((int)(this["BaudRate"]));
            }
            set
            {
                this["BaudRate"] = value;
            }
        }
    }
}
