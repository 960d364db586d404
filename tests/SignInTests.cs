using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Renverio.FlickrWall;
using Xunit;

namespace FlickrWall.Tests
{
    public class SignInTests
    {
        [Fact]
        public void Code_typed_at_sign_in_signs_in_is_kept_across_a_restart_and_sign_out_clears_it()
        {
            // The service address is kept to build the expected icon address and to restore the
            // variable after it is pointed elsewhere.
            string service = Environment.GetEnvironmentVariable("FLICKR_STANDIN");
            string icon = service + "icons/analopes.png";
            using (var program = new Running())
            {
                // Engine.SignIn gets a request token, then opens the authorization page, which
                // Mono cannot do; MainForm.SignIn then asks for the code in AccessCodeForm.
                Assert.Throws<System.ComponentModel.Win32Exception>(() => program.Engine.SignIn());
                Assert.NotNull(Running.EngineField("requestToken").GetValue(program.Engine));
                // Answer fills in the modal dialog when it shows: it types the code and clicks Ok,
                // whose DialogResult is OK.
                program.Answer = dialog =>
                {
                    dialog.Controls["codeTextBox"].Text = "123-456-789";
                    ((Button)dialog.Controls["okButton"]).PerformClick();
                };
                var form = program.Get(() => new AccessCodeForm());
                Assert.Equal(DialogResult.OK, program.Get(() => form.ShowDialog(program.Form)));
                // Assigning the code is the only step between the dialog and the signed-in checks
                // below.
                program.Engine.VerificationCode = form.VerificationCode;

                Assert.True(program.Engine.SignedIn);
                Assert.Equal("Ana Lopes", program.Engine.UserName);
                Assert.Equal(icon, program.Engine.BuddyIcon);
                program.Engine.Save();
                var settings = (Dictionary<string, object>)UserSettings.RestoreObject(Running.SettingsFile);
                Assert.StartsWith("10001@N00", (string)settings["Renverio.FlickrWall.Engine.accesstoken"]);
            }
            // A start while the service cannot be reached keeps the sign-in for the next one.
            Environment.SetEnvironmentVariable("FLICKR_STANDIN", "http://127.0.0.1:9/");
            try
            {
                // Starting and disposing is the whole step; the saved sign-in must still be there
                // for the next start.
                using (new Running(keepSettings: true))
                {
                }
            }
            finally
            {
                // Restored in finally, so the later starts reach the service even if this start
                // throws.
                Environment.SetEnvironmentVariable("FLICKR_STANDIN", service);
            }
            using (var program = new Running(keepSettings: true))
            {
                // Mono's PictureBox cannot start a load while another runs (Windows cancels the
                // first), so Form_Load stops at the buddy icon; the labels before it show.
                Assert.Equal("Exception: WebClient does not support concurrent I/O operations.", program.LastMessage);
                Assert.Equal("Ana Lopes", program.Get(() => program.Control<Label>("currentUserLabel").Text));
                Assert.Equal("sign out?", program.Get(() => program.Control<LinkLabel>("signinLinkLabel").Text));

                // With a user signed in, this link handler signs out and resets the labels.
                program.Handle("loginLinkLabel_LinkClicked", new LinkLabelLinkClickedEventArgs(null));
                Assert.False(program.Engine.SignedIn);
                Assert.Equal("Not signed in", program.Get(() => program.Control<Label>("currentUserLabel").Text));
                Assert.Equal("sign in?", program.Get(() => program.Control<LinkLabel>("signinLinkLabel").Text));
            }
        }

        [Fact]
        public void Wrong_code_leaves_the_program_signed_out_and_a_new_sign_in_asks_a_new_token()
        {
            using (var program = new Running())
            {
                Assert.False(program.SignIn("000-000-000"));
                Assert.Null(program.Engine.UserName);
                // A failed code also clears the request token, so the next attempt asks for a new
                // one.
                Assert.Null(Running.EngineField("requestToken").GetValue(program.Engine));
                Assert.True(program.SignIn("987-654-321"));
                Assert.Equal("Ben Okafor", program.Engine.UserName);
            }
        }
    }
}
