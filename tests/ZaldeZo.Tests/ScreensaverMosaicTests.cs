using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using Xunit;
using ZaldeZo;

public class ScreensaverMosaicTests
{
    /// <summary>
    /// Sets the Program Files folder, which Configuration reads under the code's own variable name,
    /// before a test method that touches Configuration is compiled.
    /// </summary>
    public ScreensaverMosaicTests()
    {
        Environment.SetEnvironmentVariable("IqoqKNfjjagn", Path.GetTempPath());
    }

    /// <summary>
    /// The screensaver's repository of the folder's photos, with an empty pieces map.
    /// </summary>
    internal static LocalRepository Repository(string folder)
    {
        CoreConfigurationManager.GetPiecesMap().Clear();
        LocalRepository repository = new LocalRepository(new RepositorySettings
        {
            PhotoFactory = CoreConfigurationManager.GetPhotoFactory(),
            StatsFactory = CoreConfigurationManager.GetStatisticsFactory(),
            MinimumPhotos = 16,
            MaximumPhotos = 1024,
            MaximumLoadingTime = 3000,
        });
        repository.AddFromPath(folder, Configuration.StandardPictureTypes, false, true);
        return repository;
    }

    /// <summary>
    /// Builds the screensaver's first mosaic the way ScreensaverForm and MosaicGenerator join the
    /// classes. MosaicGenerator.Start stops at a hidden string (LocalizedStrings in BravaFen_Init),
    /// so the test places the first MosaicBuilder as BravaFen_Init does and runs the generator's
    /// threaded build as ComputeNewMosaic does. Every photo has one plain colour, so each tile of a
    /// mosaic made from one of them must show that colour again.
    /// </summary>
    [Fact]
    public void FirstMosaicIsTiledFromMatchingPieces()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        for (int i = 0; i < 40; i++)
        {
            using (Bitmap bitmap = new Bitmap(48, 48))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.FromArgb(60 + i % 4 * 60, 60 + i / 4 % 4 * 60, 60 + i / 16 * 60));
                bitmap.Save(Path.Combine(folder, i + ".png"), ImageFormat.Png);
            }
        }

        Configuration configuration = new Configuration { ScreensaverQuality = ScreensaverQualities.Low };
        Size formSize = new Size(640, 480);
        Size locationSize = configuration.GetOptimalSurfaceSize(formSize);
        AnimationSettings settings = new AnimationSettings(formSize, locationSize, new Size(locationSize.Width / 2, locationSize.Height / 2),
            configuration.FPS, configuration.StageDuration, configuration.Delay, configuration.AnimationType, configuration.HighQuality, true);
        settings.SetQuality((ScreensaverQualities)((int)configuration.ScreensaverQuality + 1));
        IPhotoFactory photoFactory = CoreConfigurationManager.GetPhotoFactory();
        FactoryContainer factories = new FactoryContainer(CoreConfigurationManager.GetStatisticsFactory(), new TiledPhotoComposer(), photoFactory, settings);

        LocalRepository repository = Repository(folder);
        Assert.Equal(40, repository.Count);

        Bitmap picture = new Bitmap(locationSize.Width, locationSize.Height, PixelFormat.Format32bppRgb);
        MosaicGenerator generator = new MosaicGenerator(new PreviewCanvas(Graphics.FromImage(picture), formSize), repository, factories);
        MosaicBuilder mosaic = new MosaicBuilder(repository[7], factories, repository.PiecesMap, new Point(100, 60));
        typeof(MosaicGenerator).GetField("elsalorMosaic", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(generator, mosaic);
        generator.BeginProcess(picture, Environment.ProcessorCount, true);

        Color expected = repository[7].RawImage.GetPixel(0, 0);
        for (int x = 0; x < picture.Width; x += 3)
        {
            for (int y = 0; y < picture.Height; y += 3)
            {
                Color actual = picture.GetPixel(x, y);
                Assert.True(Math.Abs(actual.R - expected.R) + Math.Abs(actual.G - expected.G) + Math.Abs(actual.B - expected.B) < 12,
                    string.Format("{0} at {1},{2}, expected {3}", actual, x, y, expected));
            }
        }
    }
}
