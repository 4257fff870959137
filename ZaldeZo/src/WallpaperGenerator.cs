using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using ZaldeZo.Properties;

namespace ZaldeZo
{
    /// <summary>
    /// A generator of still photo mosaics
    /// </summary>
    public class WallpaperGenerator : StillPhotoMosaicGenerator
    {
        public WallpaperGenerator(IPhotoFactory photoFactory, IStatisticsFactory statsFactory, IPhotoRepository repository)
            : base(photoFactory, statsFactory, repository)
        {
        }

        /// <summary>
        /// Generates the mosaic for the given photo and sets it as the wallpaper.
        /// </summary>
        /// <param name="originalPhoto">The original photo.</param>
        public void GenerateWallpaper(IPhoto originalPhoto)
        {
            // Get the original path, save it for debugging purposes
            string origPath = originalPhoto.ImagePath;

            // Get the bounds
            Size wallpaperSize = Screen.PrimaryScreen.Bounds.Size;

            // Set the properties
            StillPhotoMosaicProperties properties = new StillPhotoMosaicProperties();
            // The mosaic matches the primary screen only; other monitors are not taken into
            // account.
            properties.SurfaceSize = new Size(wallpaperSize.Width, wallpaperSize.Height);
            properties.PieceSizeType = Configuration.Instance.MosaicSize;
            properties.FitType = Configuration.Instance.WallpaperFitType;
            properties.Styler = StillMosaicStylersManager.GetStyler(Configuration.Instance.StillMosaicStyle);

            // Generate mosaic
            IPhoto finalPhoto = this.GenerateMosaic(originalPhoto, properties);

            // The gradient is passed by ref because ApplyGradient may replace finalPhoto with
            // another instance.
            ImageHelper.ApplyGradient(
                ref finalPhoto, 
                Configuration.Instance.WallpaperGradientSpread, 
                Configuration.Instance.WallpaperGradientStyle);

            // Add copyright
            Font copyrightFont = new Font("Segoe UI Light", 8, FontStyle.Bold);
            string copyrightString = string.Format(Strings.WallpaperGenerator_Copyright, Strings.CompanyName, Strings.WallpaperGenerator_RightReserved, DateTime.Now.Year);
            this.AddWatermark(finalPhoto.RawImage, this.DrawRectangle, copyrightString, copyrightFont, Color.White, true);
            copyrightFont.Dispose();

            // Debug details are drawn on the image only while a debugger is attached.
            if (Debugger.IsAttached)
            {
                AddDebugInformation(origPath, finalPhoto.RawImage);
            }

            // Now save it
            try
            {
                SaveAndSetResultWallpaper(finalPhoto.RawImage);
            }
            finally
            {
                // Dispose the image to save memory / GC, also when saving or setting it failed
                finalPhoto.Dispose();
            }
        }

        /// <summary>
        /// Saves the generated image and sets it as the result wallpaper.
        /// </summary>
        /// <param name="finalBitmap">The final bitmap.</param>
        /// <exception cref="System.Exception">If couldn't save and set the image.</exception>
        private void SaveAndSetResultWallpaper(Bitmap finalBitmap)
        {
            // First get the path
            string wallpaperPath = GetCurrentWallpaperPath();

            // Save the image
            if (WallpaperGenerator.IsPngWallpaperSupported)
            {
                // The format chosen here must match the extension from GetCurrentWallpaperPath, as
                // both check IsPngWallpaperSupported.
                finalBitmap.Save(wallpaperPath, ImageFormat.Png);
            }
            else
            {
                // Before Windows 8 the wallpaper is saved as a BMP.
                finalBitmap.Save(wallpaperPath, ImageFormat.Bmp);
            }

            // Set the path as the wallpaper
            if (!ElsalorUtilities.SetWallpaper(wallpaperPath, WallpaperStyle.Stretched))
            {
                // couldn't set wallpaper
                throw new Exception("Couldn't set wallpaper!");
            }
        }

        /// <summary>
        /// Gets the current wallpaper path for saving preview and setting the wallpaper.
        /// </summary>
        /// <returns>Path for the current photo</returns>
        public static string GetCurrentWallpaperPath()
        {
            // Each call overwrites the same file name, so there is only ever one current wallpaper
            // file.
            string extension = IsPngWallpaperSupported ? "png" : "bmp";
            return Path.Combine(
                Configuration.WallpapersDataFolder,
                string.Format("{0}.{1}", Configuration.CurrentWallpaperFilename, extension));
        }

        /// <summary>
        /// Gets a value indicating whether this system is Windows 8 or above (PNG supported).
        /// </summary>
        /// <value>
        ///   <c>true</c> if this system is Windows 8 or above (PNG supported); otherwise, <c>false</c>.
        /// </value>
        public static bool IsPngWallpaperSupported
        {
            get
            {
                // Version 6.2 is Windows 8; older systems get a BMP wallpaper.
                Version windows8 = new Version(6, 2);
                // Environment.OSVersion can report a lower version than the real one when the app
                // manifest does not declare newer Windows.
                Version currentOS = Environment.OSVersion.Version;
                return currentOS >= windows8;
            }
        }
    }
}
