/*
 * Reads an image's pixel size from its header bytes, and offers small bitmap helpers for grayscale
 * intensity, right-angle rotation, photo rotation fixing and a fading black overlay. For size
 * detection, the first eight bytes are matched against a table of format signatures that is built
 * once into a static field. The reader is then positioned just past the matched signature, and a
 * format-specific extractor reads the width and height. PNG and JPEG fields are read big-endian
 * through the byte-swapping helpers, while BMP and GIF fields are read little-endian. An
 * unrecognised signature raises ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace ZaldeZo
{
	public static class ImageHelper
	{
		/// <summary>
		/// Each reader is called with the stream positioned immediately after the signature it is
		/// keyed by.
		/// </summary>
		private delegate Size DimensionReader(BinaryReader binaryReader);
		/// <summary>
		/// The keys are only scanned linearly and compared by content through ArraysEqual, so
		/// byte[] reference equality never comes into play.
		/// </summary>
		private static Dictionary<byte[], DimensionReader> extractors = BuildDictionary();

		private static Dictionary<byte[], DimensionReader> BuildDictionary()
		{
			Dictionary<byte[], DimensionReader> readers = new Dictionary<byte[], DimensionReader>();

			//JPEG
			byte[] jpegMagicNumber = new byte[2];
			jpegMagicNumber[0] = 0xFF;
			jpegMagicNumber[1] = 0xD8;
			readers.Add(jpegMagicNumber, ExtractJPEG);

			//BMP
			byte[] bmpMagicNumber = new byte[2];
			bmpMagicNumber[0] = 66;
			bmpMagicNumber[1] = 77;
			readers.Add(bmpMagicNumber, ExtractBMP);

			//GIF
			readers.Add(new byte[] { 71, 73, 70, 56, 55, 97 }, ExtractGIF); // GIF87a
			readers.Add(new byte[] { 71, 73, 70, 56, 57, 97 }, ExtractGIF); // GIF89a

			//PNG
			readers.Add(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, ExtractPNG);

			return readers;
		}

		/// <summary>
		/// Opens the file for reading and disposes the reader, and with it the file stream, once
		/// the size has been read.
		/// </summary>
		public static Size GetDimensions(string path)
		{
			Size result;
			using (BinaryReader binaryReader = new BinaryReader(File.OpenRead(path)))
			{
				result = ImageHelper.GetDimensions(binaryReader);
			}
			return result;
		}

		public static Size GetDimensions(BinaryReader binaryReader)
		{
			// Eight is the length of the longest signature in the table; shorter signatures are
			// matched against the leading bytes of this buffer.
			int maxMagicBytesLength = 8;
			
			byte[] magicBytes = new byte[maxMagicBytesLength];

			// A stream shorter than eight bytes yields fewer bytes here, and ArraysEqual then
			// rejects any signature longer than what was read.
			magicBytes = binaryReader.ReadBytes(maxMagicBytesLength);

			foreach (var kvPair in ImageHelper.extractors)
			{
				if (ArraysEqual(magicBytes, kvPair.Key))
				{
					// The seek counts from the start of the stream, not from the current position,
					// so the stream must be seekable and the signature must sit at its very
					// beginning.
					binaryReader.BaseStream.Seek(kvPair.Key.Length, SeekOrigin.Begin);
					return kvPair.Value(binaryReader);
				}
			}

			throw new ArgumentException("Could not recognise image format.", "binaryReader");
		}

		/// <summary>
		/// Compares only the first a2.Length bytes, so a2 is the signature and a1 may be longer;
		/// a shorter a1 does not match.
		/// </summary>
		private static bool ArraysEqual(byte[] a1, byte[] a2)
		{
			if (a1.Length < a2.Length)
				return false;
			for (int n = 0; n < a2.Length; n++)
			{
				if (a1[n] != a2[n])
					return false;
			}

			return true;
		}

		/// <summary>
		/// Stores the two bytes in reverse order, so that BitConverter on a little-endian host
		/// yields the big-endian value: bytes 0x01 0x02 give 0x0102 = 258.
		/// </summary>
		private static ushort SwapUInt16(BinaryReader binaryReader)
		{
			byte[] temp = new byte[2];
			for (int i = 0; i < 2; ++i)
			{
				temp[1 - i] = binaryReader.ReadByte();
			}

			return BitConverter.ToUInt16(temp, 0);
		}

		/// <summary>
		/// Works like SwapUInt16 but over four bytes, for PNG's 32-bit fields.
		/// </summary>
		private static uint SwapUInt32(BinaryReader binaryReader)
		{
			byte[] temp = new byte[4];
			for (int i = 0; i < 4; ++i)
			{
				temp[3 - i] = binaryReader.ReadByte();
			}

			return BitConverter.ToUInt32(temp, 0);
		}

		private static Size ExtractPNG(BinaryReader binaryReader)
		{
			//first eight bytes are the signature.
			//each chunk consists of the chunk lenth (4 bytes), chunk type (4 bytes), chunk data and aCRC (4 bytes)
			//the first chunk must be the header chunk.
			binaryReader.BaseStream.Seek(8, SeekOrigin.Current); //seek past the chunk length and chunk type

			// The stream is now at offset 16, the start of the first chunk's data, which begins
			// with the width and then the height.
			var width = SwapUInt32(binaryReader); //png's are big endian
			var height = SwapUInt32(binaryReader);
			return new Size((int)width, (int)height);
		}

		private static Size ExtractBMP(BinaryReader binaryReader)
		{
			// After the signature the stream is at offset 2, so skipping 16 more bytes reaches
			// offset 18, where the width is stored, followed by the height.
			binaryReader.BaseStream.Seek(16, SeekOrigin.Current);
			int width = binaryReader.ReadInt32(); //BMP's are little endian
			int height = binaryReader.ReadInt32();
			return new Size(width, height);
		}

		private static Size ExtractGIF(BinaryReader binaryReader)
		{
			// Width and height follow directly after the six-byte signature as 16-bit fields.
			int width = binaryReader.ReadInt16();
			int height = binaryReader.ReadInt16();
			return new Size(width, height);
		}

		private static Size ExtractJPEG(BinaryReader binaryReader)
		{
			// Walks the segments that follow the start-of-image marker; each segment begins with
			// 0xFF, a marker byte and a big-endian length that includes its own two bytes. If a
			// segment does not start with 0xFF, the loop ends and ArgumentException follows.
			// Reaching the end of the stream makes ReadByte throw EndOfStreamException.
			while (binaryReader.ReadByte() == 0xff)
			{
				byte marker = binaryReader.ReadByte();
				ushort chunkLength = SwapUInt16(binaryReader);

				// Any start-of-frame marker (baseline, progressive and the rarer ones) carries the
				// size; 0xc4, 0xc8 and 0xcc in that range are other segments.
				if (marker >= 0xc0 && marker <= 0xcf && marker != 0xc4 && marker != 0xc8 && marker != 0xcc)
				{
					// Skips the sample precision byte; the frame header then stores height before
					// width.
					binaryReader.ReadByte();

					int height = SwapUInt16(binaryReader);
					int width = SwapUInt16(binaryReader);

					return new Size(width, height);
				}

				// The length counts its own two bytes, which were already read, so only
				// chunkLength - 2 bytes remain: a length of 16 skips 14 bytes to reach the next
				// marker.
				binaryReader.BaseStream.Seek(chunkLength - 2, SeekOrigin.Current);
			}

			throw new ArgumentException("Could not recognise image format.");
		}

		/// <summary>
		/// Expects a 32-bit pixel stored in memory as blue, green, red, alpha, so red is at offset
		/// 2, blue at offset 0, and alpha is ignored. The weights sum to 1 and the cast truncates:
		/// R 100, G 200, B 50 gives 30 + 118 + 5.5 = 153.5, which is returned as 153.
		/// </summary>
		public static unsafe byte GetPixelIntensity(byte* pixel32ARGB)
		{
			float redRatio = .3f, greenRatio = .59f, blueRatio = .11f,
				  sum = (redRatio * *(pixel32ARGB + 2)) + (greenRatio * *(pixel32ARGB + 1)) + (blueRatio * *(pixel32ARGB));

			return (byte)sum;
		}

		/// <summary>
		/// Only 90, 180 and 270 produce a rotated clone. Any other angle, including 0, returns the
		/// very same Bitmap instance, so callers cannot assume they hold a separate copy.
		/// </summary>
		public static Bitmap GetRotatedImage(Bitmap image, int angle)
		{
			RotateFlipType selectedRotation = RotateFlipType.RotateNoneFlipNone;

			if (angle == 90)
				selectedRotation = RotateFlipType.Rotate90FlipNone;
			else if (angle == 180)
				selectedRotation = RotateFlipType.Rotate180FlipNone;
			else if (angle == 270)
				selectedRotation = RotateFlipType.Rotate270FlipNone;
			else
				return image;

			Bitmap rotated = image.Clone() as Bitmap;
			rotated.RotateFlip(selectedRotation);

			return rotated;
		}

		/// <summary>
		/// For a positive angle, calls ExitProtectedMode(true) on the old photo and then replaces
		/// the caller's photo with one the factory builds from the rotated bitmap.
		/// </summary>
		public static void FixPhotoRotation(ref IPhoto photo, IPhotoFactory photoFactory)
		{
			int angle = PhotoInfo.GetRotationAngle(photo);

			if (angle > 0)
			{
				Bitmap properRotated = ImageHelper.GetRotatedImage(photo.RawImage, angle);
				photo.ExitProtectedMode(true);
				photo = photoFactory.GetPhoto(properRotated);
			}
		}

		/// <summary>
		/// Paints directly onto photo.RawImage, and the ref parameter is never reassigned. A band
		/// covering spreadRatio of the width or height is filled from opaque black at the named
		/// starting edge to fully transparent black.
		/// </summary>
		public static void ApplyGradient(ref IPhoto photo, float spreadRatio, GradientStyles style)
		{
			if (style == GradientStyles.None)
				return;

			using (Graphics graphics = Graphics.FromImage(photo.RawImage))
			{
				int width, height, posX, posY;
				float gradientAngle;

				switch (style)
				{
					// Any unlisted style is drawn as LeftToRight.
					default:
					case GradientStyles.LeftToRight:
						width = (int)(photo.RawImage.Width * spreadRatio);
						height = photo.RawImage.Height;
						posX = 0;
						posY = 0;
						gradientAngle = 0;
						break;
					case GradientStyles.RightToLeft:
						width = (int)(photo.RawImage.Width * spreadRatio);
						height = photo.RawImage.Height;
						// Anchors the band to the right edge: width 1000 with spreadRatio 0.25
						// gives a 250-pixel band at posX 750. An angle of 179 runs the gradient
						// leftward, so the opaque end lies on the right.
						posX = photo.RawImage.Width - width;
						posY = 0;
						gradientAngle = 179;
						break;
					case GradientStyles.TopToBottom:
						width = photo.RawImage.Width;
						height = (int)(photo.RawImage.Height * spreadRatio);
						posX = 0;
						posY = 0;
						gradientAngle = 89;
						break;
					case GradientStyles.BottomToTop:
						width = photo.RawImage.Width;
						height = (int)(photo.RawImage.Height * spreadRatio);
						posX = 0;
						posY = photo.RawImage.Height - height;
						gradientAngle = 269;
						break;
				}

				Rectangle rect = new Rectangle(posX, posY, width, height);

				LinearGradientBrush gradientBrush = new LinearGradientBrush(rect,
																				Color.FromArgb(255, Color.Black),
																				Color.FromArgb(0, Color.Black),
																				gradientAngle);

				graphics.FillRectangle(gradientBrush, rect);
				// The brush is disposed here, while the Graphics is released by the using block.
				gradientBrush.Dispose();
			}
		}
	}
}
