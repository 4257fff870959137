using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZaldeZo;

/// <summary>
/// Photos made for a run: solid colour pieces in the samples folder that the program files
/// variable points at, and pictures whose quarters are red, green, blue and red.
/// </summary>
internal static class TrayTestSetup
{
    public static readonly Color[] Quarters = { Color.Red, Color.Lime, Color.Blue, Color.Red };

    public static string SaveFilled(string path, int width, int height, Color[] quarters)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (Bitmap bitmap = new Bitmap(width, height))
        {
            using (Graphics g = Graphics.FromImage(bitmap))
                for (int q = 0; q < quarters.Length; q++)
                    using (Brush brush = new SolidBrush(quarters[q]))
                        g.FillRectangle(brush, q % 2 * width / 2, q / 2 * height / 2, quarters.Length == 1 ? width : width / 2, quarters.Length == 1 ? height : height / 2);
            bitmap.Save(path, ImageFormat.Png);
        }
        return path;
    }

    /// <summary>
    /// Points the configuration at a new pictures folder and fills the samples folders.
    /// </summary>
    public static string MakePhotos()
    {
        if (Environment.GetEnvironmentVariable("IqoqKNfjjagn") == null)
            Environment.SetEnvironmentVariable("IqoqKNfjjagn", Path.GetTempPath());
        Configuration.InitializeFolders();
        string pictures = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        for (int i = 0; i < 8; i++)
            SaveFilled(Path.Combine(pictures, i + ".png"), 400, 300, Quarters);
        for (int i = 0; i < 24; i++)
            SaveFilled(Path.Combine(Configuration.SamplePiecesFolder, i + ".png"), 48, 48, new Color[] { Quarters[i % 3] });
        Configuration.Instance.PicturesFolders.Folders = new string[] { pictures };
        return pictures;
    }
}
