using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZaldeZo;

public class ProgramsFaultsTests
{
    private static object Member(object owner, string name, object value)
    {
        FieldInfo field = owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        if (value != null)
            field.SetValue(owner, value);
        return field.GetValue(owner);
    }

    /// <summary>
    /// The screensaver's settings keep the chosen easing, and when a stage ends the delay between
    /// stages is counted from that end, as the generator's timer runs it.
    /// </summary>
    [Fact]
    public void ScreensaverKeepsItsEasingAndWaitsTheDelayAfterAStage()
    {
        if (Environment.GetEnvironmentVariable("IqoqKNfjjagn") == null)
            Environment.SetEnvironmentVariable("IqoqKNfjjagn", Path.GetTempPath());
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        for (int i = 0; i < 24; i++)
            TrayTestSetup.SaveFilled(Path.Combine(folder, i + ".png"), 48, 48, new Color[] { Color.FromArgb(i * 10, 255 - i * 10, 128) });
        Size formSize = new Size(640, 480);
        Size surface = new Configuration { ScreensaverQuality = ScreensaverQualities.Low }.GetOptimalSurfaceSize(formSize);
        AnimationSettings settings = new AnimationSettings(formSize, surface, new Size(surface.Width / 2, surface.Height / 2), 25, 1000, 3000, AnimationType.Linear, false, true);
        settings.SetQuality(ScreensaverQualities.Low + 1);
        Assert.Equal(AnimationType.Linear, settings.GetAnimationType());

        LocalRepository repository = ScreensaverMosaicTests.Repository(folder);
        FactoryContainer factories = new FactoryContainer(CoreConfigurationManager.GetStatisticsFactory(), new TiledPhotoComposer(), CoreConfigurationManager.GetPhotoFactory(), settings);
        Bitmap picture = new Bitmap(surface.Width, surface.Height);
        MosaicGenerator generator = new MosaicGenerator(new PreviewCanvas(Graphics.FromImage(picture), formSize), repository, factories);
        Member(generator, "elsalorMosaic", new MosaicBuilder(repository[3], factories, repository.PiecesMap, new Point(100, 60)));
        generator.BeginProcess(picture, Environment.ProcessorCount, true);

        // The stage began five seconds ago and lasts one: the first tick ends it, the next one
        // comes at once and must still be waiting.
        Member(generator, "lastScroll", Environment.TickCount - 5000);
        MethodInfo tick = typeof(MosaicGenerator).GetMethod("elsalorUpdaterTimer_TimerFunction", BindingFlags.NonPublic | BindingFlags.Instance);
        tick.Invoke(generator, new object[] { null });
        Assert.True((bool)Member(generator, "waitNextMosaicTime", null));
        tick.Invoke(generator, new object[] { null });
        Assert.True((bool)Member(generator, "waitNextMosaicTime", null));
        generator.WaitForProcess();
    }

    /// <summary>
    /// When indexing the photos fails (here a pictures setting with no folder list), the tray
    /// takes the next refresh again and its refresh timer runs again.
    /// </summary>
    [Fact]
    public void TrayRefreshesAgainAfterIndexingFails()
    {
        TrayTestSetup.MakePhotos();
        Configuration.Instance.PicturesFolders.Folders = null;
        using (WallpaperTrayForm tray = new WallpaperTrayForm(StartupFlags.None))
        {
            IntPtr handle = tray.Handle;
            ToolStripMenuItem refresh = WallpaperGenerationTests.Field<ToolStripMenuItem>(tray, "refreshMenuItem");
            for (int run = 0; run < 2; run++)
            {
                refresh.PerformClick();
                Assert.False(refresh.Enabled);
                for (DateTime end = DateTime.Now.AddSeconds(30); !refresh.Enabled && DateTime.Now < end; Thread.Sleep(10))
                    Application.DoEvents();
                Assert.True(refresh.Enabled);
                Assert.NotNull(Member(tray, "timer", null));
            }
            WallpaperGenerationTests.Field<NotifyIcon>(tray, "touchyIcon").Visible = false;
        }
        TrayTestSetup.MakePhotos();
    }
}
