/*
 * Checks that the settings command prints each machine type's browsable settings, with their
 * defaults, read-only flags and choices, and ends with the crib type. Also checks that settings
 * objects are cached per crib number and take their defaults and flags from the machine type.
 */
using System;
using System.Linq;
using ModuLockHardware.Properties;
using ValviVik.ATR.MachineManagement;
using Xunit;

namespace ModuLockHardware.Tests
{
    public class SettingsTests : HostTest
    {
        [Fact]
        public void SettingsCommandShowsEachMachinesBrowsableSettingsAndCribType()
        {
            // The expected ComPort choices are built from the ports found on the host, so the test
            // passes whatever ports exist.
            var ports = string.Join(", ", Utilities.GetAvailableComPorts().Select(c => c.ValueDisplay));

            // The whole output is compared exactly, so the order of the lines and the empty
            // brackets both matter.
            var multiStore = Start("MultiStore-EL", "20", "1-1").Run("settings");
            Assert.Equal(string.Join(Environment.NewLine, "BaudRate = 38400 [] read-only choices: 9600, 38400, 115200",
                "ComPort = COM1 [] read-only choices: " + ports, "LockBurst = 1000 []", "CribType = 19"), multiStore);

            var moduLock = Start("ModuLock", "21", "ComPort=DEBUG").Run("settings");
            Assert.Contains("LockBurst = 300 []", moduLock);
            Assert.Contains("SmartLockers = False []", moduLock);
            Assert.EndsWith("CribType = 14", moduLock);

            var proLock = Start("ProLock", "22", "SmartLockers=True").Run("settings");
            Assert.Contains("LockBurst = 1000 []", proLock);
            Assert.Contains("SmartLockers = True []", proLock);
            Assert.EndsWith("CribType = 13", proLock);
        }

        [Fact]
        public void SettingsAreKeptPerCribAndFollowTheMachineType()
        {
            var crib = (Settings)Settings.Default.GetCribSettings(30, typeof(ProLockerMachine));
            crib.LockBurst = 500;
            // The same crib number returns the same instance, so the changed LockBurst stays.
            Assert.Same(crib, Settings.Default.GetCribSettings(30, typeof(ProLockerMachine)));
            Assert.Equal(500, crib.LockBurst);
            Assert.True(crib.CABoard);

            var other = (Settings)Settings.Default.GetCribSettings(31, typeof(ModuLockMachine));
            Assert.Equal(300, other.LockBurst);
            Assert.False(other.CABoard);
            Assert.False(other.IsBrowsable("WriteTry"));
            // The lowercase name is expected to match ComPort.
            Assert.True(other.IsReadOnly("comport"));
            Assert.False(other.IsReadOnly("LockBurst"));
            Assert.Null(other.GetChoices("SmartLockers"));

            // Crib types are compared with a new machine's value rather than fixed numbers.
            Assert.Equal(new ModuLockMachine().CribType, other.GetCribType());
            Assert.Equal(new ProLockerMachine().CribType, crib.GetCribType());
            Assert.Equal(new MultiStoreElectronicLockMachine().CribType, ((Settings)Settings.Default.GetCribSettings(32, typeof(MultiStoreElectronicLockMachine))).GetCribType());
        }
    }
}
