using System;

/// <summary>
/// Startup tasks that Program hands on to WallpaperTrayForm; they can be combined.
/// </summary>
[Flags]
internal enum StartupFlags
{
	None = 0,
	UpdateCheck = 1,
	ClearThumbnails = 2,
	ForceConfig = 4,
	GenerateWallpaper = 8,
}
