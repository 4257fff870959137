using System.Drawing;
using System.Windows.Forms;
using ZaldeZo;

/// <summary>
/// Accepts the photos a wallpaper is made from: while WallpaperOrientationAsDesktop is set, only
/// those whose orientation matches the primary screen's.
/// </summary>
public class ElsalorMosaicCriteria : IRepositoryCriteria
{
	private static readonly Size screenSize = Screen.PrimaryScreen.Bounds.Size;

	private static readonly bool isMainScreenLandscape = (float)screenSize.Width / (float)screenSize.Height >= 1;

	public bool Check(string file)
	{
		PhotoInfo pi = CachedPhotosInfo.Instance.GetPhotoInfo(file);
		if (pi == null)
		{
			pi = PhotoInfo.FromFile(file);
			CachedPhotosInfo.Instance.AddPhotoInfo(file, pi);
		}

		return !Configuration.Instance.WallpaperOrientationAsDesktop || pi.IsLandscape == isMainScreenLandscape;
	}
}
