/*
 * Decides whether an image file may be used by the screensaver. The image must be at least half
 * the primary screen's width and half its height. When the configuration asks wallpaper
 * orientation to match the desktop, the image's orientation must also match the primary screen's.
 * Photo sizes come from a shared cache, which is filled on a file's first check.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZaldeZo
{
	public class ScreenSaverCriteria : IRepositoryCriteria
	{
		private static readonly Size screenSize = Screen.PrimaryScreen.Bounds.Size;
		/// <summary>
		/// The halves are truncated by the casts: a 1366x768 screen gives 683x384.
		/// </summary>
		private static readonly Size minSizeForScreensaverImage = new Size((int)(screenSize.Width * 0.5f), (int)(screenSize.Height * 0.5f));

		private static readonly bool isMainScreenLandscape = (float)screenSize.Width / (float)screenSize.Height >= 1;

		public bool Check(string file)
		{
			PhotoInfo pi = null;
			if (CachedPhotosInfo.Instance.IsPhotoInfoExists(file))
			{
				pi = CachedPhotosInfo.Instance.GetPhotoInfo(file);
			}
			else
			{
				pi = PhotoInfo.FromFile(file);
				CachedPhotosInfo.Instance.AddPhotoInfo(file, pi);
			}

			Size photoSize = new Size(pi.Width, pi.Height);
			if (!Configuration.Instance.WallpaperOrientationAsDesktop || pi.IsLandscape == isMainScreenLandscape)
			{
				if (photoSize.Width >= minSizeForScreensaverImage.Width)
				{
					return photoSize.Height >= minSizeForScreensaverImage.Height;
				}
				return false;
			}
			return false;
		}
	}
}
