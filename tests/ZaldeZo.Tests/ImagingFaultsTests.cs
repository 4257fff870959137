using System;
using System.Drawing;
using System.IO;
using System.Text;
using Xunit;
using ZaldeZo;

public class ImagingFaultsTests
{
    private static string Write(params byte[] bytes)
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
        File.WriteAllBytes(path, bytes);
        return path;
    }

    /// <summary>
    /// A photo black to the eye (every pixel of intensity 0) goes through the levels filter
    /// unchanged.
    /// </summary>
    [Fact]
    public void AutoLevelsLeaveABlackPhotoAsItIs()
    {
        Bitmap black = new Bitmap(8, 6);
        using (Graphics g = Graphics.FromImage(black))
            g.Clear(Color.FromArgb(0, 0, 5));
        IPhoto photo = new StandardPhotoFactory().GetPhoto(black);
        new AutoLevelsFilter().Process(photo);
        Assert.Equal(5, photo.GetPixelColor(new Point(3, 3)).Blue);
    }

    /// <summary>
    /// A progressive JPEG's size is read from its frame header; an EXIF version (four bytes of
    /// type undefined, stored in the entry) reads back as those bytes.
    /// </summary>
    [Fact]
    public void JpegHeadersAreRead()
    {
        string progressive = Write(0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 0, 0,
            0xFF, 0xC2, 0, 11, 8, 0, 48, 0, 64, 1, 1, 0x11, 0, 0, 0, 0);
        Assert.Equal(new Size(64, 48), ImageHelper.GetDimensions(progressive));

        byte[] tiff = { (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0,
            1, 0, 0x69, 0x87, 4, 0, 1, 0, 0, 0, 26, 0, 0, 0, 0, 0, 0, 0,
            1, 0, 0x00, 0x90, 7, 0, 4, 0, 0, 0, (byte)'0', (byte)'2', (byte)'3', (byte)'0', 0, 0, 0, 0 };
        MemoryStream jpeg = new MemoryStream();
        jpeg.Write(new byte[] { 0xFF, 0xD8, 0xFF, 0xE1, 0, (byte)(8 + tiff.Length), (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0 }, 0, 12);
        jpeg.Write(tiff, 0, tiff.Length);
        byte[] version;
        using (ExifReader reader = new ExifReader(Write(jpeg.ToArray())))
            Assert.True(reader.GetTagValue((ushort)0x9000, out version));
        Assert.Equal("0230", Encoding.ASCII.GetString(version));
    }

    /// <summary>
    /// Colours turned to Lab and back come out as they went in.
    /// </summary>
    [Fact]
    public void LabColoursGoBackToTheSameRgb()
    {
        foreach (Color colour in new[] { Color.FromArgb(128, 128, 128), Color.FromArgb(200, 100, 50), Color.White })
        {
            Color back = LabColor.FromRgb(colour.R, colour.G, colour.B).ToRgb();
            Assert.InRange(back.R - colour.R, -1, 1);
            Assert.InRange(back.G - colour.G, -1, 1);
            Assert.InRange(back.B - colour.B, -1, 1);
        }
    }

    /// <summary>
    /// The classic style on a small picture at the tiny size still gets pieces of one pixel.
    /// </summary>
    [Fact]
    public void ClassicPiecesOfASmallPicture()
    {
        IStillMosaicStyler styler = StillMosaicStylersManager.GetStyler(StillMosaicStylers.Classic);
        Assert.Equal(new Size(1, 1), styler.DetectPieceSize(new Size(200, 150), StillMosaicPieceSizeType.Tiny));
    }

    /// <summary>
    /// A photo whose file is missing says so when its thumbnail, a copy or its pixels are asked
    /// for; a square copy of a landscape photo is square.
    /// </summary>
    [Fact]
    public void PhotoCopiesAndMissingFiles()
    {
        IPhoto missing = new StandardPhotoFactory().GetPhoto(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg"));
        Assert.Throws<FileNotFoundException>(() => missing.Thumbnail);
        Assert.Throws<FileNotFoundException>(() => missing.Clone(new Size(8, 8)));
        Assert.Throws<FileNotFoundException>(() => missing.GetPixelColor(Point.Empty));

        IPhoto landscape = new StandardPhotoFactory().GetPhoto(new Bitmap(400, 300));
        Assert.Equal(new Size(300, 300), landscape.Clone(new Size(300, 300)).Size);
    }
}
