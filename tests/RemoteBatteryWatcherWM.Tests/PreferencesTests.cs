/*
 * Walks the Google authentication in Preferences. button1_Click opens the consent page.
 * button2_Click with no code shows nothing. With a fresh code it shows "Success" and reveals
 * lblAuthorized. With the same code again it shows "Error", hides the label and leaves the token
 * file as it was. A newly opened Preferences shows the label from the saved token.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace RemoteBatteryWatcherWM.Tests {
    /// <summary>The settings dialog's Google authentication: the page, then Auth with its code.</summary>
    [Collection("stand-ins")]
    public class PreferencesTests {

        [Fact]
        public void AuthenticationStartOpensThePageAndAuthWithItsCodeAuthorizes() {
            // Removing the token file makes the label start hidden.
            StandIns.Delete("token.json");
            StandIns.Delete("opened.txt");
            Preferences preferences = new Preferences();
            preferences.Show();
            Label authorized = (Label)StandIns.Field(preferences, "lblAuthorized");
            Assert.False(authorized.Visible);
            List<string> shown = new List<string>();
            // Records the title of each modal dialog, then closes it so the click can return.
            System.Action<Form> ok = dialog => {
                shown.Add(dialog.Text);
                dialog.Close();
            };

            StandIns.Answering(ok, () => StandIns.Click(preferences, "button1_Click"));
            // The expected start of the address: client_id followed by the escaped redirect_uri,
            // in the order makeQuery builds them.
            string url = Defines.REQUEST_OAUTH_URL + "?client_id=" + Defines.CLIENT_ID.value + "&redirect_uri=urn%3Aietf%3Awg%3Aoauth%3A2.0%3Aoob";
            Assert.Contains("OpenRequestOAuthURL: " + url, File.ReadAllText(Path.Combine(StandIns.Dir, "log.txt")));
            StandIns.WaitFor(() => File.Exists(Path.Combine(StandIns.Dir, "opened.txt")));
            // StartsWith is used because the written address continues with more pairs and ends
            // with a newline.
            Assert.StartsWith(url, File.ReadAllText(Path.Combine(StandIns.Dir, "opened.txt")));

            StandIns.Answering(ok, () => StandIns.Click(preferences, "button2_Click"));
            // With the code box still empty, no dialog appears.
            Assert.Empty(shown);

            TextBox code = (TextBox)StandIns.Field(preferences, "txtCode");
            // Fetches a fresh code, as a user would copy it from the page.
            code.Text = StandIns.NewCode();
            StandIns.Answering(ok, () => StandIns.Click(preferences, "button2_Click"));
            Assert.Equal(new string[] { "Success" }, shown);
            Assert.True(authorized.Visible);

            // a used code is a wrong code, and leaves the saved token as it was
            string saved = File.ReadAllText(Path.Combine(StandIns.Dir, "token.json"));
            StandIns.Answering(ok, () => StandIns.Click(preferences, "button2_Click"));
            Assert.Equal(new string[] { "Success", "Error" }, shown);
            Assert.False(authorized.Visible);
            // The saved token must match byte for byte the one written by the successful exchange.
            Assert.Equal(saved, File.ReadAllText(Path.Combine(StandIns.Dir, "token.json")));
            preferences.Close();

            Preferences reopened = new Preferences();
            reopened.Show();
            Assert.True(((Label)StandIns.Field(reopened, "lblAuthorized")).Visible);
            reopened.Close();
        }
    }
}
