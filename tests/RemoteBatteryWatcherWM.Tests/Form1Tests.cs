/*
 * Drives Form1 in process. The tests read the Text of its top-level controls and call its private
 * handlers and methods through reflection or the StandIns helpers. The first test checks the rows
 * for this device, then for another device after a reload. It also checks the shortcut files and
 * that a refresh running after the window closes throws nothing. The second test checks that the
 * settings dialog stores the interval, shows it again, and reschedules the launch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace RemoteBatteryWatcherWM.Tests {
    /// <summary>The main window: the devices' rows, Refresh, the shortcuts and the settings dialog.</summary>
    [Collection("stand-ins")]
    public class Form1Tests {

        /// <summary>
        /// Only direct children of the form are read, not controls nested inside containers.
        /// </summary>
        private static List<string> texts(Form form) {
            List<string> texts = new List<string>();
            foreach (Control control in form.Controls) {
                texts.Add(control.Text);
            }
            return texts;
        }

        [Fact]
        public void WindowShowsThisDeviceThenAnotherAfterRefreshAndWritesTheShortcuts() {
            // Without a settings file, the device name and interval fall back to their defaults.
            StandIns.Delete("setting.xml");
            StandIns.Authorize();
            // An empty stored list leaves this device as the only row.
            StandIns.PutState("[]");
            string name = new SettingControl().DEVICE_NAME;
            Form1 form = new Form1();
            form.Show();
            StandIns.WaitFor(() => texts(form).Contains(name));
            // 75% is the battery level that StandIns sets up for the power call.
            Assert.Contains("75%", texts(form));
            Assert.Contains(texts(form), text => text.EndsWith(" sec ago"));

            // A record two hours old with a 600 s interval. Its age is expected to read "2 hours
            // ago".
            StandIns.PutState("[{\"devicename\":\"tablet\",\"datetime\":\"" + DateTime.Now.AddHours(-2).ToString("o") + "\",\"batteryLevel\":30,\"interval\":600}]");
            StandIns.Click(form, "menuItem2_Click");
            StandIns.WaitFor(() => texts(form).Contains("tablet"));
            Assert.Contains("2 hours ago", texts(form));
            Assert.Contains(name, texts(form));

            foreach (string shortcut in new string[] { Defines.SHORTCUT_START, Defines.SHORTCUT_STOP }) {
                // Each shortcut file reads "length#target". The text is split at the first '#',
                // and the number must equal the length of the rest.
                string[] parts = File.ReadAllText(Path.Combine(StandIns.Dir, shortcut)).Split(new char[] { '#' }, 2);
                Assert.Equal(parts[1].Length, int.Parse(parts[0]));
            }
            form.Close();

            // a refresh that ends after the window has closed
            Exception error = null;
            // Runs getNewData on another thread after Close. A failure arrives wrapped by Invoke
            // and is stored for the assertion.
            Thread refresh = new Thread(() => {
                try {
                    typeof(Form1).GetMethod("getNewData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
                }
                catch (Exception e) {
                    error = e;
                }
            });
            refresh.Start();
            refresh.Join();
            Assert.Null(error);
        }

        [Fact]
        public void SettingsDialogStoresTheIntervalAndReschedulesTheLaunch() {
            StandIns.Delete("setting.xml");
            StandIns.Delete("handle.xml");
            Form1 form = new Form1();
            form.Show();
            StandIns.WaitFor(() => texts(form).Contains("Battery Level"));

            // While menuItem1_Click shows its modal dialog, the timer in Answering sets the
            // interval and closes the dialog.
            StandIns.Answering(dialog => {
                ((ComboBox)StandIns.Field(dialog, "cmbInterval")).SelectedValue = "1800";
                dialog.Close();
            }, () => StandIns.Click(form, "menuItem1_Click"));
            Assert.Equal(1800, new SettingControl().INTERVAL);
            // The saved handle is kept so it can be checked against the one after the second
            // change, which must differ.
            string first = StandIns.Handle();

            string shown = null;
            StandIns.Answering(dialog => {
                ComboBox interval = (ComboBox)StandIns.Field(dialog, "cmbInterval");
                shown = (string)interval.SelectedValue;
                interval.SelectedValue = "600";
                dialog.Close();
            }, () => StandIns.Click(form, "menuItem1_Click"));
            // The dialog opens showing the interval stored by the first change.
            Assert.Equal("1800", shown);
            Assert.Equal(600, new SettingControl().INTERVAL);
            Assert.NotEqual(first, StandIns.Handle());
            form.Close();
        }
    }
}
