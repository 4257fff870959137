using System;
using System.Drawing;
using System.IO;

namespace ZaldeZo
{
	/// <summary>
	/// A photo's stored width and height and the rotation its EXIF orientation asks for.
	/// </summary>
	public class PhotoInfo
	{
		public int Width;
		public int Height;
		public RotateFlipType Orientation = RotateFlipType.RotateNoneFlipNone;

		/// <summary>
		/// Judged on the photo as shown, so a quarter turn swaps the sides.
		/// </summary>
		public bool IsLandscape
		{
			get
			{
				bool turned = Orientation == RotateFlipType.Rotate90FlipNone || Orientation == RotateFlipType.Rotate270FlipNone;
				return turned ? Height >= Width : Width >= Height;
			}
		}

		/// <summary>
		/// Reads the size without decoding the pixels; a file without readable EXIF data is taken
		/// as unrotated.
		/// </summary>
		public static PhotoInfo FromFile(string file)
		{
			PhotoInfo info = new PhotoInfo();
			using (FileStream stream = File.OpenRead(file))
			using (Image image = Image.FromStream(stream, false, false))
			{
				info.Width = image.Width;
				info.Height = image.Height;
			}
			try
			{
				using (ExifReader reader = new ExifReader(file))
				{
					ushort orientation;
					if (reader.GetTagValue(ExifTags.Orientation, out orientation))
					{
						if (orientation == 3) info.Orientation = RotateFlipType.Rotate180FlipNone;
						else if (orientation == 6) info.Orientation = RotateFlipType.Rotate90FlipNone;
						else if (orientation == 8) info.Orientation = RotateFlipType.Rotate270FlipNone;
					}
				}
			}
			catch (Exception) { }
			return info;
		}

		/// <summary>
		/// Clockwise degrees (0, 90, 180 or 270) that turn the photo upright; 0 for a photo that
		/// has no file.
		/// </summary>
		public static int GetRotationAngle(IPhoto photo)
		{
			string path = photo.ImagePath;
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return 0;
			PhotoInfo info = CachedPhotosInfo.Instance.GetPhotoInfo(path);
			if (info == null)
			{
				info = FromFile(path);
				CachedPhotosInfo.Instance.AddPhotoInfo(path, info);
			}
			switch (info.Orientation)
			{
				case RotateFlipType.Rotate90FlipNone: return 90;
				case RotateFlipType.Rotate180FlipNone: return 180;
				case RotateFlipType.Rotate270FlipNone: return 270;
				default: return 0;
			}
		}
	}
}
