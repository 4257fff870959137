/*
 * Shows one image that the user pans with the left mouse button and zooms with the wheel. The
 * drawn scale is zoom times fit: fit is set when Image is assigned, and zoom is clamped by the
 * zoom properties. visibleAreaStart is the image's screen offset; OnPaint clamps it and then draws
 * through a scale-and-translate transform. VisibleArea maps that offset back to image pixels. When
 * there is no Image, InitialImage is drawn centred at its natural size.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZaldeZo
{
	public class ZoomPictureBox : UserControl
	{
		public event EventHandler VisibleAreaChanged;

		protected virtual void OnVisibleAreaChanged(object sender, EventArgs e)
		{
			if (VisibleAreaChanged != null)
				VisibleAreaChanged(sender, e);
		}

		public event EventHandler ZoomChanged;

		protected virtual void OnZoomChanged(object sender, EventArgs e)
		{
			if (ZoomChanged != null)
				ZoomChanged(sender, e);
		}

		[Category("Appearance"),
		Description("The initial image to be displayed")]
		public Image InitialImage
		{
			get { return initialImage; }
			set
			{
				initialImage = value;
				Invalidate();
			}
		}

		[Category("Appearance"),
		Description("The image to be displayed")]
		public Image Image
		{
			get { return image; }
			set
			{
				image = value;
				if (image != null)
				{
					// At Zoom 1 the image's shorter side matches the control's shorter side: a
					// 400x300 control and an 800x600 image give 300/600 = 0.5. Resizing the
					// control does not recompute this.
					fit = Math.Min(Width,Height)/(float)Math.Min(image.Width, image.Height);
					// The long side over the short side, so never below 1: 800/600 gives 1.333.
					actualMinimumZoom = Math.Max(image.Width / (float)image.Height, image.Height / (float)image.Width);
				}
				visibleAreaStart = Point.Empty;
			    Cursor = Cursors.SizeAll;
				Invalidate();
			}
		}

		[Category("Appearance"),
		Description("The zoom factor. Less than 1 to reduce. More than 1 to magnify.")]
		public float Zoom
		{
			get { return zoom; }
			set {
				float old = zoom;
				// The ActualMinimumZoom floor is applied last, so it wins even over MaximumZoom: a
				// value of 0.5 with a floor of 1.333 becomes 1.333.
				zoom = Math.Max(Math.Min(Math.Max(value, minimumZoom), maximumZoom), ActualMinimumZoom);
				if (zoom.CompareTo(old) != 0)
				{
					Invalidate();
					OnZoomChanged(this, EventArgs.Empty);
				}
			}
		}

		[Category("Appearance"),
		Description("The maximum zoom.")]
		public float MaximumZoom
		{
			get { return maximumZoom; }
			set
			{
				maximumZoom = Math.Min(Math.Max(value, minimumZoom), 10f);
				Invalidate();
			}
		}

		[Category("Appearance"),
		Description("The minimum zoom.")]
		public float MinimumZoom
		{
			get { return minimumZoom; }
			set
			{
				minimumZoom = Math.Min(Math.Max(value,0f),maximumZoom);
				Invalidate();
			}
		}

		[Category("Appearance"),
		Description("The zoom steps.")]
		public float ZoomSteps
		{
			get { return zoomSteps; }
			set
			{
				zoomSteps = Math.Min(Math.Max(value, 0.01f), 1f);
				Invalidate();
			}
		}

		[Category("Appearance"),
		Description("The interpolation mode used to smooth the drawing")]
		public InterpolationMode InterpolationMode
		{
			get { return interpolationMode; }
			set { interpolationMode = value; }
		}

		public ZoomPictureBox()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

			Cursor = Cursors.SizeAll;
			MouseMove += (sender, e) =>{
				if (e.Button == MouseButtons.Left)
				{
					// The offset at press plus the mouse travel: offset (-50,-20), press at
					// (100,100) and pointer at (130,90) give (-20,-30). OnPaint clamps the result.
					visibleAreaStart = new Point(dragStartOffset.X + (e.Location.X - dragStart.X), dragStartOffset.Y + (e.Location.Y - dragStart.Y));
					OnVisibleAreaChanged(this, EventArgs.Empty);
					Invalidate();
				}
			};
			MouseDown += (sender, e) =>{
				if (e.Button == MouseButtons.Left)
				{
					dragStart = e.Location;
					dragStartOffset = visibleAreaStart;
				}
			};
			MouseWheel += (sender, e) =>{
				// The offset is left untouched, so zoom pivots on the image's screen offset and
				// not on the cursor. The event fires even when clamping leaves zoom unchanged.
				Zoom += e.Delta > 0 ? +zoomSteps : -zoomSteps;
				OnVisibleAreaChanged(this, EventArgs.Empty);
			};
		}

		public Rectangle VisibleArea
		{
			get
			{
				float z = zoom * fit;
				// With z = 1, an offset of (-100,-40) and a 400x300 control, this gives
				// (100,40,400,300). Only OnPaint clamps the offset, so after a drag and before a
				// repaint the offset can be out of range.
				return
					new Rectangle((int) (-(visibleAreaStart.X/z)), (int) (-(visibleAreaStart.Y/z)), (int) (Width/z), (int) (Height/z));
			}
		}

		public float ActualMinimumZoom
		{
			get { return actualMinimumZoom; }
		}

		public void Fit(ZoomBoxFitType fitType)
		{
			if (image == null)
				return;
			switch (fitType)
			{
				case ZoomBoxFitType.None:
					Zoom = 1f;
					break;
				case ZoomBoxFitType.Fill:
					visibleAreaStart = new Point((Width - image.Width)/2, (Height - image.Height)/2);
					Zoom = 1f;
					break;
				case ZoomBoxFitType.Fit:
					// This is the same value as ActualMinimumZoom: an 800x600 image in a 400x300
					// control gives a scale of 0.5 x 1.333 and is drawn at 533x400.
					Zoom = Math.Max(image.Width / (float)image.Height, image.Height / (float)image.Width);
					break;
			}
		}

		/// <summary>
		/// Left empty so the background is drawn only inside OnPaint.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (image == null && initialImage == null)
			{
				base.OnPaintBackground(e);
			}
			else if (image == null && initialImage != null)
			{
				base.OnPaintBackground(e);
				e.Graphics.InterpolationMode = interpolationMode;
				Rectangle r = new Rectangle((Width - initialImage.Width)/2, (Height - initialImage.Height)/2, initialImage.Width, initialImage.Height);
				e.Graphics.DrawImage(initialImage, r, new Rectangle(0, 0, initialImage.Width, initialImage.Height), GraphicsUnit.Pixel);
				Cursor = Cursors.Hand;
				base.OnPaint(e);
			}
			else
			{
				float z = zoom * fit;
				float targetW = image.Width * z;
				float targetH = image.Height * z;
				// A larger image is kept within [size - target, 0] so no gap shows; for a smaller
				// one, half the spare room wins and centres it. With a width of 400, a target of
				// 533 allows -133 to 0, and a target of 300 gives 50.
				visibleAreaStart = new Point(Math.Max(Math.Min(visibleAreaStart.X, 0), (int) ((Width - targetW)/(Width > targetW ? 2 : 1))), Math.Max(Math.Min(visibleAreaStart.Y, 0), (int) ((Height - targetH)/(Height > targetH ? 2 : 1))));
				base.OnPaintBackground(e);
				Matrix m = new Matrix(z, 0, 0, z, 0, 0);
				// Translate is prepended, so a point p is drawn at p*z + visibleAreaStart.
				m.Translate(visibleAreaStart.X/z, visibleAreaStart.Y/z);
				e.Graphics.Transform = m;
				m.Dispose();
				e.Graphics.InterpolationMode = interpolationMode;
				e.Graphics.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
				// Paint handlers then draw over the image with the zoom transform still set.
				base.OnPaint(e);
			}
		}

		private Point visibleAreaStart;
		private Point dragStart, dragStartOffset;
		private float zoom = 1f;
		private float fit;
		private Image initialImage, image;
		private float maximumZoom = 4f, minimumZoom = 0.25f, zoomSteps = 0.25f;
		private InterpolationMode interpolationMode = InterpolationMode.High;
		private float actualMinimumZoom = 0.25f;
	}
}
