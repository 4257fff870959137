/*
 * Checks that a photo's average colour and its size survive from one run to the next through the
 * cache. A red photo is measured and its info stored, then the file is repainted blue, and a fresh
 * generator must still report red.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;
using ZaldeZo;

public class CacheTests
{
    /// <summary>
    /// Runs once before any test in the class and sets the variable to the temp folder only when it
    /// is unset, so a value given by the environment is kept.
    /// </summary>
    static CacheTests()
    {
        if (Environment.GetEnvironmentVariable("IqoqKNfjjagn") == null)
            Environment.SetEnvironmentVariable("IqoqKNfjjagn", Path.GetTempPath());
    }

    /// <summary>
    /// Writes a 32 x 24 PNG filled with one colour at path, replacing any file there, and returns
    /// path; the test later reads that size back.
    /// </summary>
    private static string Photo(string path, Color colour)
    {
        using (Bitmap bitmap = new Bitmap(32, 24))
        {
            using (Graphics g = Graphics.FromImage(bitmap))
                g.Clear(colour);
            bitmap.Save(path, ImageFormat.Png);
        }
        return path;
    }

    /// <summary>
    /// Colours and photo data written under CachedData are what the next run reads back, even
    /// when the photo has changed since.
    /// </summary>
    [Fact]
    public void CachedDataIsReadBackByTheNextRun()
    {
        Configuration.InitializeFolders();
        string path = Photo(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png"), Color.Red);
        AverageStatsGenerator first = new AverageStatsGenerator();
        LabColor red = first.ComputePhotoColor(new StandardPhotoFactory().GetPhoto(path));
        // The test counts on Flush and Unload to write the first run's data, so that the second
        // generator and Load read it back.
        first.Flush();
        CachedPhotosInfo.Instance.AddPhotoInfo(path, PhotoInfo.FromFile(path));
        CachedPhotosInfo.Instance.Unload();

        // Same path, new colour: a cache miss would give blue and fail the equality check below.
        Photo(path, Color.Blue);
        LabColor cached = new AverageStatsGenerator().ComputePhotoColor(new StandardPhotoFactory().GetPhoto(path));
        Assert.Equal(red.ToString(), cached.ToString());
        PhotoInfo info = CachedPhotosInfo.Load().GetPhotoInfo(path);
        Assert.Equal(32, info.Width);
        Assert.Equal(24, info.Height);
    }
}
