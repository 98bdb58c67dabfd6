/*
 * Runs the built executable under mono with one argument, as the scheduler does, and reads its
 * standard error. The auto-launch run must wake the adapter, upload this device's record and
 * schedule the next launch one interval ahead, saving the handle. The cancel run must report that
 * the same handle was cleared.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace RemoteBatteryWatcherWM.Tests {
    /// <summary>The service modes, run as the scheduler runs them: the executable with its argument.</summary>
    [Collection("stand-ins")]
    public class ProgramTests {

        private static string run(string argument) {
            // Starting in Dir lets the program find google.config, its settings and its token
            // file.
            ProcessStartInfo info = new ProcessStartInfo("mono", "RemoteBatteryWatcherWM.exe " + argument);
            info.WorkingDirectory = StandIns.Dir;
            info.UseShellExecute = false;
            info.RedirectStandardError = true;
            Process process = Process.Start(info);
            string stderr = process.StandardError.ReadToEnd();
            process.WaitForExit();
            // Each mode must exit with code 0.
            Assert.Equal(0, process.ExitCode);
            return stderr;
        }

        [Fact]
        public void AutoLaunchSavesThisDeviceAndSchedulesTheNextLaunchThenCancelClearsIt() {
            StandIns.Authorize();
            SettingControl settings = new SettingControl();
            settings.INTERVAL = 600;
            settings.writeXML();

            string stderr = run(Defines.ARG_AUTO_LAUNCH);

            // Captures the launched path, the launch time and the handle number.
            Match launch = Regex.Match(stderr, "launch \"(.*)\" -autolaunch at (.*), handle (\\d+)");
            Assert.True(launch.Success, stderr);
            Assert.Equal(Path.Combine(StandIns.Dir, "RemoteBatteryWatcherWM.exe"), launch.Groups[1].Value);
            double seconds = (DateTime.Parse(launch.Groups[2].Value) - DateTime.Now).TotalSeconds;
            // With INTERVAL 600, the launch must be 590 to 600 s away, which leaves room for the
            // time spent running.
            Assert.InRange(seconds, 590, 600);
            Assert.Equal(launch.Groups[3].Value, StandIns.Handle());
            // the adapter is woken before the work and put to sleep after it
            Assert.InRange(stderr.IndexOf("DevicePowerNotify(WLP1:, D0"), 0, launch.Index);
            Assert.True(stderr.IndexOf("DevicePowerNotify(WLP1:, D4") > launch.Index, stderr);
            // GetState returns JSON whose data entry is a JSON string, so the quotes inside the
            // record appear escaped.
            Assert.Contains("\\\"devicename\\\":\\\"" + settings.DEVICE_NAME + "\\\"", StandIns.GetState());
            Assert.Contains("\\\"batteryLevel\\\":75", StandIns.GetState());

            // Cancelling must clear the handle that was saved by the auto launch.
            Assert.Contains("handle " + StandIns.Handle() + " cleared", run(Defines.ARG_CANCEL_LAUNCH));
        }
    }
}
