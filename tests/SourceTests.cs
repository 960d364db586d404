/*
 * Tests each photo source on a running program and checks, for each one, which photo ends up in
 * the tray, how its parameter is normalised and shown, and the message that refuses bad input.
 * Refused and Listed wrap the common checks, and Choose scripts the answer to the chooser dialog
 * that some sources open. Dragged and Drop build a drag payload and feed it to the main form
 * through its own protected drag handlers. The drop tests then check which source claims each
 * link, that the choice is saved to the settings file, and that a drop that isn't a link leaves
 * the current source alone.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Renverio.FlickrWall.Interfaces;
using Xunit;

namespace FlickrWall.Tests
{
    public class SourceTests
    {
        /// <summary>
        /// Runs an update with the given source and parameter, then asserts that the last message
        /// is the message with the "Validation error: " prefix.
        /// </summary>
        private static void Refused(Running program, string source, string param, string message)
        {
            program.Update(source, param);
            Assert.Equal("Validation error: " + message, program.LastMessage);
        }

        /// <summary>
        /// Counts the photos the current source has listed by casting it to IPhotos, so the tests
        /// can see private photos appear after sign-in.
        /// </summary>
        private static int Listed(Running program)
        {
            return ((IPhotos)program.Engine.CurrentSource).Photos.Count;
        }

        [Fact]
        public void Explore_takes_the_latest_or_a_past_day_and_refuses_no_date_or_a_future_one()
        {
            using (var program = new Running())
            {
                // An empty parameter takes the latest top 100, so any of its photos may land in
                // the tray.
                program.Update("Explore top 100", string.Empty);
                Assert.Contains(program.TrayText, new[] { "Harbour at dawn by Ana Lopes", "Red rooftops by Ben Okafor", "Evening blues by Ben Okafor" });
                program.Update("Explore top 100", "2026-12-12");
                Assert.Contains(program.TrayText, new[] { "Mountain lake by Ben Okafor", "Lighthouse by Ana Lopes" });
                // The date typed as "2026-12-12" is shown back in the short date format of the
                // current culture.
                Assert.Equal(new DateTime(2026, 12, 12).ToShortDateString(), program.ParamText);
                // The expected message holds today's date in the current culture's short format,
                // so it is built at run time rather than fixed.
                Refused(program, "Explore top 100", "soon", string.Format("'soon' is not a date for me. Use someting like '{0}' or leave empty for today's top 100", DateTime.Now.ToShortDateString()));
                Refused(program, "Explore top 100", "2099-01-01", "2099-01-01 is in the future. Can't tell the future (yet).");
            }
        }

        [Fact]
        public void Tags_take_a_photo_with_any_of_the_tags_and_refuse_none()
        {
            using (var program = new Running())
            {
                // The tags are split on the comma, and only one photo has either of them.
                program.Update("Tag top 100", "roofs, garden");
                Assert.Equal("Red rooftops by Ben Okafor", program.TrayText);
                Refused(program, "Tag top 100", string.Empty, "Please write a least one tag to search for");
            }
        }

        [Fact]
        public void Favorites_of_a_user_are_the_public_ones_unless_signed_in()
        {
            using (var program = new Running())
            {
                program.Update("Public favorites", "ana lopes");
                // The user name typed in lower case is shown back as the account's own display
                // name.
                Assert.Equal("Ana Lopes", program.ParamText);
                Assert.Contains(program.TrayText, new[] { "Red rooftops by Ben Okafor", "Mountain lake by Ben Okafor" });
                // Before sign-in only the two public favourites are listed, and signing in raises
                // the count to three.
                Assert.Equal(2, Listed(program));
                Assert.True(program.SignIn("987-654-321"));
                Assert.Equal(3, Listed(program));
                Refused(program, "Public favorites", "nobody", "User not found: nobody");
                Refused(program, "Public favorites", string.Empty, "Please specify an user name");
            }
        }

        [Fact]
        public void Photostream_of_a_user_holds_private_photos_when_signed_in()
        {
            using (var program = new Running())
            {
                // The name matches whatever its case, and the parameter is replaced by the display
                // name.
                program.Update("Photostream", "BEN OKAFOR");
                Assert.Equal("Ben Okafor", program.ParamText);
                Assert.EndsWith(" by Ben Okafor", program.TrayText);
                program.Update("Photostream", "Ana Lopes");
                // The count is three before sign-in and four after it, because signing in adds Ana
                // Lopes' private photo.
                Assert.Equal(3, Listed(program));
                Assert.True(program.SignIn("123-456-789"));
                Assert.Equal(4, Listed(program));
                Refused(program, "Photostream", "nobody", "User not found: nobody");
            }
        }

        [Fact]
        public void Group_takes_the_one_match_not_18_plus_lets_choose_among_several_and_refuses_none()
        {
            using (var program = new Running())
            {
                // "blue hour" matches exactly one group, so no chooser is shown and the group is
                // taken at once.
                program.Update("Group", "blue hour");
                Assert.Equal("Blue Hour", program.ParamText);
                Assert.Contains(program.TrayText, new[] { "Harbour at dawn by Ana Lopes", "Evening blues by Ben Okafor" });

                // From here on, a chooser dialog is answered by picking its second line and
                // pressing Ok.
                program.Answer = Choose(1);
                program.Update("Group", "mountain");
                Assert.Equal("Mountain Lakes", program.ParamText);
                Assert.Equal("Mountain lake by Ben Okafor", program.TrayText);
                // The 18+ group is not in the chooser, nor taken as the one match.
                program.Update("Group", "ou");
                // With Choose(1) still in force, "ou" opens the chooser, and its second line is
                // Mountain Views.
                Assert.Equal("Mountain Views", program.ParamText);
                // From here on, the chooser is closed without a choice.
                program.Answer = dialog => dialog.Close();
                // "after dark" matches only the 18+ group, which is left out of the chooser, so
                // the search is refused as having no match.
                Refused(program, "Group", "after dark", "There is no group named like after dark");

                // "mountain" has several matches, but closing the chooser without a choice refuses
                // it with the same message as no match at all.
                Refused(program, "Group", "mountain", "There is no group named like mountain");
                Refused(program, "Group", "zebras", "There is no group named like zebras");
            }
        }

        [Fact]
        public void Place_takes_the_one_match_lets_choose_among_several_and_refuses_none()
        {
            using (var program = new Running())
            {
                program.Update("Place", "lisbon");
                // A single match is shown as its path.
                Assert.Equal("/Portugal/Lisbon", program.ParamText);
                Assert.Contains(program.TrayText, new[] { "Harbour at dawn by Ana Lopes", "Red rooftops by Ben Okafor" });

                program.Answer = Choose(1);
                program.Update("Place", "portland");
                // After a choice from the chooser, the parameter is shown as the place's full name
                // with commas.
                Assert.Equal("Portland, Maine, United States", program.ParamText);
                Assert.Contains(program.TrayText, new[] { "Lighthouse by Ana Lopes", "Evening blues by Ben Okafor" });

                program.Answer = dialog => dialog.Close();
                // Cancelling the chooser gives "named" without "like", which tells it apart from
                // the no-match message on the next line.
                Refused(program, "Place", "portland", "There is no place named portland");
                Refused(program, "Place", "atlantis", "There is no place named like atlantis");
            }
        }

        /// <summary>The user picks a line of the chooser dialog and presses Ok.</summary>
        private static Action<Form> Choose(int line)
        {
            return dialog =>
            {
                // The dialog must hold exactly one ListBox, or Single throws. Setting
                // SelectedIndex before the click makes Ok return that line.
                dialog.Controls.OfType<ListBox>().Single().SelectedIndex = line;
                ((Button)dialog.Controls["okButton"]).PerformClick();
            };
        }

        private static DragEventArgs Dragged(string text, bool link = true)
        {
            // Builds the payload that a browser link drag carries: the URL format is stored as an
            // ASCII stream ending in a null byte, and plain text is always added. With link false,
            // only the text is present.
            var data = new DataObject();
            if (link)
                data.SetData("UniformResourceLocator", new MemoryStream(Encoding.ASCII.GetBytes(text + "\0")));
            data.SetData(DataFormats.Text, text);
            // The args allow Copy or Link and start with Effect None, so afterwards Effect shows
            // whether the form accepted the drag.
            return new DragEventArgs(data, 0, 10, 10, DragDropEffects.Copy | DragDropEffects.Link, DragDropEffects.None);
        }

        private static void Drop(Running program, DragEventArgs e)
        {
            program.Run(() =>
            {
                // OnDragEnter and OnDragDrop are protected on Control and can only be reached
                // through reflection. The drop is sent only if the enter set an effect, the same
                // way Windows Forms delivers a drop only after the drag is accepted.
                typeof(Control).GetMethod("OnDragEnter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(program.Form, new object[] { e });
                if (e.Effect != DragDropEffects.None)
                    typeof(Control).GetMethod("OnDragDrop", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(program.Form, new object[] { e });
            });
            // Waits until the update button is enabled again, which marks the end of the work that
            // the drop started.
            program.Until(() => program.Control<Button>("updateButton").Enabled);
        }

        [Fact]
        public void Dropped_link_is_taken_shown_set_and_saved_and_other_text_is_ignored()
        {
            using (var program = new Running())
            {
                var e = Dragged("http://www.flickr.com/groups/bluehour/");
                Drop(program, e);
                // A link that is accepted is taken as Copy, not Link.
                Assert.Equal(DragDropEffects.Copy, e.Effect);
                Assert.Equal("Group", program.Get(() => program.Control<ComboBox>("sourceComboBox").SelectedItem));
                Assert.Equal("Blue Hour", program.ParamText);
                Assert.Contains(program.TrayText, new[] { "Harbour at dawn by Ana Lopes", "Evening blues by Ben Okafor" });
                // Reads the saved settings back from disk, which proves the dropped source and its
                // group id were stored and not just set in memory.
                var settings = (System.Collections.Generic.Dictionary<string, object>)Renverio.FlickrWall.UserSettings.RestoreObject(Running.SettingsFile);
                Assert.Equal("30001@N01", settings["Renverio.FlickrWall.PhotoSource.Group.groupId"]);

                e = Dragged("http://www.example.com/photos/benokafor/");
                Drop(program, e);
                // A link to a site other than Flickr is refused at drag enter, so no drop is sent.
                Assert.Equal(DragDropEffects.None, e.Effect);
                // Text with no link format is handed straight to the engine's DragDrop. The source
                // stays Group and the button stays enabled.
                program.Run(() => program.Engine.DragDrop(Dragged("a photo of the sea", link: false)));
                Assert.Equal("Group", program.Engine.CurrentSource.Name);
                Assert.True(program.Get(() => program.Control<Button>("updateButton").Enabled));
            }
        }

        [Fact]
        public void Dropped_link_is_claimed_by_the_most_specific_source()
        {
            // Each row gives the dropped link, the name of the source expected to claim it, and
            // the parameter it should then show.
            var links = new[]
            {
                new[] { "http://www.flickr.com/photos/benokafor/5007/in/photostream/", "Only one photo", "http://www.flickr.com/photos/benokafor/5007/in/photostream/" },
                new[] { "http://farm9.static.flickr.com/8068/5001_354a121928.jpg", "Only one photo", "http://farm9.static.flickr.com/8068/5001_354a121928.jpg" },
                new[] { "http://www.flickr.com/map?place_id=Lx9Q2vSbAa", "Place", "Lisbon, Portugal" },
                new[] { "http://www.flickr.com/groups/mountainviews/", "Group", "Mountain Views" },
                new[] { "http://www.flickr.com/photos/benokafor/", "Photostream", "Ben Okafor" },
                new[] { "http://www.flickr.com/photos/analopes/favorites/", "Public favorites", "Ana Lopes" },
                new[] { "http://www.flickr.com/photos/benokafor/tags/lake", "Tag top 100", "lake" },
                new[] { "http://www.flickr.com/photos/tags/sea", "Tag top 100", "sea" },
                new[] { "http://www.flickr.com/explore/interesting/2026/12/12", "Explore top 100", new DateTime(2026, 12, 12).ToShortDateString() },
                new[] { "http://www.flickr.com/explore", "Explore top 100", string.Empty },
            };
            using (var program = new Running())
            {
                foreach (string[] link in links)
                {
                    Drop(program, Dragged(link[0]));
                    Assert.Equal(link[1], program.Engine.CurrentSource.Name);
                    Assert.Equal(link[2], program.Engine.CurrentSource.Param);
                }
                // None of the drops may leave a message, which proves every link was claimed
                // without error.
                Assert.Empty(program.Messages);
            }
        }
    }
}
