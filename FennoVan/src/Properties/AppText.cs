/*
 * Each accessor fetches one named string through a single ResourceManager that is created on first
 * use and reused afterwards. GetString without a culture argument uses the current UI culture, so
 * the text follows whatever language the calling thread has set. A name found in no resource set
 * yields null.
 */
using System.Resources;

/// <summary>
///   The tray's strings, looked up in its AppText table.
/// </summary>
internal static class AppText
{
	/// <summary>
	/// Null until the first GetResourceManager call, then shared by every accessor.
	/// </summary>
	private static ResourceManager resourceMan;

	internal static ResourceManager GetResourceManager()
	{
		if (object.ReferenceEquals(resourceMan, null))
		{
			// The base name must match the embedded resource's full name, or lookups throw
			// MissingManifestResourceException.
			resourceMan = new ResourceManager("FennoVan.Properties.AppText", typeof(AppText).Assembly);
		}
		return resourceMan;
	}

	internal static string ApplicationName() => GetResourceManager().GetString("ApplicationName");
	/// <summary>
	/// ContextMenuUpdating replaces this text on the refresh item while a generation runs, and this
	/// one restores it afterwards.
	/// </summary>
	internal static string ContextMenuRefresh() => GetResourceManager().GetString("ContextMenuRefresh");
	internal static string ContextMenuUpdating() => GetResourceManager().GetString("ContextMenuUpdating");
	internal static string IndexingInProgress() => GetResourceManager().GetString("IndexingInProgress");
	internal static string NewVersionDetectedTitle() => GetResourceManager().GetString("NewVersionDetectedTitle");
	internal static string NewVersionDetectedCaption() => GetResourceManager().GetString("NewVersionDetectedCaption");
	internal static string NoPhotoAvailable() => GetResourceManager().GetString("NoPhotoAvailable");
	internal static string QuitCaption() => GetResourceManager().GetString("QuitCaption");
	internal static string QuitMessage() => GetResourceManager().GetString("QuitMessage");
	internal static string RibbonTitle() => GetResourceManager().GetString("RibbonTitle");
	internal static string RibbonDetail() => GetResourceManager().GetString("RibbonDetail");
	internal static string UserPhotoNotLoaded() => GetResourceManager().GetString("UserPhotoNotLoaded");
	/// <summary>
	/// A format pattern whose first placeholder GenerateWallpaper fills with truncated
	/// whole-percent progress, such as 42.
	/// </summary>
	internal static string WallpaperOperationPercentInProgress() => GetResourceManager().GetString("WallpaperOperationPercentInProgress");
	internal static string WallpaperUpdateDescription() => GetResourceManager().GetString("WallpaperUpdateDescription");
	internal static string WallpaperUpdateInProgress() => GetResourceManager().GetString("WallpaperUpdateInProgress");

	// Stand-ins for two hidden strings: nothing is decoded, each gives its own stable name.
	internal static string aj() => "aj";
	internal static string ak() => "ak";
}
