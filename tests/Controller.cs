/*
 * Starts a Python ModuLock controller script on a fresh temporary link path, which tests hand to
 * the machine as its com port. The constructor blocks until the script prints ready; each later
 * line it prints is one decoded frame, gathered on the output-reading thread under a lock. Frames
 * waits for an expected count, then hands over and clears what has arrived, and Dispose kills the
 * process and deletes the link.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ModuLockHardware.Tests
{
    /// <summary>
    /// Runs the ModuLock controller stand-in on a pseudo-terminal and collects the frames it decodes.
    /// </summary>
    public sealed class Controller : IDisposable
    {
        private readonly Process _process;
        private readonly List<string> _frames = new List<string>();
        private readonly ManualResetEventSlim _ready = new ManualResetEventSlim();

        /// <param name="options">the stand-in's options: --silent, --nak, --late</param>
        public Controller(string options = "")
        {
            // A new GUID per instance keeps the path unique, so several controllers can run at
            // once, as ModuLockTests does.
            Link = Path.Combine(Path.GetTempPath(), "modulock-" + Guid.NewGuid().ToString("N"));
            // Four levels up from the test output directory, then into stubs/ModuLockController.
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "ModuLockController", "controller.py");
            _process = new Process { StartInfo = new ProcessStartInfo("python3", string.Format("\"{0}\" \"{1}\" {2}", script, Link, options))
                { UseShellExecute = false, RedirectStandardOutput = true } };
            _process.OutputDataReceived += (sender, e) =>
            {
                // The handler runs on another thread; e.Data is null when the output ends, which
                // is neither ready nor a frame.
                if (e.Data == "ready") _ready.Set();
                else if (e.Data != null) lock (_frames) _frames.Add(e.Data);
            };
            _process.Start();
            _process.BeginOutputReadLine();
            // Construction fails if ready has not come within 10 seconds.
            if (!_ready.Wait(TimeSpan.FromSeconds(10))) throw new TimeoutException("controller stand-in did not start");
        }

        public string Link { get; private set; }

        /// <summary>The frames received since the last call, once at least expected have come or a while has passed.</summary>
        public List<string> Frames(int expected = 0)
        {
            // Polls every 30 ms, at most 100 times (about 3 seconds), until the expected frames
            // are in. The extra 100 ms lets further frames arrive so a test also sees ones it did
            // not expect; with expected 0, only that 100 ms is waited.
            for (var wait = 0; wait < 100 && Count() < expected; wait++) Thread.Sleep(30);
            Thread.Sleep(100);
            lock (_frames)
            {
                // Copying and clearing under one lock means each frame is returned by exactly one
                // call.
                var frames = new List<string>(_frames);
                _frames.Clear();
                return frames;
            }
        }

        private int Count()
        {
            lock (_frames) return _frames.Count;
        }

        public void Dispose()
        {
            // WaitForExit makes sure the process is gone before the link is deleted.
            _process.Kill();
            _process.WaitForExit();
            if (File.Exists(Link)) File.Delete(Link);
        }
    }
}
