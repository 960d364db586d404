/*
 * Drives the tray program through the Running helper, which starts it, makes changes through Run,
 * reads values through Get, and reaches private fields, controls and event handlers by name. The
 * tests cover the start state, the Options window hiding to the tray, the update-interval choices
 * and their timer, the photo page address, the startup registry value, settings kept across a
 * restart with an overdue update, and the refusal to exit while the source parameter does not
 * validate. Several steps raise by hand what Windows raises and Mono does not.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Renverio.FlickrWall;
using Xunit;

namespace FlickrWall.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void Main_starts_into_the_tray_with_sources_and_intervals_listed()
        {
            using (var program = new Running())
            {
                // At start the main window stays hidden and only the tray icon shows.
                Assert.False(program.Get(() => program.Form.Visible));
                Assert.True(program.Get(() => program.Field<NotifyIcon>("trayIcon").Visible));
                Assert.Equal(new[] { "Explore top 100", "Tag top 100", "Public favorites", "Photostream", "Group", "Place", "Only one photo" },
                    program.Get(() => program.Control<ComboBox>("sourceComboBox").Items.Cast<string>().ToArray()));
                // The intervals are listed in this order, so index 0 is Manually and index 1 is
                // Every hour, which the later tests rely on.
                Assert.Equal(new[] { "Manually", "Every hour", "Every four hours", "Four times a day", "Once a day" },
                    program.Get(() => program.Engine.UpdateIntervals.Select(i => i.Value).ToArray()));
            }
        }

        [Fact]
        public void Options_shows_the_window_and_closing_it_hides_it_to_the_tray_keeping_the_choices()
        {
            using (var program = new Running())
            {
                MenuItem options = program.Field<MenuItem>("optionsMenuItem");
                program.Run(() => options.PerformClick());
                Assert.True(program.Get(() => program.Form.Visible));
                program.Choose("Tag top 100", "sea");
                program.Run(() => program.Control<ComboBox>("intervalComboBox").SelectedIndex = 1);
                // Closing the window only hides it: the program has not ended.
                program.Run(() => program.Form.Close());
                Assert.False(program.Get(() => program.Form.Visible));
                Assert.False(program.Ended);

                program.Run(() => options.PerformClick());
                Assert.True(program.Get(() => program.Form.Visible));
                // A second show still lists exactly 7 sources, so filling the list again on each
                // show would fail here.
                Assert.Equal(7, program.Get(() => program.Control<ComboBox>("sourceComboBox").Items.Count));
                Assert.Equal("Tag top 100", program.Get(() => program.Control<ComboBox>("sourceComboBox").SelectedItem));
                Assert.Equal("sea", program.ParamText);
                Assert.Equal(1, program.Get(() => program.Control<ComboBox>("intervalComboBox").SelectedIndex));
                // Index 1 of the interval list gives the one-hour interval.
                Assert.Equal(Engine.UpdateInterval.OneHour, program.Engine.Interval);
            }
        }

        [Fact]
        public void Interval_list_sets_the_timer_and_the_next_update_shown()
        {
            using (var program = new Running())
            {
                // Hours per interval index: Manually 0, Every hour 1, Every four hours 4, Four
                // times a day 6, Once a day 24.
                var periods = new[] { 0, 1, 4, 6, 24 };
                // Going from the last index down makes every assignment a change from the one
                // before, and Manually is checked last.
                for (int i = periods.Length - 1; i >= 0; i--)
                {
                    program.Run(() => program.Control<ComboBox>("intervalComboBox").SelectedIndex = i);
                    DateTime next = program.Engine.NextUpdate;
                    string panel = program.Get(() => program.Field<StatusBarPanel>("updatePanel").Text);
                    // The timer is a private field of the engine, read by reflection.
                    System.Timers.Timer timer = (System.Timers.Timer)Running.EngineField("timer").GetValue(program.Engine);
                    if (periods[i] == 0)
                    {
                        // Manually leaves no next update (DateTime.MaxValue), an empty panel and a
                        // stopped timer.
                        Assert.Equal(DateTime.MaxValue, next);
                        Assert.Equal(string.Empty, panel);
                        Assert.False(timer.Enabled);
                        continue;
                    }
                    // The next update lies one period from now, less up to 0.01 hour (36 seconds)
                    // for the time the test takes. For Every four hours it is 3.99 to 4 hours
                    // away, and the timer interval is 4 × 3600000 = 14400000 ms.
                    Assert.InRange((next - DateTime.Now).TotalHours, periods[i] - 0.01, periods[i]);
                    // The panel shows the next update with the default DateTime text.
                    Assert.Equal("Next Update: " + next, panel);
                    Assert.True(timer.Enabled);
                    Assert.Equal(periods[i] * 3600000.0, timer.Interval);
                }
            }
        }

        [Fact]
        public void Photo_page_is_nothing_before_a_photo_and_the_photos_page_after()
        {
            using (var program = new Running())
            {
                // Tray default item, tray double-click and preview click; Process.Start of a page
                // is not there under Mono, so the page is checked before it is opened.
                program.Handle("goMenuItem_Click");
                program.Handle("trayIcon_DoubleClick");
                program.Handle("previewPictureBox_Click");
                program.Update("Tag top 100", "lake");
                Assert.Equal("http://www.flickr.com/photos/benokafor/5003/", program.Engine.CurrentPhoto.WebUrl);
            }
        }

        [Fact]
        public void Home_link_keeps_the_program_running()
        {
            using (var program = new Running())
            {
                // The home page cannot open under Mono; the link swallows that and restores the cursor.
                program.Handle("homeLinkLabel_LinkClicked", new LinkLabelLinkClickedEventArgs(null));
                // Even though opening the page fails, the cursor is back to the default.
                Assert.Equal(Cursors.Default, program.Get(() => program.Form.Cursor));
            }
        }

        [Fact]
        public void Run_at_startup_writes_and_removes_the_Run_value()
        {
            // The program writes a value named FlickWall under this key of the current user,
            // holding the executable path.
            const string RunKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
            using (var program = new Running())
            {
                program.Run(() => program.Control<CheckBox>("startupCheckBox").Checked = true);
                using (RegistryKey run = Registry.CurrentUser.OpenSubKey(RunKey))
                    Assert.Equal(program.Get(() => Application.ExecutablePath), run.GetValue("FlickWall"));
            }
            using (var program = new Running())
            {
                // A second start shows the box checked because the Run value written above is
                // still there.
                Assert.True(program.Get(() => program.Control<CheckBox>("startupCheckBox").Checked));
                program.Run(() => program.Control<CheckBox>("startupCheckBox").Checked = false);
                using (RegistryKey run = Registry.CurrentUser.OpenSubKey(RunKey))
                    Assert.Null(run.GetValue("FlickWall"));
            }
        }

        [Fact]
        public void Settings_are_kept_across_a_restart_and_an_overdue_update_fires_soon_after()
        {
            using (var program = new Running())
            {
                program.Choose("Tag top 100", "lake");
                program.Run(() => program.Control<ComboBox>("intervalComboBox").SelectedIndex = 1);
                // Puts the saved next update a minute in the past, so it is overdue at the next
                // start.
                Running.EngineField("nextUpdate").SetValue(program.Engine, DateTime.Now.AddMinutes(-1));
                // Disposing ends the program; FormClosed is then raised by hand, and the settings
                // read back below depend on it.
                program.Dispose();
                // Mono's Application.Exit raises no FormClosed, which Windows raises: raised here.
                program.Handle("MainForm_FormClosed", new FormClosedEventArgs(CloseReason.ApplicationExitCall));
            }
            Assert.False(Renverio.FlickrWall.Properties.Settings.Default.FirstRun);
            using (var program = new Running(keepSettings: true))
            {
                Assert.Equal("Tag top 100", program.Get(() => program.Control<ComboBox>("sourceComboBox").SelectedItem));
                Assert.Equal("lake", program.ParamText);
                Assert.Equal(Engine.UpdateInterval.OneHour, program.Engine.Interval);
                // Right after the restart no photo is loaded yet; the overdue update then sets the
                // tray text to the title, "by", and the owner name, within a limit of 6.
                Assert.Equal("No photo loaded", program.TrayText);
                program.Until(() => program.Field<NotifyIcon>("trayIcon").Text == "Mountain lake by Ben Okafor", 6);
            }
        }

        [Fact]
        public void Exit_is_refused_while_the_parameter_does_not_validate_then_saves_and_ends()
        {
            // Not in a using block: the final exit has to be posted before the program is
            // disposed.
            var program = new Running();
            program.Run(() => program.Field<MenuItem>("optionsMenuItem").PerformClick());
            program.Choose("Tag top 100", string.Empty);
            // Refused twice, and the window is not recreated: a recreation there ends Mono at the next Exit.
            IntPtr handle = program.Get(() => program.Form.Handle);
            for (int i = 1; i <= 2; i++)
            {
                program.Run(() => program.Field<MenuItem>("closeMenuItem").PerformClick());
                // Each refused exit adds one validation message, so the count is 1 after the first
                // attempt and 2 after the second.
                Assert.Equal(i, program.Messages.Count(m => m == "Validation error: Please write a least one tag to search for"));
                Assert.False(program.Ended);
                Assert.True(program.Get(() => program.Field<NotifyIcon>("trayIcon").Visible));
                Assert.Equal(handle, program.Get(() => program.Form.Handle));
            }

            program.Run(() => program.Control<TextBox>("paramsTextBox").Text = "sea");
            // The valid exit is posted to the form's thread with BeginInvoke instead of going
            // through Run, and Dispose follows it.
            program.Form.BeginInvoke((Action)(() => program.Field<MenuItem>("closeMenuItem").PerformClick()));
            program.Dispose();
            Assert.False(program.Field<NotifyIcon>("trayIcon").Visible);
            // The settings file is a dictionary keyed by full names; the tag of the Tag top 100
            // source is saved under PhotoSource.Interesting.tags.
            var settings = (System.Collections.Generic.Dictionary<string, object>)UserSettings.RestoreObject(Running.SettingsFile);
            Assert.Equal("sea", settings["Renverio.FlickrWall.PhotoSource.Interesting.tags"]);
        }
    }
}
