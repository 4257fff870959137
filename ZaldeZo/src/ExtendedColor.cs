using System;

namespace ZaldeZo
{
	[Serializable]
	public partial class ExtendedColor
	{
		private byte _ExtA;
		private byte _ExtR;
		private byte _ExtG;
		private byte _ExtB;

		public ExtendedColor(byte a, byte r, byte g, byte b)
		{
			_ExtA = a;
			_ExtR = r;
			_ExtG = g;
			_ExtB = b;
		}

		/// <summary>
		/// Gets the empty color.
		/// </summary>
		public static ExtendedColor Empty = new ExtendedColor(0, 0, 0, 0);

		/// <summary>
		/// Get the Alpha channel value.
		/// </summary>
		public byte Alpha { get { return _ExtA; } }
		/// <summary>
		/// Gets the Red channel value.
		/// </summary>
		public byte Red { get { return _ExtR; } }
		/// <summary>
		/// Gets the Green channel value.
		/// </summary>
		public byte Green { get { return _ExtG; } }
		/// <summary>
		/// Gets the Blue channel value.
		/// </summary>
		public byte Blue { get { return _ExtB; } }

		internal void SetAlpha(byte val) { _ExtA = val; }
		internal void SetRed(byte val) { _ExtR = val; }
		internal void SetGreen(byte val) { _ExtG = val; }
		internal void SetBlue(byte val) { _ExtB = val; }

		/// <overloads>Creates an <see cref="ExtendedColor"/> structure that has the specified RGB values.</overloads>
		/// <summary>
		/// Creates an <see cref="ExtendedColor"/> structure that has the specified RGB values.
		/// </summary>
		/// <remarks>The alpha value is set to zero. No "checks" are made to ensure that an adequately contrasting color is provided.</remarks>
		public static ExtendedColor FromArgb(byte r, byte g, byte b) {
			// With zero alpha, ToArgb of the result has its top byte clear.
			const byte a = 0;

			return FromArgb(a, r, g, b);
		}

		/// <summary>
		/// Creates an <see cref="ExtendedColor"/> structure that has the specified RGB values.
		/// </summary>
		/// <remarks>No "checks" are made to ensure that an adequately contrasting color is provided.</remarks>
		public static ExtendedColor FromArgb(byte a, byte r, byte g, byte b) {
			return new ExtendedColor(a, r, g, b);
		}

		/// <summary>
		/// Creates an <see cref="ExtendedColor"/> structure that has the specified RGB values.
		/// </summary>
		/// <param name="argb">Packed 8-bit structure according to A8R8G8B8</param>
		public static ExtendedColor FromArgb(int argb) {
			// Masking after the shift discards sign extension, e.g. bit pattern 0x80FF4020 gives
			// a=0x80, r=0xFF, g=0x40, b=0x20.
			byte a = (byte)((argb >> 24) & 0xFF);
			byte r = (byte)((argb >> 16) & 0xFF);
			byte g = (byte)((argb >> 8) & 0xFF);
			byte b = (byte)((argb >> 0) & 0xFF);

			return new ExtendedColor(a, r, g, b);
		}

		/// <summary>
		/// Returns a 32-bit packed and aligned color structure.
		/// </summary>
		/// <returns>32-bit color structure according to A8R8G8B8</returns>
		public int ToArgb() {
			// An alpha of 128 or more sets the sign bit, so the result is negative.
			return ((Alpha << 24) | (Red << 16) | (Green << 8) | Blue);
		}

		/// <summary>
		/// Returns the grey-level equivalent of this color.
		/// </summary>
		/// <returns>Returns the integer of the color as if represented with no hue (i.e. grey) using the CIE Y (luminance) equation.</returns>
		public int ToGreyscale() {
			// The weights sum to 1, so the result stays within 0 to 255. The cast truncates, e.g.
			// pure red gives 76.245, returned as 76.
			return (int)((0.299 * Red) + (0.587 * Green) + (0.114 * Blue));
		}

		/// <summary>
		/// Computes the RGB distance between this instance and another color using standard 8-bit per channel (without alpha, aka 24-bit color) RGB.
		/// </summary>
		/// <param name="color">A color to compare to this instance</param>
		/// <returns>Returns the Euclidean distance between this instance and another color</returns>
		public double ComputeDistance(ExtendedColor color) {
			// Alpha is ignored. Distances range from 0 to about 441.67, the distance from black to
			// white.
			int pR = Red - color.Red;
			int pG = Green - color.Green;
			int pB = Blue - color.Blue;
			return Math.Sqrt((pR * pR) + (pG * pG) + (pB * pB));
		}

		/// <summary>
		/// Retrieves a hash value for the packed color structure.
		/// </summary>
		/// <returns>The 32-bit integer packed ARGB color</returns>
		public override int GetHashCode() {
			// Colours with equal ARGB values, including alpha, share a hash.
			return this.ToArgb();
		}
	}
}
