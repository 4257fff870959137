namespace ZaldeZo
{
	/// <summary>
	/// EXIF tag IDs read through ExifReader.
	/// </summary>
	public enum ExifTags : ushort
	{
		Manufacturer = 0x010F,
		Orientation = 0x0112,
	}
}
