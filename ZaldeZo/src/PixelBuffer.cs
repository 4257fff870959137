using System;
using System.Drawing;
using System.Drawing.Imaging;

/// <summary>
/// Direct access to the pixels of an area of a bitmap, locked as 32bpp ARGB. Each pixel takes
/// four bytes in memory in B, G, R, A order. The bitmap cannot be drawn while its bits are
/// locked, so callers unlock the buffer before handing the bitmap out and lock it again on the
/// next pixel access.
/// </summary>
internal sealed class PixelBuffer : IDisposable
{
	private const int BytesPerPixel = 4;

	private Bitmap bitmap;

	private Rectangle area;

	private BitmapData data;

	public PixelBuffer(Bitmap bitmap, Rectangle area, bool lockNow)
	{
		this.bitmap = bitmap;
		this.area = area;
		if (lockNow)
		{
			this.Lock();
		}
	}

	public bool IsLocked()
	{
		return this.data != null;
	}

	public void Lock()
	{
		lock (this)
		{
			if (this.data == null)
			{
				// ReadWrite with an explicit format: GDI+ converts other formats to 32bpp ARGB here
				// and writes the changes back on UnlockBits.
				this.data = this.bitmap.LockBits(this.area, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			}
		}
	}

	public void Unlock()
	{
		lock (this)
		{
			if (this.data != null)
			{
				this.bitmap.UnlockBits(this.data);
				this.data = null;
			}
		}
	}

	/// <summary>
	/// Points to the blue byte of the pixel; x and y are bitmap coordinates inside the area. The
	/// pointer is only valid while the buffer stays locked.
	/// </summary>
	public unsafe byte* GetPixelPointer(int x, int y)
	{
		if (this.data == null)
		{
			this.Lock();
		}
		byte* row = (byte*)this.data.Scan0.ToPointer() + (y - this.area.Top) * this.data.Stride;
		return row + (x - this.area.Left) * BytesPerPixel;
	}

	public unsafe void SetPixel(int x, int y, byte alpha, byte red, byte green, byte blue)
	{
		byte* ptr = this.GetPixelPointer(x, y);
		*ptr = blue;
		*(ptr + 1) = green;
		*(ptr + 2) = red;
		*(ptr + 3) = alpha;
	}

	/// <summary>
	/// Writes the pixels back by unlocking; the bitmap itself belongs to the caller and is not
	/// disposed.
	/// </summary>
	public void Dispose()
	{
		this.Unlock();
	}
}
