using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

namespace ZaldeZo
{
	/// <summary>
	/// Extract EXIF information embedded in a source JPEG file
	/// </summary>
	/// <example>
	///	<para>The following example shows how to extract specific pieces of information from an EXIF package.</para>
	///	<para>
	///	<code lang="C#">
	///	// Read the EXIF information into our reader
	///	using (ExifReader reader = new ExifReader(myFileName)) {
	///   // Extract the tag's value
	///   string manufacturer;
	///   if (reader.GetTagValue(ExifTags.Manufacturer, out manufacturer)) {
	///     Console.WriteLine("Image was taken by a {0}", manufacturer);
	///   }
	/// }
	///	</code>
	///	</para>
	/// </example>
	public class ExifReader : IDisposable {
		/// <summary>
		/// The stream and reader are created together in the constructor and closed together in
		/// Dispose.
		/// </summary>
		private readonly FileStream mStream;
		private readonly BinaryReader mReader;

		/// <summary>
		/// Maps each tag ID to the stream position of its 12-byte directory entry, so values are
		/// decoded only when asked for. A tag in a later directory replaces an earlier one with the
		/// same ID.
		/// </summary>
		private Dictionary<ushort, long> mTagInfo;
		/// <summary>
		/// While false, the To* converters decode most-significant byte first on any machine, which
		/// is the order the JPEG marker and segment length reads rely on.
		/// </summary>
		private bool mLittleEndian;
		/// <summary>
		/// Absolute file position of the TIFF header; every offset stored inside the EXIF data is
		/// relative to it.
		/// </summary>
		private long mTiffOffset;

		/// <overloads>Create a reader instance with which a source image's EXIF data can be extracted.</overloads>
		/// <summary>
		/// Create a reader instance with which a source image's EXIF data can be extracted.
		/// </summary>
		/// <param name="fileName">The source image file</param>
		/// <remarks> 
		/// <para>The <see cref="ExifTags"/> enumeration type contains the currently supported EXIF tags.</para>
		/// <para>See <see cref="Files.ListFilesRaw(string,string[],SearchOption)"/> to easily find valid JPEG files on the file system.</para>
		/// </remarks>
		public ExifReader(string fileName) {
			mLittleEndian = false;

			try {
				// FileShare.ReadWrite lets the photo stay open in other programs while it is read.
				mStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				mReader = new BinaryReader(mStream);

				// Check image validity
				if (ReadUshort() != 0xFFD8) { // SOI -- check
					throw new Exception("Invalid JPEG file");
				}

				ReadJpegInfo();
				ReadExifInfo();
			} catch (Exception) {
				// Failure in the constructor means Dispose will never be called.
				Dispose();
				throw;
			}
		}

		/// <summary>
		/// Read next 2 bytes as ushort
		/// </summary>
		/// <returns>unsigned 16-bit integer</returns>
		private ushort ReadUshort() {
			return ToUshort(ReadBytes(2));
		}
		/// <summary>
		/// Read next 4 bytes as unsigned long
		/// </summary>
		/// <returns>unsigned 32-bit integer</returns>
		private UInt32 ReadUint() {
			return ToUint(ReadBytes(4));
		}
		/// <summary>
		/// Read ASCII string with a specified length
		/// </summary>
		/// <param name="length">Number of characters to read from the file</param>
		/// <returns>Contents of the string as a .NET string</returns>
		private string ReadString(int length) {
			return Encoding.ASCII.GetString(ReadBytes(length));
		}
		/// <summary>
		/// Read specified number of bytes from the current stream
		/// </summary>
		/// <param name="length">Number of bytes</param>
		/// <returns>Bytes from current stream at the current offset</returns>
		private byte[] ReadBytes(int length) {
			return mReader.ReadBytes(length);
		}
		/// <summary>
		/// Read specified number of bytes from specified offset
		/// </summary>
		/// <param name="position">Offset into the image file to start reading.  Offset is from byte 0 of the identified TIFF header</param>
		/// <param name="length">Number of bytes to read</param>
		private byte[] ReadBytes(ushort position, int length) {
			long pos = mStream.Position;
			// The position is relative to the TIFF header, hence the added base.
			mStream.Seek(position + mTiffOffset, SeekOrigin.Begin);
			byte[] result = mReader.ReadBytes(length);
			// Restore the previous position so sequential reads continue where they left off.
			mStream.Position = pos;
			return result;
		}

		private ushort ToUshort(byte[] buffer) {
			// Array.Reverse works in place, so the caller's buffer is changed by this call.
			if (mLittleEndian != BitConverter.IsLittleEndian) {
				Array.Reverse(buffer);
			}
			return BitConverter.ToUInt16(buffer, 0);
		}
		private double ToURational(byte[] buffer) {
			byte[] numer = new byte[4];
			byte[] denom = new byte[4];

			// The converters reverse their input in place, so each half gets its own array.
			Array.Copy(buffer, numer, 4);
			Array.Copy(buffer, 4, denom, 0, 4);

			uint n = ToUint(numer);
			uint d = ToUint(denom);

			// A zero denominator gives Infinity or NaN rather than an exception.
			return (double)n / d;
		}
		private double ToSRational(byte[] buffer) {
			byte[] numer = new byte[4];
			byte[] denom = new byte[4];

			Array.Copy(buffer, numer, 4);
			Array.Copy(buffer, 4, denom, 0, 4);

			int n = ToInt(numer);
			int d = ToInt(denom);

			return (double)n / d;
		}
		private uint ToUint(byte[] buffer) {
			if (mLittleEndian != BitConverter.IsLittleEndian) {
				Array.Reverse(buffer);
			}
			return BitConverter.ToUInt32(buffer, 0);
		}
		private int ToInt(byte[] buffer) {
			if (mLittleEndian != BitConverter.IsLittleEndian) {
				Array.Reverse(buffer);
			}
			return BitConverter.ToInt32(buffer, 0);
		}
		private double ToDouble(byte[] buffer) {
			if (mLittleEndian != BitConverter.IsLittleEndian) {
				Array.Reverse(buffer);
			}
			return BitConverter.ToDouble(buffer, 0);
		}
		private float ToFloat(byte[] buffer) {
			if (mLittleEndian != BitConverter.IsLittleEndian) {
				Array.Reverse(buffer);
			}
			return BitConverter.ToSingle(buffer, 0);
		}
		private short ToShort(byte[] buffer) {
			if (mLittleEndian != BitConverter.IsLittleEndian) {
				Array.Reverse(buffer);
			}
			return BitConverter.ToInt16(buffer, 0);
		}

		private sbyte ToSByte(byte[] buffer) {
			return unchecked((sbyte)buffer[0]);
		}

		private delegate T ValueDecoder<out T>(byte[] buffer);

		private Array BuildArray<T>(byte[] data, int sizeofT, ValueDecoder<T> converter) {
			// Integer division drops a trailing partial element, e.g. 10 bytes with sizeofT 4 give
			// 2 elements.
			var result = Array.CreateInstance(typeof(T), data.Length / sizeofT);
			// One scratch buffer is reused and refilled before every call, because the converter
			// may reverse it in place.
			byte[] temp = new byte[sizeofT];

			for (int k = 0; k < (data.Length / sizeofT); k++) {
				Array.Copy(data, k * sizeofT, temp, 0, sizeofT);
				result.SetValue(converter(temp), k);
			}

			return result;
		}

		/// <summary>
		/// Skips the JPEG segments until the APP1 segment is found
		/// </summary>
		private void ReadJpegInfo() {
			byte markerPrefix = 0;
			byte marker = 0;
			// Each pass reads one marker, and any byte other than 0xFF where a marker should start
			// ends the search. Reading past the end of the file makes BinaryReader throw
			// EndOfStreamException.
			do {
				markerPrefix = mReader.ReadByte();
				if (markerPrefix != 0xFF) {
					break;
				}
				marker = mReader.ReadByte();
				if (marker != 0xE1) {
					// skip the whole segment
					ushort segmentLength = ReadUshort();
					// The segment length counts its own two bytes, which were already read.
					mReader.BaseStream.Seek(segmentLength - 2, SeekOrigin.Current);
				}
			}
			while (marker != 0xE1); // APP1

			if (markerPrefix != 0xFF || marker != 0xE1) {
				throw new Exception("Unable to locate the EXIF info within the image");
			}
		}

		/// <summary>
		/// Reads the EXIF portion of the JPEG file
		/// </summary>
		private void ReadExifInfo() {
			ReadUshort(); // length of segment

			// Only Exif Data from APP1 is supported, APP0 and others are not
			if (ReadString(4) != "Exif") {
				throw new Exception("Incorrect formatting in the JPEG header");
			}
			if (ReadUshort() != 0) { // Make sure there are separators
				throw new Exception("Incorrect formatting in the JPEG header");
			}

			mTiffOffset = mReader.BaseStream.Position; // Save this location as a base for offset calculations
			// From here on, every multi-byte read is decoded according to this flag, which the
			// converters read as false for "MM" (big-endian) data.
			mLittleEndian = ReadString(2) != "MM";
			if (ReadUshort() != 42) { // 0x002A
				throw new Exception("Incorrect formatting in the JPEG header");
			}

			// Offset of IFD0, relative to the TIFF header.
			uint ifd0Offset = ReadUint();
			mStream.Position = ifd0Offset + mTiffOffset; // Seek to location of the first Image File Directory
			ReadIFD();

			uint ifd;
			// IFD0 must be indexed first, because this pointer is one of its entries.
			if (!GetTagValue((ushort)0x8769, out ifd)) { // Exif IFD pointer
				throw new Exception("Cannot locate required metadata within the JPEG structure");
			}
			// GetTagValue moves the stream, so each directory read seeks explicitly first.
			mStream.Position = ifd + mTiffOffset;
			ReadIFD();

			// The GPS directory is optional; without it, only IFD0 and Exif tags are indexed.
			if (GetTagValue((ushort)0x8825, out ifd)) { // GPS IFD pointer
				mStream.Position = ifd + mTiffOffset;
				ReadIFD();
			}
		}

		/// <summary>
		/// Gets the value of the provided EXIF tag.
		/// </summary>
		/// <typeparam name="T">Expected .NET data type to be stored in result</typeparam>
		/// <param name="tag">EXIF tag to find</param>
		/// <param name="result">The value, if found, matching the type of <typeparamref name="T"/></param>
		/// <returns>True if the value is found and <paramref name="result"/> contains the value; otherwise false and <paramref name="result"/> is null.</returns>
		public bool GetTagValue<T>(ExifTags tag, out T result) {
			return GetTagValue((ushort)tag, out result);
		}
		/// <summary>
		/// Gets the value of the provided EXIF tag.
		/// </summary>
		/// <typeparam name="T">Expected .NET data type to be stored in result</typeparam>
		/// <param name="tagID">EXIF tag to find</param>
		/// <param name="result">The value, if found, matching the type of <typeparamref name="T"/></param>
		/// <returns>True if the value is found and <paramref name="result"/> contains the value; otherwise false and <paramref name="result"/> is null.</returns>
		/// <exception cref="T:System.InvalidCastException" >When the type <typeparamref name="T"/> does not match the type of the EXIF data</exception>
		public bool GetTagValue<T>(ushort tagID, out T result) {
			UInt16 dataType;
			UInt32 length;
			// length is the element count.
			byte[] vals = GetTagRawData(tagID, out dataType, out length);
			if (vals == null) {
				result = default(T);
				return false;
			}

			byte sizeof_T = GetSizeofExifDataType(dataType);

			// (T)(object) unboxes, so T must be exactly the stored type: a ushort value requested
			// as int throws InvalidCastException.
			switch (dataType) {
				case 1: // byte
					// A count of 1 returns a scalar; any other count returns an array such as
					// byte[] or ushort[].
					if (length == 1) {
						result = (T)(object)vals[0];
					} else {
						result = (T)(object)vals;
					}
					return true;
				case 2: // ascii
					string value = Encoding.ASCII.GetString(vals);
					// Anything from the first NUL character on is dropped.
					int firstZero = value.IndexOf(char.MinValue);
					if (firstZero != -1) {
						value = value.Substring(0, firstZero);
					}
					if (typeof(T) == typeof(DateTime)) {
						// ParseExact throws FormatException when the text does not match this
						// layout exactly.
						result = (T)(object)DateTime.ParseExact(value, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture);
					} else {
						result = (T)(object)value;
					}
					return true;
				case 3: // ushort
					if (length == 1) {
						result = (T)(object)ToUshort(vals);
					} else {
						result = (T)(object)BuildArray<ushort>(vals, sizeof_T, ToUshort);
					}
					return true;
				case 4: // uint
					if (length == 1) {
						result = (T)(object)ToUint(vals);
					} else {
						result = (T)(object)BuildArray<uint>(vals, sizeof_T, ToUint);
					}
					return true;
				case 5: // URational => ulong
					if (length == 1) {
						result = (T)(object)ToURational(vals);
					} else {
						result = (T)(object)BuildArray<double>(vals, sizeof_T, ToURational);
					}
					return true;
				case 6: // sbyte
					if (length == 1) {
						result = (T)(object)ToSByte(vals);
					} else {
						result = (T)(object)BuildArray<sbyte>(vals, sizeof_T, ToSByte);
					}
					return true;
				case 7: // undefined, bytes whose meaning depends on the tag
					if (length == 1) {
						result = (T)(object)vals[0];
					} else {
						result = (T)(object)vals;
					}
					return true;
				case 8: // short
					if (length == 1) {
						result = (T)(object)ToShort(vals);
					} else {
						result = (T)(object)BuildArray<short>(vals, sizeof_T, ToShort);
					}
					return true;
				case 9: // int
					if (length == 1) {
						result = (T)(object)ToInt(vals);
					} else {
						result = (T)(object)BuildArray<int>(vals, sizeof_T, ToInt);
					}
					return true;
				case 10: // SRational => long
					if (length == 1) {
						result = (T)(object)ToSRational(vals);
					} else {
						result = (T)(object)BuildArray<double>(vals, sizeof_T, ToSRational);
					}
					return true;
				case 11: // float (SEP)
					if (length == 1) {
						result = (T)(object)ToFloat(vals);
					} else {
						result = (T)(object)BuildArray<float>(vals, sizeof_T, ToFloat);
					}
					return true;
				case 12: // double (DEP)
					if (length == 1) {
						result = (T)(object)ToDouble(vals);
					} else {
						result = (T)(object)BuildArray<double>(vals, sizeof_T, ToDouble);
					}
					return true;
				default:
					throw new Exception(String.Format("Exif tag of type {0} was not expected. Unable to convert.", dataType));
			}
		}

		private byte[] GetTagRawData(ushort tagID, out UInt16 dataType, out UInt32 length) {
			// Returns null with zeroed outputs when the tag was not indexed or no stream is open.
			if (mStream == null || mReader == null || mTagInfo == null || !mTagInfo.ContainsKey(tagID)) {
				dataType = 0;
				length = 0;
				return null;
			}

			long pos = mTagInfo[tagID];

			mStream.Position = pos;
			// Re-reading the ID checks that the stored position still points at this tag's entry.
			ushort id = ReadUshort();
			if (id != tagID) {
				throw new Exception("Could not locate the specified EXIF tag");
			}
			dataType = ReadUshort();
			length = ReadUint();

			byte[] offset = ReadBytes(4);

			// Computed as long so that a large 32-bit count cannot overflow the product.
			long num_bytes = (long)length * GetSizeofExifDataType(dataType);
			// Values of up to 4 bytes sit inline in the entry's value field; larger ones are
			// stored elsewhere, e.g. three ushorts need 6 bytes and are read through the offset.
			if (num_bytes > 4) {
				ushort tiffOffset = ToUshort(offset);
				// Data that would run past the end of the file is rejected before seeking to it.
				if (tiffOffset + mTiffOffset + num_bytes > mStream.Length) {
					throw new Exception("EXIF tag data extends beyond the end of the image file");
				}
				return ReadBytes(tiffOffset, (int)num_bytes);
			}

			// A count of zero yields an empty array.
			Array.Resize(ref offset, (int)num_bytes); // Shorten the array of data in case it was longer - useful for numbers and ASCII data
			return offset;
		}

		/// <summary>
		/// Returns the length in bytes of a single element of the specified data type.
		/// </summary>
		/// <param name="dataType">The EXIF data type code</param>
		/// <returns>Length in bytes</returns>
		private byte GetSizeofExifDataType(UInt16 dataType) {
			// Unknown type codes throw here, so GetTagValue and GetTagRawData also throw for such
			// entries.
			switch (dataType) {
				case 1: // byte
				case 2: // ascii
				case 6: // sByte
				case 7: // undefined
					return 1;
				case 3: // ushort
				case 8: // short
					return 2;
				case 4: // uint (32-bits)
				case 9: // int (32-bits)
				case 11: // float (32-bits)
					return 4;
				case 5: // URational (64-bit)
				case 10: // SRational (64-bit)
				case 12: // double (64-bits)
					return 8;
				default:
					throw new Exception(String.Format("Unrecognized EXIF tag 0x{0}", dataType));
			}
		}

		/// <summary>
		/// Reads the Image File Directory and stores all of the found EXIF tags.
		/// </summary>
		private void ReadIFD() {
			if (mTagInfo == null) {
				mTagInfo = new Dictionary<ushort, long>();
			}
			// An IFD starts with its entry count, followed by 12-byte entries.
			ushort num_entries = ReadUshort();
			for (ushort k = 0; k < num_entries; k++) {
				ushort tag = ReadUshort();
				// Store the start of the entry, i.e. the position before its 2-byte ID.
				mTagInfo[tag] = mStream.Position - 2;
				// Skip the type (2), count (4) and value or offset (4) to reach the next entry.
				mReader.BaseStream.Seek(10, SeekOrigin.Current);
			}
		}

		#region IDisposable Members
		public void Dispose() {
			if (mReader != null) {
				mReader.Close();
			}
			if (mStream != null) {
				mStream.Close();
			}
		}
		#endregion
	}
}
