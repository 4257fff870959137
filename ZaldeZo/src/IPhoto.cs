/*
 * Describes a photo with pixel access by pointer, by colour and by setter, a size and a resized
 * clone, a backing bitmap, a path, a thumbnail, a key, and a protected mode that is entered and
 * exited.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ZaldeZo
{
	public interface IPhoto: IReleasable, IDisposable
	{
		unsafe byte* GetPixelPointer(int x, int y);
		void SetPixel(int x, int y, byte alpha, byte red, byte green, byte blue);
		ExtendedColor GetPixelColor(Point point);

		Size Size { get; }
		IPhoto Clone(Size newSize);
		Bitmap RawImage { get; }
		string ImagePath { get; }
		IPhoto Thumbnail { get; }

		void EnterProtectedMode();
		void ExitProtectedMode(bool forceDispose);

		string Key { get; }

		bool IsDisposed { get; }
	}
}
