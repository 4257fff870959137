/*
 * Checks that PhotoInfo.FromFile reads the Exif orientation in both TIFF byte orders. WriteJpeg
 * saves a blank bitmap as JPEG with GDI+, builds a small TIFF block by hand and splices it in as
 * an APP1 "Exif" segment right after the start marker. The test writes one big-endian ("MM") file
 * with orientation 6 and one little-endian ("II") file with orientation 8, then compares the
 * rotations PhotoInfo reports.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;
using ZaldeZo;

public class PhotoInfoTests
{
    /// <summary>
    /// A JPEG whose APP1 segment holds an orientation tag in the given TIFF byte order.
    /// </summary>
    internal static string WriteJpeg(string path, int width, int height, bool bigEndian, ushort orientation)
    {
        MemoryStream jpeg = new MemoryStream();
        using (Bitmap bitmap = new Bitmap(width, height))
            bitmap.Save(jpeg, ImageFormat.Jpeg);
        byte[] image = jpeg.ToArray();
        // BitConverter gives bytes in host order, so they are reversed when the requested order
        // differs: on a little-endian host with bigEndian true, 42 as two bytes becomes 00 2A.
        Func<int, int, byte[]> number = (value, size) =>
        {
            byte[] b = size == 2 ? BitConverter.GetBytes((ushort)value) : BitConverter.GetBytes(value);
            if (bigEndian == BitConverter.IsLittleEndian) Array.Reverse(b);
            return b;
        };
        MemoryStream tiff = new MemoryStream();
        Action<byte[]> put = b => tiff.Write(b, 0, b.Length);
        // TIFF header: two order letters, the magic number 42, then offset 8 of the first IFD,
        // which starts right after this 8-byte header.
        put(new byte[] { (byte)(bigEndian ? 'M' : 'I'), (byte)(bigEndian ? 'M' : 'I') });
        put(number(42, 2)); put(number(8, 4));
        // Two 12-byte IFD entries follow, each holding tag, type, count and a 4-byte value field.
        put(number(2, 2));
        // Orientation tag 0x0112, type 3 (SHORT), count 1: the 2-byte value plus 2 zero bytes fill
        // the 4-byte value field.
        put(number(0x0112, 2)); put(number(3, 2)); put(number(1, 4)); put(number(orientation, 2)); put(number(0, 2));
        // Exif IFD pointer 0x8769, type 4 (LONG), pointing to offset 38 = 8 header + 2 count + 24
        // entries + 4 next-IFD offset.
        put(number(0x8769, 2)); put(number(4, 2)); put(number(1, 4)); put(number(38, 4));
        // Next-IFD offset 0 ends the chain; the empty sub-IFD at 38 (count 0, next 0) brings the
        // body to 44 bytes.
        put(number(0, 4)); put(number(0, 2)); put(number(0, 4));
        byte[] body = tiff.ToArray();
        using (FileStream file = File.Create(path))
        {
            // Only the start-of-image marker is copied first, so the new APP1 segment comes
            // directly after it.
            file.Write(image, 0, 2);
            // The segment length counts its own 2 length bytes, the 6 bytes of "Exif\0\0" and the
            // body: 2 + 6 + 44 = 52, written high byte first.
            int length = 2 + 6 + body.Length;
            file.Write(new byte[] { 0xFF, 0xE1, (byte)(length >> 8), (byte)length, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0 }, 0, 10);
            file.Write(body, 0, body.Length);
            file.Write(image, 2, image.Length - 2);
        }
        return path;
    }

    [Fact]
    public void OrientationIsReadInTheFilesByteOrder()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        PhotoInfo motorola = PhotoInfo.FromFile(WriteJpeg(Path.Combine(folder, "mm.jpg"), 40, 30, true, 6));
        PhotoInfo intel = PhotoInfo.FromFile(WriteJpeg(Path.Combine(folder, "ii.jpg"), 40, 30, false, 8));
        // Orientation 6 is expected as Rotate90FlipNone and 8 as Rotate270FlipNone.
        Assert.Equal(RotateFlipType.Rotate90FlipNone, motorola.Orientation);
        Assert.Equal(RotateFlipType.Rotate270FlipNone, intel.Orientation);
        // Width is expected to stay at the stored 40, while IsLandscape is false for a 40x30
        // image, so the 90-degree orientation counts for landscape but not for Width.
        Assert.Equal(40, motorola.Width);
        Assert.False(motorola.IsLandscape);
    }
}
