using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using ZaldeZo;

internal sealed partial class LazyPhoto : IPhoto, IReleasable, IDisposable
{
	private string photo_path;

	private PixelBuffer pixelBuffer;

	private Bitmap managed_bitmap;

	private LazyPhoto thumbnail;

	private Size thumbnailSize;

	private bool sizeLoaded;

	private Size actualSize;

	private PixelCacheFlusher cacheFlusher;

	private FileStream stream;

	private string key;

	private int protectionCount;

	private bool releasePending;

	private bool disposed;

	private EventHandler disposedHandlers;

	/// <summary>
	/// Why the file last failed to load. RawImage then returns null, while Thumbnail, Clone and
	/// the pixel calls throw this.
	/// </summary>
	private Exception loadError;

	/// <summary>
	/// Without a size, the thumbnail that colour statistics read is the smallest thumbnail size.
	/// </summary>
	public LazyPhoto(Bitmap bitmap) : this(bitmap, new Size((int)ThumbnailSize.VeryLow, (int)ThumbnailSize.VeryLow))
	{
	}

	public LazyPhoto(string path) : this(path, new Size((int)ThumbnailSize.VeryLow, (int)ThumbnailSize.VeryLow))
	{
	}

	public LazyPhoto(Bitmap bitmap, Size thumbnailSize)
	{
		this.thumbnailSize = thumbnailSize;
		this.managed_bitmap = bitmap;
		this.actualSize = bitmap.Size;
	}

	public LazyPhoto(string path, Size thumbnailSize)
	{
		this.thumbnailSize = thumbnailSize;
		this.key = path;
		this.photo_path = path;
	}

	public void AddDisposed(EventHandler handler)
	{
		EventHandler value;
		EventHandler eventHandler = this.disposedHandlers;
		do
		{
			value = eventHandler;
			EventHandler updated = (EventHandler)Delegate.Combine(value, handler);
			// This lock-free compare-exchange loop retries until no other thread has changed the
			// handler list between the read and the swap.
			eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.disposedHandlers, updated, value);
		}
		while (eventHandler != value);
	}

	public void RemoveDisposed(EventHandler handler)
	{
		EventHandler value;
		EventHandler eventHandler = this.disposedHandlers;
		do
		{
			value = eventHandler;
			EventHandler updated = (EventHandler)Delegate.Remove(value, handler);
			eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.disposedHandlers, updated, value);
		}
		while (eventHandler != value);
	}

	protected void OnDisposed(object sender, EventArgs e)
	{
		if (this.disposedHandlers != null)
		{
			this.disposedHandlers(sender, e);
		}
	}

	public unsafe ExtendedColor GetPixelColor(Point point)
	{
		byte* ptr = this.GetPixelBuffer().GetPixelPointer(point.X, point.Y);
		// The buffer stores bytes in B, G, R, A order, so the offsets are read in reverse.
		return ExtendedColor.FromArgb(*(ptr + 3), *(ptr + 2), *(ptr + 1), *ptr);
	}

	public void SetPixel(int x, int y, byte alpha, byte red, byte green, byte blue)
	{
		this.GetPixelBuffer().SetPixel(x, y, alpha, red, green, blue);
	}

	public IPhoto Clone(Size newSize)
	{
		LazyPhoto result;
		// Loading and resizing happen under the lock so that a concurrent release cannot dispose
		// the source bitmap mid-resize.
		lock (this)
		{
			this.LoadBitmap();
			if (this.managed_bitmap == null) throw this.loadError;
			Bitmap bitmap = this.ResizeBitmap(this.managed_bitmap, newSize.Width, newSize.Height);
			result = new LazyPhoto(bitmap);
		}
		return result;
	}

	public Size Size
	{
		get
		{
			// Once the file has been read, the size stays valid even after the bitmap is released.
			if (this.sizeLoaded)
			{
				return this.actualSize;
			}
			if (this.photo_path != null)
			{
				this.LoadBitmap();
			}
			return this.actualSize;
		}
	}

	public Bitmap RawImage
	{
		get
		{
			Bitmap bitmap;
			lock (this)
			{
				// The buffer is unlocked before the bitmap is handed out, because a bitmap with
				// locked bits cannot be drawn.
				if (this.pixelBuffer != null)
				{
					this.pixelBuffer.Unlock();
				}
				this.LoadBitmap();
				if (this.cacheFlusher != null)
				{
					this.cacheFlusher.Flush();
				}
				bitmap = this.managed_bitmap;
			}
			return bitmap;
		}
	}

	public IPhoto Thumbnail
	{
		get
		{
			lock (this)
			{
				if (this.thumbnail == null)
				{
					this.LoadBitmap();
					if (this.managed_bitmap == null) throw this.loadError;
					Bitmap resized = this.ResizeBitmap(this.managed_bitmap, this.thumbnailSize.Width, this.thumbnailSize.Height);
					this.thumbnail = new LazyPhoto(resized);
					// When the thumbnail is disposed, the cached reference is cleared so that the
					// next access rebuilds it.
					this.thumbnail.AddDisposed(new EventHandler(this.OnThumbnailDisposed));
				}
			}
			return this.thumbnail;
		}
	}

	private void OnThumbnailDisposed(object sender, EventArgs e)
	{
		this.thumbnail = null;
	}

	public string ImagePath
	{
		get
		{
			return this.photo_path;
		}
	}

	public string Key
	{
		get
		{
			if (string.IsNullOrEmpty(this.photo_path))
			{
				// A photo with no file has no path to use as a key, so its key comes from the
				// bitmap instance.
				return this.managed_bitmap.GetHashCode().ToString();
			}
			return this.key;
		}
	}

	public unsafe byte* GetPixelPointer(int x, int y)
	{
		return this.GetPixelBuffer().GetPixelPointer(x, y);
	}

	public void EnterProtectedMode()
	{
		lock (this)
		{
			this.protectionCount++;
		}
	}

	public void ExitProtectedMode(bool release)
	{
		lock (this)
		{
			this.protectionCount--;
			// The photo is released only when the outermost protection ends. A release that was
			// requested while protected is applied at that point.
			if (this.protectionCount == 0)
			{
				this.ReleaseCore(release || this.releasePending);
			}
		}
	}

	public void Dispose()
	{
		this.ReleaseCore(true);
	}

	private void ReleaseCore(bool release)
	{
		lock (this)
		{
			if (this.IsDisposed)
			{
				return;
			}
			bool hasPath = !string.IsNullOrEmpty(this.photo_path);
			// A photo without a file cannot be reloaded, so a plain Release only unlocks its
			// pixels and keeps the bitmap.
			if (!hasPath && !release)
			{
				if (this.pixelBuffer != null)
				{
					this.pixelBuffer.Unlock();
				}
				return;
			}
			if (this.protectionCount > 0)
			{
				// A release that arrives while the photo is protected is deferred until
				// ExitProtectedMode brings the count to zero.
				this.releasePending = true;
				return;
			}
			if (this.pixelBuffer != null)
			{
				this.pixelBuffer.Dispose();
				this.pixelBuffer = null;
			}
			if (this.managed_bitmap != null)
			{
				this.managed_bitmap.Dispose();
				this.managed_bitmap = null;
			}
			if (this.stream != null)
			{
				this.stream.Dispose();
				this.stream = null;
			}
			if (this.thumbnail != null)
			{
				this.thumbnail.Dispose();
				this.thumbnail = null;
			}
			this.releasePending = false;
			this.disposed = true;
			// Subscribers, such as an owning photo holding this object as its thumbnail, are
			// notified while the lock is still held.
			this.OnDisposed(this, EventArgs.Empty);
		}
	}

	public void Release()
	{
		this.ReleaseCore(false);
	}

	private PixelBuffer GetPixelBuffer()
	{
		PixelBuffer result;
		lock (this)
		{
			if (this.cacheFlusher != null)
			{
				this.cacheFlusher.Flush();
			}
			if (this.pixelBuffer == null)
			{
				this.LoadBitmap();
				if (this.managed_bitmap != null)
				{
					this.pixelBuffer = new PixelBuffer(this.managed_bitmap, new Rectangle(0, 0, this.managed_bitmap.Width, this.managed_bitmap.Height), true);
				}
				else throw this.loadError;
			}
			if (!this.pixelBuffer.IsLocked())
			{
				this.pixelBuffer.Lock();
			}
			result = this.pixelBuffer;
		}
		return result;
	}

	private void LoadBitmap()
	{
		if (this.managed_bitmap == null)
		{
			try
			{
				// The stream is kept open as a field because GDI+ needs the source stream for the
				// bitmap's whole lifetime. It is closed only together with the bitmap.
				this.stream = new FileStream(this.photo_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				this.managed_bitmap = (Image.FromStream(this.stream, false, false) as Bitmap);
				this.actualSize = this.managed_bitmap.Size;
				this.sizeLoaded = true;
				// Reloading after a release makes the photo usable again.
				this.disposed = false;
				if (this.cacheFlusher != null)
				{
					this.cacheFlusher.Flush();
				}
			}
			catch (Exception e)
			{
				this.loadError = e;
				if (this.stream != null)
				{
					this.stream.Dispose();
					this.stream = null;
				}
				if (this.managed_bitmap != null)
				{
					this.managed_bitmap.Dispose();
					this.managed_bitmap = null;
				}
			}
		}
	}

	private Bitmap ResizeBitmap(Bitmap source, int width, int height)
	{
		// The larger ratio is used as the scale. For a 400x300 source resized to 100x100, the
		// ratios are 0.25 and 0.333, so the scale is 0.333 and Bicubic interpolation is used.
		float scale = Math.Max((float)width / (float)source.Width, (float)height / (float)source.Height);
		// Only a request for the source's own size is answered with a plain copy.
		if (width == source.Width && height == source.Height)
		{
			return source.Clone() as Bitmap;
		}
		Bitmap resized = new Bitmap(width, height);
		using (Graphics graphics = Graphics.FromImage(resized))
		{
			// Stronger downscaling gets higher-quality interpolation to limit aliasing.
			if (scale < 0.25f)
			{
				graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
				graphics.CompositingMode = CompositingMode.SourceCopy;
				graphics.CompositingQuality = CompositingQuality.HighQuality;
				graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
			}
			else if (scale < 0.5f)
			{
				graphics.InterpolationMode = InterpolationMode.Bicubic;
			}
			else if (scale < 1f)
			{
				graphics.InterpolationMode = InterpolationMode.Bilinear;
			}
			int angle = PhotoInfo.GetRotationAngle(this);
			// The rotation is applied about the centre of the target, so the image stays in frame.
			if (angle > 0)
			{
				graphics.TranslateTransform(resized.Width / 2f, resized.Height / 2f);
				graphics.RotateTransform(angle);
				graphics.TranslateTransform(-resized.Width / 2f, -resized.Height / 2f);
			}
			Rectangle destination = new Rectangle(0, 0, width, height);
			int side = Math.Min(source.Width, source.Height);
			// The source is cropped to a centred square. For 400x300 that is 300x300 at (50,0), so
			// non-square sources are not stretched.
			Rectangle crop = new Rectangle((source.Width - side) / 2, (source.Height - side) / 2, side, side);
			graphics.DrawImage(source, destination, crop, GraphicsUnit.Pixel);
		}
		return resized;
	}

	public bool IsDisposed
	{
		get
		{
			bool result;
			lock (this)
			{
				result = this.disposed;
			}
			return result;
		}
	}
}
