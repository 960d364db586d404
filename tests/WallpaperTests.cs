using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Renverio.FlickrWall;
using Xunit;

namespace FlickrWall.Tests
{
    public class WallpaperTests
    {
        private static readonly string WallpaperFile = Path.Combine(Path.GetTempPath(), "wallpaper.bmp");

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
                    program.Handle("updateButton_Click");
                    // Busy while the download runs.
                    Assert.Equal(Colour(program.Field<Icon>("busyIcon")), Colour(program.Field<NotifyIcon>("trayIcon").Icon));
                    Assert.False(program.Control<Button>("updateButton").Enabled);
                    Assert.False(program.Control<ComboBox>("sourceComboBox").Enabled);
                });
                program.Until(() => program.Control<Button>("updateButton").Enabled);

                Assert.Equal("Mountain lake by Ben Okafor", program.TrayText);
                Assert.Equal("Mountain lake by Ben Okafor", program.Get(() => program.Field<ToolTip>("toolTip").GetToolTip(program.Control<PictureBox>("previewPictureBox"))));
                Assert.Equal(Colour(program.Field<Icon>("appIcon")), program.Get(() => Colour(program.Field<NotifyIcon>("trayIcon").Icon)));
                Assert.NotNull(program.Get(() => program.Control<PictureBox>("previewPictureBox").Image));
                Assert.Equal(1600, program.Engine.CurrentImage.Width);
                using (var wallpaper = Image.FromFile(WallpaperFile))
                    Assert.Equal(SystemInformation.VirtualScreen.Size, wallpaper.Size);
                using (RegistryKey desktop = Registry.CurrentUser.OpenSubKey("Control Panel\\Desktop"))
                {
                    Assert.Equal("1", desktop.GetValue("WallpaperStyle"));
                    Assert.Equal("1", desktop.GetValue("TileWallpaper"));
                }

                File.Delete(WallpaperFile);
                program.Run(() => program.Field<MenuItem>("nextMenuItem").PerformClick());
                program.Until(() => File.Exists(WallpaperFile) && program.Control<Button>("updateButton").Enabled);
                Assert.Empty(program.Messages);
            }
        }
    }
}
