using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using ZaldeZo;

public class WallpaperGenerationTests
{
    static WallpaperGenerationTests()
    {
        if (Environment.GetEnvironmentVariable("IqoqKNfjjagn") == null)
            Environment.SetEnvironmentVariable("IqoqKNfjjagn", Path.GetTempPath());
    }

    private static readonly Color[] Colours = { Color.Red, Color.Lime, Color.Blue, Color.Red };

    /// <summary>
    /// The tray's Refresh now: the pieces repository as WallpaperTrayForm fills it, then
    /// WallpaperGenerator on a photo whose quarters are red, green, blue and red.
    /// </summary>
    [Fact]
    public void RefreshWritesAScreenSizedMosaicOfThePhotosAndSetsIt()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        for (int i = 0; i < 24; i++)
            using (Bitmap piece = new Bitmap(48, 48))
            {
                using (Graphics g = Graphics.FromImage(piece))
                    g.Clear(Colours[i % 3]);
                piece.Save(Path.Combine(folder, i + ".png"), ImageFormat.Png);
            }
        string source = Path.Combine(folder, "source.bmp");
        using (Bitmap photo = new Bitmap(400, 300))
        {
            using (Graphics g = Graphics.FromImage(photo))
                for (int q = 0; q < 4; q++)
                    using (Brush brush = new SolidBrush(Colours[q]))
                        g.FillRectangle(brush, q % 2 * 200, q / 2 * 150, 200, 150);
            photo.Save(source, ImageFormat.Bmp);
        }
        Configuration.InitializeFolders();
        // The desktop settings key, created under the name the code opens.
        Registry.CurrentUser.CreateSubKey("ACGGociq{JZp{q~spb>E`Cj`q~Ebf~·").Close();
        Configuration.Instance.StillMosaicStyle = StillMosaicStylers.Classic;
        Configuration.Instance.WallpaperGradientStyle = GradientStyles.None;

        CoreConfigurationManager.GetPiecesMap().Clear();
        LocalRepository pieces = new LocalRepository(new RepositorySettings
        {
            PhotoFactory = CoreConfigurationManager.GetPhotoFactory(),
            StatsFactory = CoreConfigurationManager.GetStatisticsFactory(),
            MinimumPhotos = 192,
            MaximumPhotos = 4096,
            MaximumLoadingTime = 3000,
        });
        pieces.AddFromPaths(new string[] { folder }, Configuration.StandardPictureTypes, false, false);
        WallpaperGenerator generator = new WallpaperGenerator(CoreConfigurationManager.GetPhotoFactory(), CoreConfigurationManager.GetStatisticsFactory(), pieces);
        generator.GenerateWallpaper(CoreConfigurationManager.GetPhotoFactory().GetPhoto(source));

        string path = WallpaperGenerator.GetCurrentWallpaperPath();
        // What the shell stand-in was given as the desktop wallpaper.
        string state = Environment.GetEnvironmentVariable("ELSALOR_SHELL_STATE") ?? "/tmp/elsalor-shell";
        Assert.Equal(path, File.ReadAllText(Path.Combine(state, "wallpaper")));
        using (Bitmap mosaic = new Bitmap(path))
        {
            Assert.Equal(Screen.PrimaryScreen.Bounds.Size, mosaic.Size);
            for (int q = 0; q < 4; q++)
            {
                Color pixel = mosaic.GetPixel(mosaic.Width * (1 + q % 2 * 2) / 4, mosaic.Height * (1 + q / 2 * 2) / 4);
                Assert.Equal(Colours[q].ToArgb() & 0xFFFFFF, pixel.ToArgb() & 0xFFFFFF);
            }
        }
    }
}
