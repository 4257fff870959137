using System;
using System.Drawing;

namespace ZaldeZo
{
	/// <summary>
	/// Lab (Luminance and Chromaticity) color structure. 
	/// http://www.easyrgb.com/math.php
	/// </summary>
	[Serializable]
    public partial class LabColor
    {
        private double _L;
        private double _A;
        private double _B;

        public LabColor(double l, double a, double b)
        {
            this._L = l;
            this._A = a;
            this._B = b;
        }
        /// <summary>
        /// The XYZ values of a D65 standard illumination observer
        /// </summary>
        public static readonly double[] D65 = new double[]
                                        {
                                            0.9505, 1.0000, 1.0890
                                        };
        /// <summary>
        /// Placeholder value with L 0 and a and b at -128, rather than a true zero colour.
        /// </summary>
        public static LabColor Empty = new LabColor(0, -128, -128);
        /// <summary>
        /// Gets the L value
        /// </summary>
        public double L
        {
            get { return this._L; }
        }
        internal void SetL(double value)
        {
            this._L = value;
        }
        /// <summary>
        /// Gets the a value
        /// </summary>
        public double A
        {
            get { return this._A; }
        }

        internal void SetA(double value)
        {
            this._A = value;
        }
        /// <summary>
        /// Gets the B value
        /// </summary>
        public double B
        {
            get { return this._B; }
        }
        internal void SetB(double value)
        {
            this._B = value;
        }
        /// <summary>
        /// Build a new LabColor from RGB color object
        /// </summary>
        public static LabColor FromRgb(byte r, byte g, byte b)
        {
            double red = r / 255.0,
                    green = g / 255.0,
                    blue = b / 255.0;
            // sRGB gamma expansion with the exponent 2.4, the inverse of the 1/2.4 in ToRgb.
            double linearRed = red > 0.04045 ? Math.Pow((red + 0.055) / 1.055, 2.4) : red / 12.92;
            double linearGreen = green > 0.04045 ? Math.Pow((green + 0.055) / 1.055, 2.4) : green / 12.92;
            double linearBlue = blue > 0.04045 ? Math.Pow((blue + 0.055) / 1.055, 2.4) : blue / 12.92;
            double X = linearRed * 0.4124 + linearGreen * 0.3576 + linearBlue * 0.1805;
            double Y = linearRed * 0.2126 + linearGreen * 0.7152 + linearBlue * 0.0722;
            double Z = linearRed * 0.0193 + linearGreen * 0.1192 + linearBlue * 0.9505;
            // White (255,255,255) gives Y near 1 and L near 100; black gives L 0.
            double L = 116.0 * Fxyz(Y / D65[1]) - 16;
            double A = 500.0 * (Fxyz(X / D65[0]) - Fxyz(Y / D65[1]));
            double B = 200.0 * (Fxyz(Y / D65[1]) - Fxyz(Z / D65[2]));
            return new LabColor(L, A, B);
        }
        /// <summary>
        /// Convert LabColor to RGB color
        /// </summary>
        public System.Drawing.Color ToRgb()
        {
            double delta = (6.0 / 29.0);
            double fy = (this.L + 16) / 116.0;
            double fx = fy + this.A / 500.0;
            double fz = fy - this.B / 200.0;
            // Below 6/29 the inverse uses the linear part of the curve so it stays continuous at
            // the threshold.
            double xr = fx > delta ? D65[0] * (fx * fx * fx) : (3 * delta * delta * (fx - 4.0 / 29.0) * D65[0]);
            double yr = fy > delta ? D65[1] * (fy * fy * fy) : (3 * delta * delta * (fy - 4.0 / 29.0) * D65[1]);
            double zr = fz > delta ? D65[2] * (fz * fz * fz) : (3 * delta * delta * (fz - 4.0 / 29.0) * D65[2]);
            double[] rgb = new double[3];
            rgb[0] = xr * 3.241 - yr * 1.5374 - zr * 0.4986;
            rgb[1] = -xr * 0.9692 + yr * 1.876 + zr * 0.0416;
            rgb[2] = xr * 0.0556 - yr * 0.204 + zr * 1.057;
            for (int n = 0; n < 3; n++)
            {
                rgb[n] = rgb[n] <= 0.0031308 ?
                          12.92 * rgb[n] : 1.055 * Math.Pow(rgb[n], 1.0 / 2.4) - 0.055;
            }
            // Each channel is clamped to 0..255 before the byte cast, because Lab values outside
            // the RGB gamut give negative results or results over 1.
            return Color.FromArgb(255, (byte)Math.Max(Math.Min(rgb[0] * 255, 255), 0),
                                                  (byte)Math.Max(Math.Min(rgb[1] * 255, 255), 0),
                                                  (byte)Math.Max(Math.Min(rgb[2] * 255, 255), 0));
        }
        /// <summary>
        /// Build a new LabColor from LabColor object
        /// </summary>
        public static LabColor FromLab(LabColor labColor)
        {
            return new LabColor(labColor.L, labColor.A, labColor.B);
        }
        /// <summary>
        /// Build a new LabColor from values
        /// </summary>
        public static LabColor FromLab(double l, double a, double b)
        {
            return new LabColor(l, a, b);
        }
        /// <summary>
        /// Build a new LabColor from RGB integer
        /// </summary>
        public static LabColor FromRgb(int rgb)
        {
            // Red is in bits 16 to 23 and blue in the lowest byte, as in Color.ToArgb.
            byte red = (byte)((rgb >> 16) & 0xff);
            byte green = (byte)((rgb >> 8) & 0xff);
            byte blue = (byte)(rgb & 0xff);
            return LabColor.FromRgb(red, green, blue);
        }
        /// <summary>
        /// Build a new LabColor from ExtendedColor object
        /// </summary>
        public static LabColor FromExtendedColor(ExtendedColor color)
        {
            return LabColor.FromRgb(color.Red, color.Green, color.Blue);
        }
        /// <summary>
        /// Compute distance between two colors
        /// </summary>
        public double ComputeDistance(LabColor color)
        {
            double L = this.L - color.L;
            double A = this.A - color.A;
            double B = this.B - color.B;
            // Plain Euclidean distance in Lab (CIE76); for example, L values 50 and 53 with equal
            // a and b give 3.
            return Math.Sqrt(L * L + A * A + B * B);
        }
        private static double Fxyz(double t)
        {
            // Above 0.008856 a cube root is used, below it the linear part: 7.787t + 16/116.
            return ((t > 0.008856) ? Math.Pow(t, (1.0 / 3.0)) : (7.787 * t + 16.0 / 116.0));
        }
        public static LabColor FromString(string colorString)
        {
	        // Reads the "L|A|B" format made by ToString; both use the current culture, so a string
	        // must be read with the culture that wrote it.
	        string[] split = colorString.Split('|');

	        return new LabColor(double.Parse(split[0]),
								double.Parse(split[1]),
								double.Parse(split[2]));
        }
        public override string ToString()
        {
			return L.ToString() + "|" +
					A.ToString() + "|" +
					B.ToString();
        }

		/// <summary>
		/// Values are compared exactly; GetHashCode is not overridden to match.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is LabColor)
			{
				LabColor other = (obj as LabColor);

				if (L == other.L && A == other.A && B == other.B)
					return true;

				return false;
			}

			return base.Equals(obj);
		}
    }
}
