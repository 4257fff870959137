using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using ZaldeZo;

public class WallpaperGenerationTests
{
    internal static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    /// <summary>
    /// The tray's Refresh now, on pictures whose quarters are red, green, blue and red and on
    /// samples pieces of those colours.
    /// </summary>
    [Fact]
    public void RefreshNowWritesAScreenSizedMosaicOfThePhotosAndSetsIt()
    {
        TrayTestSetup.MakePhotos();
        // The desktop settings key, created under the name the code opens.
        Registry.CurrentUser.CreateSubKey("ACGGociq{JZp{q~spb>E`Cj`q~Ebf~·").Close();
        Configuration.Instance.StillMosaicStyle = StillMosaicStylers.Classic;
        Configuration.Instance.WallpaperGradientStyle = GradientStyles.None;
        Configuration.Instance.WelcomeDialogShown = true;
        string path = WallpaperGenerator.GetCurrentWallpaperPath();
        File.Delete(path);

        bool progressShown = false;
        using (WallpaperTrayForm tray = new WallpaperTrayForm(StartupFlags.None))
        {
            // The generation threads report back through the form's window.
            IntPtr handle = tray.Handle;
            ToolStripMenuItem refresh = Field<ToolStripMenuItem>(tray, "refreshMenuItem");
            NotifyIcon icon = Field<NotifyIcon>(tray, "touchyIcon");
            refresh.PerformClick();
            Assert.False(refresh.Enabled);
            for (DateTime end = DateTime.Now.AddSeconds(90); !refresh.Enabled && DateTime.Now < end; Thread.Sleep(10))
            {
                Application.DoEvents();
                progressShown |= icon.Text.EndsWith("%");
            }
            Assert.True(refresh.Enabled);
            // Mono's icon closes its balloon through the message loop, which is gone by the time
            // a finalizer would do it.
            icon.Visible = false;
        }
        Assert.True(progressShown);

        // What the shell stand-in was given as the desktop wallpaper.
        string state = Environment.GetEnvironmentVariable("ELSALOR_SHELL_STATE") ?? "/tmp/elsalor-shell";
        Assert.Equal(path, File.ReadAllText(Path.Combine(state, "wallpaper")));
        using (Bitmap mosaic = new Bitmap(path))
        {
            Assert.Equal(Screen.PrimaryScreen.Bounds.Size, mosaic.Size);
            for (int q = 0; q < 4; q++)
            {
                Color pixel = mosaic.GetPixel(mosaic.Width * (1 + q % 2 * 2) / 4, mosaic.Height * (1 + q / 2 * 2) / 4);
                Assert.Equal(TrayTestSetup.Quarters[q].ToArgb() & 0xFFFFFF, pixel.ToArgb() & 0xFFFFFF);
            }
        }
    }

    /// <summary>
    /// Each style of the Style menu and each size of the Size menu gives a mosaic of its own.
    /// </summary>
    [Fact]
    public void EveryStyleAndSizeMakesItsOwnMosaic()
    {
        string pictures = TrayTestSetup.MakePhotos();
        CoreConfigurationManager.GetPiecesMap().Clear();
        LocalRepository pieces = new LocalRepository(new RepositorySettings
        {
            PhotoFactory = CoreConfigurationManager.GetPhotoFactory(),
            StatsFactory = CoreConfigurationManager.GetStatisticsFactory(),
            MinimumPhotos = 192,
            MaximumPhotos = 4096,
            MaximumLoadingTime = 3000,
        });
        pieces.AddFromPaths(new string[] { pictures, Configuration.SamplePiecesFolder }, Configuration.StandardPictureTypes, false, true);
        WallpaperGenerator generator = new WallpaperGenerator(CoreConfigurationManager.GetPhotoFactory(), CoreConfigurationManager.GetStatisticsFactory(), pieces);
        IPhoto photo = CoreConfigurationManager.GetPhotoFactory().GetPhoto(Path.Combine(pictures, "0.png"));
        Func<string> mosaic = () =>
        {
            generator.GenerateWallpaper(photo);
            return Convert.ToBase64String(System.Security.Cryptography.MD5.Create().ComputeHash(File.ReadAllBytes(WallpaperGenerator.GetCurrentWallpaperPath())));
        };
        Registry.CurrentUser.CreateSubKey("ACGGociq{JZp{q~spb>E`Cj`q~Ebf~·").Close();
        Configuration.Instance.MosaicSize = StillMosaicPieceSizeType.Medium;
        System.Collections.Generic.HashSet<string> styles = new System.Collections.Generic.HashSet<string>();
        foreach (StillMosaicStylers style in StillMosaicStylersManager.Stylers)
        {
            Configuration.Instance.StillMosaicStyle = style;
            Assert.True(styles.Add(mosaic()), style.ToString());
        }
        Configuration.Instance.StillMosaicStyle = StillMosaicStylers.Classic;
        System.Collections.Generic.HashSet<string> sizes = new System.Collections.Generic.HashSet<string>();
        foreach (StillMosaicPieceSizeType size in Enum.GetValues(typeof(StillMosaicPieceSizeType)))
        {
            Configuration.Instance.MosaicSize = size;
            Assert.True(sizes.Add(mosaic()), size.ToString());
        }
    }
}
