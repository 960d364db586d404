/*
 * Tests the wallpaper path from the download up to the desktop. An update or Next writes a bitmap
 * the size of the virtual screen, sets the desktop registry style, and updates the tray icon,
 * tooltip and preview. The tests also cover how a single photo address picks its size, how photos
 * that are too small are dropped from a tag list until none is left, and that only one download
 * runs at a time. The last test calls Wallpaper.Scale directly and checks where the letterboxed
 * photo sits.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Renverio.FlickrWall;
using Xunit;

namespace FlickrWall.Tests
{
    public class WallpaperTests
    {
        /// <summary>
        /// The tests read the wallpaper from this path in the user's temp folder, and delete it
        /// first so that its existence later proves a new write.
        /// </summary>
        private static readonly string WallpaperFile = Path.Combine(Path.GetTempPath(), "wallpaper.bmp");

        /// <summary>
        /// Compares icons by the colour of one pixel at (8, 8), which is enough to tell the busy
        /// icon from the app icon.
        /// </summary>
        private static Color Colour(Icon icon)
        {
            using (Bitmap b = icon.ToBitmap())
                return b.GetPixel(8, 8);
        }

        [Fact]
        public void Update_now_and_Next_set_a_photo_of_the_source_as_wallpaper()
        {
            File.Delete(WallpaperFile);
            using (var program = new Running())
            {
                program.Choose("Tag top 100", "lake");
                program.Run(() =>
                {
                    // Still inside the same Run, right after the click, so the busy state is seen
                    // before the download has finished.
                    program.Handle("updateButton_Click");
                    // Busy while the download runs.
                    Assert.Equal(Colour(program.Field<Icon>("busyIcon")), Colour(program.Field<NotifyIcon>("trayIcon").Icon));
                    Assert.False(program.Control<Button>("updateButton").Enabled);
                    Assert.False(program.Control<ComboBox>("sourceComboBox").Enabled);
                });
                program.Until(() => program.Control<Button>("updateButton").Enabled);

                Assert.Equal("Mountain lake by Ben Okafor", program.TrayText);
                Assert.Equal("Mountain lake by Ben Okafor", program.Get(() => program.Field<ToolTip>("toolTip").GetToolTip(program.Control<PictureBox>("previewPictureBox"))));
                // Once the download is done, the tray icon is the app icon again.
                Assert.Equal(Colour(program.Field<Icon>("appIcon")), program.Get(() => Colour(program.Field<NotifyIcon>("trayIcon").Icon)));
                Assert.NotNull(program.Get(() => program.Control<PictureBox>("previewPictureBox").Image));
                Assert.Equal(1600, program.Engine.CurrentImage.Width);
                using (var wallpaper = Image.FromFile(WallpaperFile))
                    Assert.Equal(SystemInformation.VirtualScreen.Size, wallpaper.Size);
                using (RegistryKey desktop = Registry.CurrentUser.OpenSubKey("Control Panel\\Desktop"))
                {
                    // The registry values are compared as the strings "1", which is how these
                    // desktop settings are stored.
                    Assert.Equal("1", desktop.GetValue("WallpaperStyle"));
                    Assert.Equal("1", desktop.GetValue("TileWallpaper"));
                }

                File.Delete(WallpaperFile);
                // Next must write a new wallpaper file. The wait requires both the file and the
                // re-enabled button.
                program.Run(() => program.Field<MenuItem>("nextMenuItem").PerformClick());
                program.Until(() => File.Exists(WallpaperFile) && program.Control<Button>("updateButton").Enabled);
                Assert.Empty(program.Messages);
            }
        }

        [Fact]
        public void One_photo_takes_the_first_size_wide_enough_else_tall_enough_and_refuses_others()
        {
            using (var program = new Running())
            {
                program.Update("Only one photo", "http://farm9.static.flickr.com/8068/5001_354a121928.jpg");
                Assert.Equal("Harbour at dawn by Ana Lopes", program.TrayText);
                // The farm image address gives a photo whose chosen size is 1600 wide.
                Assert.Equal(1600, program.Engine.CurrentImage.Width);
                program.Update("Only one photo", "https://secure.flickr.com/photos/analopes/5004/in/photostream/");
                Assert.Equal("Lighthouse by Ana Lopes", program.TrayText);
                // This photo is chosen by its height of 1024, because no size is wide enough.
                Assert.Equal(1024, program.Engine.CurrentImage.Height);
                Assert.Empty(program.Messages);

                program.Update("Only one photo", "http://www.flickr.com/photos/analopes/5005/");
                // A photo that is too small gives a message with an empty context before the
                // colon, and the tray keeps the previous photo.
                Assert.Equal(": This photo is too small for your monitor", program.LastMessage);
                Assert.Equal("Lighthouse by Ana Lopes", program.TrayText);
                program.Update("Only one photo", "http://www.example.com/pictures/5005/");
                // An address that is not a photo, whether on another site or a Flickr albums page,
                // is refused as a validation error.
                Assert.Equal("Validation error: Please use a photo address", program.LastMessage);
                program.Update("Only one photo", "http://www.flickr.com/photos/analopes/albums");
                Assert.Equal("Validation error: Please use a photo address", program.LastMessage);
            }
        }

        [Fact]
        public void Photo_too_small_is_dropped_from_the_list_and_another_drawn_until_none_is_left()
        {
            using (var program = new Running())
            {
                program.Update("Tag top 100", "postcard lighthouse");
                FieldInfo photos = Running.EngineField("photos");
                // Draws Next until the engine's list shrinks from two photos, which happens once
                // the photo that is too small is drawn and dropped. The loop stops after 20 draws,
                // so a list that never shrinks ends in the assertion below rather than a hang.
                for (int i = 0; i < 20 && ((FlickrNet.PhotoCollection)photos.GetValue(program.Engine)).Count == 2; i++)
                {
                    Assert.Equal("Lighthouse by Ana Lopes", program.TrayText);
                    program.Handle("nextMenuItem_Click");
                    program.Until(() => program.Control<Button>("updateButton").Enabled);
                }
                // The one photo left is 5004, the lighthouse, so the tray never changes.
                Assert.Equal("5004", ((FlickrNet.PhotoCollection)photos.GetValue(program.Engine))[0].PhotoId);
                Assert.Equal("Lighthouse by Ana Lopes", program.TrayText);
                Assert.Empty(program.Messages);

                program.Update("Tag top 100", "postcard");
                // With the tag "postcard" alone, the only photo is too small. Once it is dropped,
                // nothing is left and the update fails with this message.
                Assert.Equal("Get next photo: No more photos, use another source", program.LastMessage);
            }
        }

        [Fact]
        public void One_download_runs_at_a_time()
        {
            using (var program = new Running())
            {
                int started = 0;
                program.Engine.DownloadingWallpaper += (s, e) => started++;
                program.Choose("Tag top 100", "lake");
                program.Run(() =>
                {
                    // Both calls run in one Run, so the second starts while the first download is
                    // still running. The counter shows that it does not start another.
                    program.Engine.ChangeWallpaper();
                    program.Engine.ChangeWallpaper();
                });
                program.Until(() => program.Control<Button>("updateButton").Enabled);
                Assert.Equal(1, started);
            }
        }

        [Fact]
        public void Scale_letterboxes_the_photo_in_the_middle()
        {
            using (var photo = new Bitmap(1000, 500))
            {
                // Sets the bitmap resolution to 96 dpi before scaling.
                photo.SetResolution(96, 96);
                using (Graphics g = Graphics.FromImage(photo))
                    g.Clear(Color.Red);
                // The factor is min(1920/1000, 1080/500) = 1.92, so the photo becomes 1920x960.
                // Rows 60 to 1019 are red, and 60 rows of black lie above and below.
                var scaled = (Bitmap)Wallpaper.Scale(photo, new System.Drawing.Size(1920, 1080));
                Assert.Equal(new System.Drawing.Size(1920, 1080), scaled.Size);
                // 1920x960 at y 60; the edge rows blend under bicubic interpolation.
                Assert.Equal(Color.Black.ToArgb(), scaled.GetPixel(960, 59).ToArgb());
                // Rows 61 and 1018 are one row inside the red band, clear of the blended edges.
                // The point at x 1 shows that the photo fills the full width.
                Assert.Equal(Color.Red.ToArgb(), scaled.GetPixel(960, 61).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), scaled.GetPixel(1, 1018).ToArgb());
                // Row 1020 is the first black row under the photo, because 60 + 960 = 1020.
                Assert.Equal(Color.Black.ToArgb(), scaled.GetPixel(960, 1020).ToArgb());
            }
        }
    }
}
