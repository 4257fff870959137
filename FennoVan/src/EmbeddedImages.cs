/*
 * Every image accessor returns the same shared Bitmap and every icon accessor the same Icon, so
 * all menu items and tray states hold one instance between them; disposing any returned object
 * would affect all of them.
 */
using System.Drawing;

/// <summary>
/// The tray's menu images and notification icons. Their artwork is not part of this project, so
/// each one is the same blank 16x16 placeholder.
/// </summary>
internal static class EmbeddedImages
{
	/// <summary>
	/// Static initializers run in textual order, so this bitmap exists before the icon below is
	/// built from it.
	/// </summary>
	private static readonly Bitmap blank = new Bitmap(16, 16);

	private static readonly Icon blankIcon = Icon.FromHandle(blank.GetHicon());

	internal static Image RefreshIcon() => blank;
	internal static Image StyleIcon() => blank;
	internal static Image SizeIcon() => blank;
	internal static Image SwitchOffIcon() => blank;
	internal static Image SwitchOnIcon() => blank;
	internal static Image FolderIcon() => blank;
	internal static Image ScreenSaverIcon() => blank;
	internal static Image SettingsIcon() => blank;
	internal static Image UpdateAvailableIcon() => blank;
	internal static Image ShareIcon() => blank;
	internal static Image QuitIcon() => blank;
	internal static Image RotateLeftIcon() => blank;
	internal static Image RotateRightIcon() => blank;

	internal static Icon AppIcon() => blankIcon;
	internal static Icon AppIconOff() => blankIcon;
	/// <summary>
	/// UpdateIconFromTimedProcess picks among these by eighths of progress, from ProgressIcon1 at
	/// 0.125 up to ProgressIcon7 just below 1.0.
	/// </summary>
	internal static Icon ProgressIcon1() => blankIcon;
	internal static Icon ProgressIcon2() => blankIcon;
	internal static Icon ProgressIcon3() => blankIcon;
	internal static Icon ProgressIcon4() => blankIcon;
	internal static Icon ProgressIcon5() => blankIcon;
	internal static Icon ProgressIcon6() => blankIcon;
	internal static Icon ProgressIcon7() => blankIcon;
}
