using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RemoteBatteryWatcherWM.Tests {
    /// <summary>
    /// The stand-ins that every test shares: the Google stand-in server on 127.0.0.1, google.config
    /// pointing the program at it, a battery at 75 % on AC for the coredll stand-in, and a browser
    /// that writes the page's address to opened.txt for xdg-open.
    /// </summary>
    public class StandIns : IDisposable {
        public const string URL = "http://127.0.0.1:18089";
        public static readonly string Dir = Path.GetDirectoryName(new Uri(typeof(StandIns).Assembly.CodeBase).LocalPath);
        private readonly Process server;

        public StandIns() {
            File.WriteAllText(Path.Combine(Dir, "google.config"), "<appSettings>" +
                "<add key=\"REQUEST_OAUTH_URL\" value=\"" + URL + "/o/oauth2/auth\" />" +
                "<add key=\"GET_TOKEN_URL\" value=\"" + URL + "/o/oauth2/token\" />" +
                "<add key=\"GET_APPSTATE_URL\" value=\"" + URL + "/appstate/v1/states/0\" /></appSettings>");
            server = Process.Start(new ProcessStartInfo("sh", "-c \"exec python3 google_stub.py 18089 2>google_stub.log\"") { WorkingDirectory = Dir, UseShellExecute = false });
            string battery = Path.Combine(Dir, "power_supply");
            Directory.CreateDirectory(Path.Combine(battery, "BAT0"));
            Directory.CreateDirectory(Path.Combine(battery, "AC"));
            File.WriteAllText(Path.Combine(battery, "BAT0/type"), "Battery\n");
            File.WriteAllText(Path.Combine(battery, "BAT0/capacity"), "75\n");
            File.WriteAllText(Path.Combine(battery, "AC/type"), "Mains\n");
            File.WriteAllText(Path.Combine(battery, "AC/online"), "1\n");
            Environment.SetEnvironmentVariable("COREDLL_POWER_SUPPLY", battery);
            // xdg-open hands the page to $BROWSER where no desktop is set up
            File.WriteAllText(Path.Combine(Dir, "browser.sh"), "#!/bin/sh\necho \"$1\" > \"$(dirname \"$0\")/opened.txt\"\n");
            Process.Start("chmod", "+x " + Path.Combine(Dir, "browser.sh")).WaitForExit();
            Environment.SetEnvironmentVariable("BROWSER", Path.Combine(Dir, "browser.sh"));
            for (int i = 0; i < 50 && !answers(); i++) {
                Thread.Sleep(100);
            }
        }

        public void Dispose() {
            server.Kill();
        }

        private static bool answers() {
            try {
                new WebClient().DownloadString(URL + "/o/oauth2/auth?client_id=x&response_type=code");
                return true;
            }
            catch (WebException) {
                return false;
            }
        }

        /// <summary>A code from the stand-in's page, as the user copies it from the browser.</summary>
        public static string NewCode() {
            string page = new WebClient().DownloadString(URL + "/o/oauth2/auth?client_id=" + Defines.CLIENT_ID.value + "&response_type=code");
            int start = page.IndexOf("readonly>") + "readonly>".Length;
            return page.Substring(start, page.IndexOf("</textarea>") - start);
        }

        /// <summary>Saves a fresh token, as Auth does with a pasted code.</summary>
        public static void Authorize() {
            Assert.True(new GoogleOAuth().createToken(NewCode()));
        }

        /// <summary>Another device's upload: the App State's data replaced with the given JSON.</summary>
        public static void PutState(string data) {
            WebClient client = new WebClient();
            client.Headers.Add("Authorization", "Bearer " + new GoogleOAuth().getAccessToken());
            client.UploadString(URL + "/appstate/v1/states/0", "PUT", CodeBetter.Json.Converter.Serialize(
                new System.Collections.Generic.Dictionary<string, string> { { "kind", "appstate#updateRequest" }, { "data", data } }));
        }

        public static string GetState() {
            WebClient client = new WebClient();
            client.Headers.Add("Authorization", "Bearer " + new GoogleOAuth().getAccessToken());
            return client.DownloadString(URL + "/appstate/v1/states/0");
        }

        /// <summary>The scheduled launch's handle that the program saved.</summary>
        public static string Handle() {
            return System.Text.Encoding.Unicode.GetString(File.ReadAllBytes(Path.Combine(Dir, "handle.xml")));
        }

        public static void Delete(string fileName) {
            File.Delete(Path.Combine(Dir, fileName));
        }

        /// <summary>Pumps the window's messages until the condition holds, for 20 s at most.</summary>
        public static void WaitFor(Func<bool> condition) {
            DateTime limit = DateTime.Now.AddSeconds(20);
            while (!condition() && DateTime.Now < limit) {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        /// <summary>Runs the action while a timer hands each modal window that opens to answer.</summary>
        public static void Answering(Action<Form> answer, Action action) {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 300;
            timer.Tick += delegate {
                Form modal = null;
                foreach (Form form in Application.OpenForms) {
                    if (form.Modal && form.Visible) {
                        modal = form;
                    }
                }
                if (modal != null) {
                    answer(modal);
                }
            };
            timer.Start();
            try {
                action();
            }
            finally {
                timer.Dispose();
            }
        }

        public static object Field(object obj, string name) {
            return obj.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(obj);
        }

        /// <summary>Clicks: calls the private event handler.</summary>
        public static void Click(object form, string handler) {
            form.GetType().GetMethod(handler, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });
        }
    }

    [CollectionDefinition("stand-ins")]
    public class StandInsCollection : ICollectionFixture<StandIns> {
    }
}
