/*
 * Drives the MultiStore-EL and ProLock machines through the example host. It checks the door
 * groups they send to the CA board class, read from captured standard output, along with
 * take-after-issue lines, error reports and command replies. Each Doors call returns only the
 * opens since the previous call, so every expected string lists one group per opening command, in
 * command order.
 */
using System.Linq;
using Xunit;

namespace ModuLockHardware.Tests
{
    public class MultiStoreElectronicLockTests : HostTest
    {
        [Fact]
        public void IssueAndReturnOpenTheBinsDoorGroupAndTakeAfterIssue()
        {
            // Crib 41 with its com port and baud rate set; the expected board lines echo both.
            var host = Start("MultiStore-EL", "41", "ComPort=COM7", "BaudRate=9600", "41-1", "41-2", "41-4", "41-7");
            Assert.Equal("True", host.Run("issue 41-4 1 0"));
            Assert.Equal("True", host.Run("issue 41-1 1 0"));
            Assert.Equal("True", host.Run("return 41-7 1"));
            // Each issue is expected to give its open line and then its take-after-issue line, and
            // the return only an open line; empty strings after the last newline are dropped.
            Assert.Equal(new[] { "CA board COM7@9600: open doors 2,3 (1000 ms)", "CabLock take after issue: 41-4",
                "CA board COM7@9600: open doors 0 (1000 ms)", "CabLock take after issue: 41-1", "CA board COM7@9600: open doors 4,5,6 (1000 ms)" },
                Output.ToString().Split('\n').Where(l => l.Length > 0));
        }

        [Fact]
        public void BadBinsAreReportedOrRefused()
        {
            // The malformed bin 42-x is accepted by the host but is expected to be reported on
            // standard error once the machine starts.
            var host = Start("MultiStore-EL", "42", "42-1", "42-x", "42-3");
            Assert.Contains("Invalid CribBin Format: 42-x", Errors.ToString());
            // A bin the machine rejects is expected to throw, and Run returns that message as
            // error text.
            Assert.Equal("error: Wrong bin format", host.Run("issue 42-0 1 0"));
            Assert.Equal("True", host.Run("issue 42-3 1 0"));
            Assert.Contains("open doors 1,2 (1000 ms)", Output.ToString());
        }

        [Fact]
        public void OpenAllOpenCountAndChooses()
        {
            var host = Start("MultiStore-EL", "43", "43-1", "43-2");
            Assert.Equal("True", host.Run("openall"));
            Assert.Equal("True", host.Run("open 43-2"));
            Assert.Equal("2", host.Run("count"));
            Assert.Equal("False", host.Run("chooses 43-2"));
            Assert.Equal("True", host.Run("adjust 43-2 5"));
            // openall is expected to send two groups, doors 0 to 11 and 12 to 23; open 43-2 sends
            // door 1, and adjust sends nothing.
            Assert.Equal("0,1,2,3,4,5,6,7,8,9,10,11 | 12,13,14,15,16,17,18,19,20,21,22,23 | 1", Doors());
        }
    }

    public class ProLockerTests : HostTest
    {
        [Fact]
        public void IssueOpensTheLockersOfTheBinByItsRule()
        {
            // Bin 44-5-2G3 has default quantity 2 and bin quantity 4; 44-20 takes the defaults.
            var host = Start("ProLock", "44", "44-5-2G3:2:4", "44-20");
            Assert.Equal("True", host.Run("issue 44-5-2G3 0 0"));
            Assert.Equal("True", host.Run("issue 44-5-2G3 2 4"));
            Assert.Equal("True", host.Run("issue 44-5-2G3 1 4"));
            // 44-40-G2 was not listed at start and is still expected to be issued.
            Assert.Equal("True", host.Run("issue 44-40-G2 5 0"));
            Assert.Equal("True", host.Run("open 44-20"));
            // One group per command in order: the three issues of 44-5-2G3, the issue of 44-40-G2,
            // then open 44-20.
            Assert.Equal("4,5,6,7,8,9 | 6,7 | 6,7 | 41 | 19", Doors());
        }

        [Fact]
        public void ReturnOpensTheSlotsBehindTheFullOnes()
        {
            var host = Start("ProLock", "45", "45-5-2G3:2:4", "45-11-2G3:2:2", "45-20");
            Assert.Equal("True", host.Run("return 45-5-2G3 2"));
            Assert.Equal("True", host.Run("return 45-11-2G3 4"));
            Assert.Equal("True", host.Run("return 45-11-2G3 1"));
            Assert.Equal("True", host.Run("return 45-20 3"));
            Assert.Equal("True", host.Run("adjust 45-20 3"));
            // Groups for the four returns in order; adjust opens no door.
            Assert.Equal("4,5 | 10,11,12,13 | 12,13 | 19", Doors());
        }

        [Fact]
        public void UserChoosesQuantityForGroupedBinsOrWithSmartLockers()
        {
            var host = Start("ProLock", "46", "46-1", "46-5-G3");
            Assert.Equal("False", host.Run("chooses 46-1"));
            Assert.Equal("True", host.Run("chooses 46-5-G3"));
            // SmartLockers=True makes a plain bin answer True; this second host is also disposed
            // with the test.
            Assert.Equal("True", Start("ProLock", "47", "SmartLockers=True", "47-1").Run("chooses 47-1"));
        }

        [Fact]
        public void StockOpensTheCribsStandardStockBinsWhole()
        {
            var host = Start("ProLock", "48", "48-5-2G3:2", "48-20");
            // The reply keeps only crib 48's bins, dropping 49-1, and raises 48-5-2G3 from the
            // requested 1 to its default 2.
            Assert.Equal("stocked 48-5-2G3=2 48-20=3", host.Run("stock 48-5-2G3=1 48-20=3 49-1=2"));
            Assert.Equal("4,5,6,7,8,9 | 19", Doors());
        }

        [Fact]
        public void ReceiveOpensEachBinOfTheCribAndReportsIt()
        {
            var host = Start("ProLock", "49", "49-5-G2", "49-20");
            // Bins are expected in ordinal order, so 49-20 comes before 49-5-G2 because '2' sorts
            // before '5'; the door groups follow that order.
            Assert.Equal("received 49-20=True 49-5-G2=True", host.Run("receive"));
            Assert.Equal("19 | 4,5", Doors());
        }
    }
}
