using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZaldeZo;

public class TrayStartTests
{
    static TrayStartTests()
    {
        // The program files folder, read by Configuration under this name on a 64-bit runtime.
        if (Environment.GetEnvironmentVariable("IqoqKNfjjagn") == null)
            Environment.SetEnvironmentVariable("IqoqKNfjjagn", Path.GetTempPath());
    }

    private static string Photos(string folder, int count, bool landscape)
    {
        Directory.CreateDirectory(folder);
        for (int i = 0; i < count; i++)
            using (Bitmap bitmap = landscape ? new Bitmap(60, 40) : new Bitmap(40, 60))
                bitmap.Save(Path.Combine(folder, landscape + "" + i + ".jpg"), ImageFormat.Jpeg);
        return folder;
    }

    /// <summary>
    /// The wallpaper photo repository as WallpaperTrayForm builds it: the pictures folders give
    /// only photos of the screen's orientation, and below its minimum the samples are all taken.
    /// </summary>
    [Fact]
    public void PhotoRepositoryTakesTheScreensOrientationAndTopsUpWithSamples()
    {
        string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Size screen = Screen.PrimaryScreen.Bounds.Size;
        bool landscape = screen.Width >= screen.Height;
        Photos(Path.Combine(root, "Pictures"), 3, landscape);
        Photos(Path.Combine(root, "Pictures", "Sub"), 2, !landscape);
        Photos(Path.Combine(root, "Samples"), 2, !landscape);
        Configuration.Instance.WallpaperOrientationAsDesktop = true;

        LocalRepository photos = new LocalRepository(new RepositorySettings
        {
            PhotoFactory = CoreConfigurationManager.GetPhotoFactory(),
            StatsFactory = CoreConfigurationManager.GetStatisticsFactory(),
            Criterias = new IRepositoryCriteria[] { new ElsalorMosaicCriteria() },
            MinimumPhotos = 8,
            MaximumPhotos = 256,
            MaximumLoadingTime = 3000,
            Mode = RepositoryMode.Gentle,
        });
        photos.QueueProcessingMode = QueueProcessingMode.Backlog;
        photos.AddFromPaths(new string[] { Path.Combine(root, "Pictures") }, Configuration.StandardPictureTypes, true, false);
        Assert.Equal(3, photos.Count);

        photos.AddFromPath(Path.Combine(root, "Samples"), Configuration.StandardPictureTypes, true, true);
        Assert.Equal(5, photos.Count);
    }

    /// <summary>
    /// The tray as Program starts it for /clearthumbnails: the cached pieces and data are gone,
    /// and the icon's menu holds every style and size under its translated name.
    /// </summary>
    [Fact]
    public void TrayStartsWithItsMenusAndClearsTheThumbnails()
    {
        Configuration.InitializeFolders();
        string piece = Path.Combine(Configuration.CachedPiecesFolder, "piece.png");
        string data = Path.Combine(Configuration.CachedDataFolder, "colors.xml");
        File.WriteAllText(piece, "");
        File.WriteAllText(data, "");

        using (WallpaperTrayForm tray = new WallpaperTrayForm(StartupFlags.ClearThumbnails))
        {
            Assert.False(File.Exists(piece));
            Assert.False(File.Exists(data));
            Assert.True(Directory.Exists(Configuration.CachedPiecesFolder));
            NotifyIcon icon = WallpaperGenerationTests.Field<NotifyIcon>(tray, "touchyIcon");
            Assert.True(icon.Visible);
            Assert.Equal(AppText.ApplicationName(), icon.Text);
            ToolStripMenuItem style = WallpaperGenerationTests.Field<ToolStripMenuItem>(tray, "styleToolStripMenuItem1");
            ToolStripMenuItem size = WallpaperGenerationTests.Field<ToolStripMenuItem>(tray, "sizeMenuItem");
            Assert.Equal(StillMosaicStylersManager.Stylers.Count, style.DropDownItems.Count);
            Assert.Equal(Enum.GetValues(typeof(StillMosaicPieceSizeType)).Length, size.DropDownItems.Count);
            foreach (ToolStripItem item in style.DropDownItems)
                Assert.False(string.IsNullOrEmpty(item.Text));
        }
    }

    /// <summary>
    /// Locking auto refresh is saved, and the timer's refresh then does nothing until unlocked.
    /// </summary>
    [Fact]
    public void AutoRefreshLockIsSavedAndHoldsTheTimer()
    {
        TrayTestSetup.MakePhotos();
        using (WallpaperTrayForm tray = new WallpaperTrayForm(StartupFlags.None))
        {
            ToolStripMenuItem autoRefresh = WallpaperGenerationTests.Field<ToolStripMenuItem>(tray, "enableAutoRefreshMenuItem");
            ToolStripMenuItem refresh = WallpaperGenerationTests.Field<ToolStripMenuItem>(tray, "refreshMenuItem");
            MethodInfo tick = typeof(WallpaperTrayForm).GetMethod("AutoRefreshWallpaperCallback", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.False(autoRefresh.Checked);
            autoRefresh.PerformClick();
            Configuration.ForceReload();
            Assert.False(Configuration.Instance.EnableWallpaperRefresh);
            tick.Invoke(tray, new object[] { null });
            Assert.True(refresh.Enabled);
            autoRefresh.PerformClick();
            Configuration.ForceReload();
            Assert.True(Configuration.Instance.EnableWallpaperRefresh);
        }
    }

    /// <summary>
    /// Only the first copy of the tray takes the instance lock; a second one is refused until
    /// the first lets it go.
    /// </summary>
    [Fact]
    public void SecondCopyOfTheTrayIsRefused()
    {
        Assert.True(SingleInstance.TryAcquireLock());
        bool second = true;
        Thread copy = new Thread(() => second = SingleInstance.TryAcquireLock());
        copy.Start();
        copy.Join();
        Assert.False(second);
        SingleInstance.ReleaseInstanceLock();
    }

    /// <summary>
    /// Launch screensaver starts the program registered as the screensaver, found where the code
    /// looks for it: a value under the registry key names it opens.
    /// </summary>
    [Fact]
    public void LaunchScreensaverStartsTheRegisteredProgram()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string saver = Path.Combine(folder, "saver.sh");
        File.WriteAllText(saver, "#!/bin/sh\necho \"$@\" > " + folder + "/started\n");
        System.Diagnostics.Process.Start("chmod", "+x " + saver).WaitForExit();
        string root = IntPtr.Size == 8 ? "ABCRQAB|CZdpubfh|KDQ" : "ABCRQAB|KDQ";
        using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(root + "\\GYI|1~|zClh|GZdpubfh|DRP"))
            key.SetValue("0efertxcv0", saver);

        using (WallpaperTrayForm tray = new WallpaperTrayForm(StartupFlags.None))
            WallpaperGenerationTests.Field<ToolStripMenuItem>(tray, "launchScreenSaverMenuItem").PerformClick();
        for (DateTime end = DateTime.Now.AddSeconds(10); !File.Exists(Path.Combine(folder, "started")) && DateTime.Now < end; )
            Thread.Sleep(50);
        Assert.True(File.Exists(Path.Combine(folder, "started")));
    }
}
