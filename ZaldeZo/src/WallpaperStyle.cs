/*
 * Wallpaper layouts Tiled, Centered and Stretched, numbered 0 to 2.
 */
namespace ZaldeZo
{
	public enum WallpaperStyle
	{
		Tiled,
		Centered,
		Stretched
	}
}
