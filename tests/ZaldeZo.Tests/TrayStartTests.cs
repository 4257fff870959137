using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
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
}
