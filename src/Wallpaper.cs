/*
 * Turns one image into a desktop wallpaper that spans every monitor. Set asks Scale for a
 * letterboxed copy sized to each screen's bounds. It draws those copies onto one black bitmap the
 * size of the virtual screen. Then it saves the bitmap as a BMP in the temp folder, switches the
 * desktop to tiled mode in the registry, and tells Windows to load the file.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Microsoft.Win32;
using System.Drawing.Imaging;

namespace Renverio.FlickrWall
{
    /// <summary>
    /// Set a picture as desktop wallpaper
    /// </summary>
    public sealed class Wallpaper
    {
        /// <summary>
        /// These are the Win32 SystemParametersInfo action for setting the wallpaper and its flags,
        /// which write the change to the user profile and broadcast it.
        /// </summary>
        const int SPI_SETDESKWALLPAPER = 20;
        const int SPIF_UPDATEINIFILE = 0x1;
        const int SPIF_SENDWININICHANGE = 0x2;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);
        private Wallpaper()
        {
        }
        /// <summary>
        /// Set the image as wallpaper
        /// </summary>
        public static void Set(Image img)
        {
            var screens = Screen.AllScreens;
            // This array is filled in Screen.AllScreens order, and the drawing loop below walks
            // the screens in that same order, so scaled[i] always belongs to the i-th screen.
            Image[] scaled = new Image[screens.Length];
            int i = 0;
            foreach (var screen in screens)
            {
                scaled[i] = Scale(img, screen.Bounds.Size);
                ++i;
            }
            {
                // The canvas covers the whole virtual screen, and areas no monitor shows stay
                // black.
                var bmpimg = new Bitmap(SystemInformation.VirtualScreen.Size.Width, SystemInformation.VirtualScreen.Size.Height, PixelFormat.Format24bppRgb);
                var g = Graphics.FromImage(bmpimg);
                g.Clear(Color.Black);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                i = 0;
                foreach (var screen in screens)
                {
                    var offset = screen.Bounds;
                    // Tiling starts at the primary's origin, so a monitor left of or above it wraps
                    // to the far side: with a monitor at X = -1920 and a 3840 wide virtual screen,
                    // the primary draws at 0 and that monitor at 1920.
                    offset.X = (offset.X + SystemInformation.VirtualScreen.Width) % SystemInformation.VirtualScreen.Width;
                    // The same wrap applies vertically for a monitor placed above the primary.
                    offset.Y = (offset.Y + SystemInformation.VirtualScreen.Height) % SystemInformation.VirtualScreen.Height;
                    // Each scaled copy is exactly its screen's bounds size, so it fills the target
                    // rectangle without further stretching.
                    g.DrawImage(scaled[i], offset, new Rectangle(new Point(0, 0), scaled[i].Size), GraphicsUnit.Pixel);
                    scaled[i].Dispose();
                    ++i;
                }
                g.Dispose();
                // The composite replaces img, so the Dispose below frees the composite and not the
                // caller's image.
                img = bmpimg;
            }
            // The file name is fixed, so each call overwrites the previous wallpaper file.
            var tmpPath = Path.Combine(Path.GetTempPath(), "wallpaper.bmp");
            img.Save(tmpPath, ImageFormat.Bmp);
            img.Dispose();
            var key = Registry.CurrentUser.OpenSubKey("Control Panel\\Desktop", true);
            // Tile mode repeats the bitmap from the primary monitor's origin, which is what the
            // wrapped offsets above rely on.
            key.SetValue(@"WallpaperStyle", "1");
            key.SetValue(@"TileWallpaper", "1");
            key.Close();
            SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, tmpPath, SPIF_UPDATEINIFILE | SPIF_SENDWININICHANGE);
        }
        /// <summary>
        /// Resize the image while maintaining right proportions, padding extra bits with black
        /// </summary>
        /// <param name="imgPhoto"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Image Scale(Image imgPhoto, Size size)
        {
            // A null image yields null instead of a canvas.
            if (imgPhoto == null)
            {
                return null;
            }
            int canvaswidth = size.Width;
            int canvasheight = size.Height;
            int sourceWidth = imgPhoto.Width;
            int sourceHeight = imgPhoto.Height;
            int sourceX = 0;
            int sourceY = 0;
            int destX = 0;
            int destY = 0;
            float ratio = 0;
            float ratioWidth = 0;
            float ratioHeight = 0;
            ratioWidth = ((float)canvaswidth) / ((float)sourceWidth);
            ratioHeight = ((float)canvasheight) / ((float)sourceHeight);
            // The smaller ratio wins, so the photo fits entirely and black bars pad the other
            // axis. For example, a 4000x2000 photo on a 1920x1080 canvas gives width 0.48 and
            // height 0.54, so the ratio is 0.48 and destY = (1080 - 960) / 2 = 60.
            if (ratioHeight < ratioWidth)
            {
                ratio = ratioHeight;
                destX = System.Convert.ToInt16((canvaswidth - (sourceWidth * ratio)) / 2);
            }
            else
            {
                ratio = ratioWidth;
                destY = System.Convert.ToInt16((canvasheight - (sourceHeight * ratio)) / 2);
            }
            // Truncating to int can leave up to one extra pixel of black at the far edge.
            int destWidth = (int)(sourceWidth * ratio);
            int destHeight = (int)(sourceHeight * ratio);
            // The result is always the full requested size, with 24-bit color and no alpha.
            var bmPhoto = new Bitmap(canvaswidth, canvasheight, PixelFormat.Format24bppRgb);
            bmPhoto.SetResolution(imgPhoto.HorizontalResolution, imgPhoto.VerticalResolution);
            var grPhoto = Graphics.FromImage(bmPhoto);
            grPhoto.Clear(Color.Black);
            grPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            grPhoto.DrawImage(imgPhoto,
                new Rectangle(destX, destY, destWidth, destHeight),
                new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight),
                GraphicsUnit.Pixel);
            grPhoto.Dispose();
            return bmPhoto;
        }
    }
}
