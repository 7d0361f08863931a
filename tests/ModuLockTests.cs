/*
 * Runs the ModuLock machine through the example host against a Python controller process and
 * compares the frames it decodes with the lockers each command should open. Each test gets its own
 * Controller, and StartModuLock connects hosts to it with no lock burst and station 1. Opened and
 * Frames read back what was sent since the last read. Tests also cover hardware addresses,
 * unanswered, late and refused writes, a missing port and the DEBUG port, checking replies and
 * standard-error reports.
 */
using System.Linq;
using CommonResources;
using Xunit;

namespace ModuLockHardware.Tests
{
    public class ModuLockTests : HostTest
    {
        /// <summary>
        /// Every locker open is expected to be followed by this frame.
        /// </summary>
        private const string Reset = "station 0x81 R reset ok";
        /// <summary>
        /// xUnit builds a new instance per test, so each test starts its own controller process and
        /// Dispose stops it.
        /// </summary>
        private readonly Controller _controller = new Controller();

        private ModuLockHost.Host StartModuLock(params string[] args)
        {
            // args[0] is the crib and the fixed settings go ahead of the rest: StartModuLock("5",
            // "5-14") starts ModuLock crib 5 with bin 5-14; Station=1 sets the host's station, not
            // a setting.
            return Start(new[] { "ModuLock", args[0], "ComPort=" + _controller.Link, "LockBurst=0", "Station=1" }.Concat(args.Skip(1)).ToArray());
        }

        /// <summary>The open frames of the lockers opened since the last call, leaving out the resets after each.</summary>
        private string[] Opened(int lockers)
        {
            // Opening n lockers should give 2n frames alternating open and reset: for 3 lockers,
            // frames 1, 3 and 5 must all be the reset, and frames 0, 2 and 4 are returned.
            var frames = _controller.Frames(2 * lockers);
            Assert.Equal(Enumerable.Repeat(Reset, frames.Count / 2), frames.Where((f, i) => i % 2 == 1));
            return frames.Where((f, i) => i % 2 == 0).ToArray();
        }

        [Fact]
        public void IssueFromPlainBinOpensItsLockerThenResetsTheController()
        {
            var host = StartModuLock("5", "5-14");
            Assert.Equal("True", host.Run("issue 5-14 1 1"));
            // A plain bin is expected to open one locker, then reset.
            Assert.Equal(new[] { "station 0x81 C row 1 col 1 ok", Reset }, _controller.Frames(2));
        }

        [Fact]
        public void IssueFromJoinedBinOpensTheDoorsItsRuleGives()
        {
            // Joined bin 6-10-3 has default 10, quantity 30 and capacity 30.
            var host = StartModuLock("6", "6-10-3:10:30:30");
            // The number of doors falls as the request shrinks: 0 of 0 opens three, 20 of 30 two,
            // 7 of 25 one.
            Assert.Equal("True", host.Run("issue 6-10-3 0 0"));
            Assert.Equal(new[] { "station 0x81 C row 0 col 4 ok", "station 0x81 O row 1 col 0 ok", "station 0x81 C row 1 col 0 ok" }, Opened(3));
            Assert.Equal("True", host.Run("issue 6-10-3 20 30"));
            Assert.Equal(new[] { "station 0x81 C row 0 col 4 ok", "station 0x81 O row 1 col 0 ok" }, Opened(2));
            Assert.Equal("True", host.Run("issue 6-10-3 7 25"));
            Assert.Equal(new[] { "station 0x81 O row 1 col 0 ok" }, Opened(1));

            // The same small request on smart lockers opens one door in each bin; 7-20-3 has no
            // capacity given.
            var smart = StartModuLock("7", "SmartLockers=True", "7-10-3:10:30:30", "7-20-3:10:25");
            Assert.Equal("True", smart.Run("issue 7-10-3 7 25"));
            Assert.Equal(new[] { "station 0x81 O row 1 col 0 ok" }, Opened(1));
            Assert.Equal("True", smart.Run("issue 7-20-3 7 25"));
            Assert.Equal(new[] { "station 0x81 O row 2 col 0 ok" }, Opened(1));
        }

        [Fact]
        public void ReturnToJoinedBinOpensItsEmptyDoors()
        {
            var host = StartModuLock("8", "8-10-3:10:10", "8-20-3:10:30");
            Assert.Equal("True", host.Run("return 8-10-3 10"));
            Assert.Equal(new[] { "station 0x81 O row 1 col 0 ok" }, Opened(1));
            Assert.Equal("True", host.Run("return 8-10-3 15"));
            Assert.Equal(new[] { "station 0x81 C row 0 col 4 ok", "station 0x81 O row 1 col 0 ok" }, Opened(2));
            // A return to 8-20-3 is expected to be refused, and the empty Frames() shows nothing
            // is sent.
            Assert.Equal("False", host.Run("return 8-20-3 10"));
            Assert.Empty(_controller.Frames());
        }

        [Fact]
        public void OpenOpenAllCountAndReset()
        {
            var host = StartModuLock("9", "9-3", "9-10-2");
            Assert.Equal("True", host.Run("open 9-10-2"));
            Assert.Equal(new[] { "station 0x81 C row 0 col 4 ok" }, Opened(1));
            Assert.Equal("True", host.Run("openall"));
            // openall is expected to open three lockers, including the one open 9-10-2 opened.
            Assert.Equal(new[] { "station 0x81 O row 0 col 1 ok", "station 0x81 C row 0 col 4 ok", "station 0x81 O row 1 col 0 ok" }, Opened(3));
            Assert.Equal("2", host.Run("count"));
            Assert.Equal("True", host.Run("adjust 9-3 5"));
            Assert.Equal("True", host.Run("chooses 9-3"));
            // reset sends the reset frame alone, with no open before it.
            Assert.Equal("True", host.Run("reset"));
            Assert.Equal(new[] { Reset }, _controller.Frames(1));
        }

        [Fact]
        public void LockerAddressFollowsLetterOddEvenAndControllerRules()
        {
            // Called directly, with no host; a letter bin and a numbered bin are expected to give
            // these four-element addresses.
            Assert.Equal(new object[] { 1, 0, 'O', 11 }, (object[])ModuLockMachineInterface.GetHardwareAddress("5-B3"));
            Assert.Equal(new object[] { 1, 0, 'C', 12 }, (object[])ModuLockMachineInterface.GetHardwareAddress("5-12"));

            var host = StartModuLock("10", "10-81");
            Assert.Equal("True", host.Run("issue 10-81 1 1"));
            // Bin 10-81 is expected to use 0x82 rather than 0x81 in both its open and reset
            // frames.
            Assert.Equal(new[] { "station 0x82 O row 0 col 0 ok", "station 0x82 R reset ok" }, _controller.Frames(2));
        }

        [Fact]
        public void ErrorsAreReportedAndTheHostGoesOn()
        {
            var host = StartModuLock("11", "11-14");
            // A bin with no '-' makes the issue throw, and the host returns the formatted message.
            Assert.Equal("error: " + string.Format(ATRMessage.Invalid_bin_identifier_0_Bin_id_should_be_in_the_format_CribLocker, "1114"), host.Run("issue 1114 1 1"));

            using (var silent = new Controller("--silent"))
            {
                // Started without StartModuLock, so only WriteTry=2 is set. With no answer, the
                // write is expected to be sent twice, the issue to fail and the error to reach
                // standard error.
                var unanswered = Start("ModuLock", "12", "ComPort=" + silent.Link, "WriteTry=2", "12-14");
                Assert.Equal("False", unanswered.Run("issue 12-14 1 1"));
                Assert.Equal(2, silent.Frames(2).Count);
                Assert.Contains(ATRMessage.Error_communicating_with_ModuLock_Hardware_Check_cableswires_for_connectivity, Errors.ToString());
            }

            // A port that cannot be opened does not stop the host from being built; the problem
            // goes to standard error.
            Start("ModuLock", "13", "ComPort=/dev/no-such-port", "13-14");
            Assert.Contains("Problem opening com port: /dev/no-such-port", Errors.ToString());

            // ComPort=DEBUG needs no controller process, and the issue still succeeds.
            var debug = Start("ModuLock", "14", "ComPort=DEBUG", "14-14");
            Assert.Equal("True", debug.Run("issue 14-14 1 1"));
        }

        [Fact]
        public void ALateAnswerIsWaitedForAndANakEndsTheTries()
        {
            using (var late = new Controller("--late"))
            {
                // A late answer is still waited for, so the issue succeeds with the usual two
                // frames.
                Assert.Equal("True", Start("ModuLock", "15", "ComPort=" + late.Link, "LockBurst=0", "15-14").Run("issue 15-14 1 1"));
                Assert.Equal(new[] { "station 0x81 C row 1 col 1 ok", Reset }, late.Frames(2));
            }

            using (var nak = new Controller("--nak"))
            {
                // A NAK ends the tries at once: the issue fails after one open and its reset.
                Assert.Equal("False", Start("ModuLock", "16", "ComPort=" + nak.Link, "LockBurst=0", "16-14").Run("issue 16-14 1 1"));
                Assert.Equal(new[] { "station 0x81 C row 1 col 1 ok", Reset }, nak.Frames(2));
            }
        }

        public override void Dispose()
        {
            // Hosts are disposed first, then the controller process is killed and its link
            // deleted.
            base.Dispose();
            _controller.Dispose();
        }
    }
}
