using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZaldeZo.Controls
{
	/// <summary>
	/// Represents a single tab in a set of elsalor tabs.
	/// </summary>
	public class ElsalorSingleTab : Control
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="ElsalorSingleTab"/> class.
		/// </summary>
		public ElsalorSingleTab()
        {
            this.InitializeComponent();
        }

        private TextureBrush normalBrush;
        private TextureBrush selectedBrush;
        private TextureBrush hoverBrush;

		/// <summary>
		/// Gets or sets the icon.
		/// </summary>
		public Bitmap Icon
        {
            get { return icon; }
            set
            {
                icon = value;
                this.UpdateSize();
                this.Invalidate();
            }
        }

        private bool selected;
        private bool hover;
        private Bitmap icon = null;

        private Size TextSize;
        private Size Available = new Size(100, 100); // Gets populated when drawing
        private int stackingPadding = 4;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool Selected
        {
            get { return selected; }
            set
            {
                selected = value;
                this.Invalidate();
            }
        }

        private void InitializeComponent()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			// Create brushes to paint the colored bars
			normalBrush = new TextureBrush(ImageResources.GetTabNormalMiddle());
			selectedBrush = new TextureBrush(ImageResources.GetTabSelectedMiddle());
			hoverBrush = new TextureBrush(ImageResources.GetTabHoverMiddle());
		}

		/// <summary>
		/// The OnPaintBackground override allows us to draw the control, using our three bitmaps, one of
		/// which gets tiled to fill the size of the control
		/// </summary>
		/// <param name="e">The <see cref="PaintEventArgs"/> instance containing the event data.</param>
		protected override void OnPaintBackground(PaintEventArgs e)
        {
			base.OnPaintBackground(e);

            // Painting is done here rather than in OnPaint; every piece is drawn left to right and
            // xPos carries the running x offset between pieces.
            int xPos = 0;

			// Use the correct images to draw based on the state of this control
			Bitmap leftImage = (hover && !selected) ? ImageResources.GetTabHoverLeft() : selected ? ImageResources.GetTabSelectedLeft() : ImageResources.GetTabNormalLeft();
			Bitmap middleImage = (hover && !selected) ? ImageResources.GetTabHoverMiddle() : selected ? ImageResources.GetTabSelectedMiddle() : ImageResources.GetTabNormalMiddle();
			Bitmap rightImage = (hover && !selected) ? ImageResources.GetTabHoverRight() : selected ? ImageResources.GetTabSelectedRight() : ImageResources.GetTabNormalRight();
			TextureBrush midBrush = (hover && !selected) ? hoverBrush : selected ? selectedBrush : normalBrush;

            e.Graphics.DrawImageUnscaled(leftImage, new Point(xPos, 0));

            // Advances by the selected right cap's width rather than the left image just drawn, so
            // the middle starts correctly only while all left and right cap images share one
            // width.
            xPos += ImageResources.GetTabSelectedRight().Width;

            if (icon != null)
            {
                // The icon slot is filled with the middle brush first so the transparent parts of
                // the icon show the tab's state background, not the control's back color.
                e.Graphics.FillRectangle(midBrush, new Rectangle(xPos, 0, icon.Width + stackingPadding, middleImage.Height));
                e.Graphics.DrawImageUnscaled(icon, new Point(xPos, (middleImage.Height - icon.Height) / 2));
                xPos += icon.Width + stackingPadding;
            }

            e.Graphics.FillRectangle(midBrush, new Rectangle(xPos, 0, TextSize.Width, middleImage.Height));
            // Unselected text is drawn at alpha 150 of the fore color, selected text fully opaque;
            // the vertical offset centres the measured text in the middle image height.
            using (SolidBrush textBrush = new SolidBrush(Color.FromArgb(selected ? 255 : 150, this.ForeColor)))
                e.Graphics.DrawString(this.Text, this.Font, textBrush, new PointF(xPos, (middleImage.Height - TextSize.Height) / 2));
            xPos += TextSize.Width;

            e.Graphics.DrawImageUnscaled(rightImage, new Point(xPos, 0));
            xPos += rightImage.Width;
            // Available records the width and height actually painted, but nothing in this class
            // reads it.
            Available.Width = xPos;
            Available.Height = middleImage.Height;
        }

		/// <summary>
		/// Measures the size of the text that needs to be drawn.
		/// </summary>
		private void MeasureText()
        {
            // Need to use TextRenderer instead of measuring the graphics directly
            TextSize = TextRenderer.MeasureText(this.Text, this.Font);
        }

		/// <summary>
		/// Updates the size to a size needed to draw the text.
		/// </summary>
		public void UpdateSize()
        {
            MeasureText();
            // The zero width and height are placeholders: SetBoundsCore below replaces them with
            // the measured size, so this call only forces the fixed size to be reapplied.
            this.SetBoundsCore(this.Location.X, this.Location.Y, 0, 0, BoundsSpecified.Size);
        }

		/// <summary>
		/// Sets the bounds core.
		/// </summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		/// <param name="specified">The specified.</param>
		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            // Fix the size of the control
            width = TextSize.Width + ImageResources.GetTabNormalRight().Width + ImageResources.GetTabNormalLeft().Width;
            if (icon != null)
            {
                width += icon.Width + stackingPadding;
            }
            // Height is always the left cap image height, whatever the dock style asks for.
            height = ImageResources.GetTabNormalLeft().Height;
            base.SetBoundsCore(x, y, width, height, specified);
        }

		/// <summary>
		/// Called when the mouse cursor hovers over this control.
		/// </summary>
		/// <param name="e">An <see cref="System.EventArgs" /> that contains the event data.</param>
		protected override void OnMouseEnter(EventArgs e)
        {
            // A selected tab never enters the hover state, so it keeps its hand-less cursor and
            // selected look.
            if (selected){
                return;
            }
            
            hover = true;
            this.Cursor = Cursors.Hand;
            this.Invalidate();
            base.OnMouseEnter(e);
        }

		/// <summary>
		/// Called when the mouse cursor leaves the bounds of this control.
		/// </summary>
		/// <param name="e">An <see cref="System.EventArgs" /> that contains the event data.</param>
		protected override void OnMouseLeave(EventArgs e)
        {
            // Hover is cleared unconditionally, so a tab that became selected while hovered also
            // drops the flag here.
            hover = false;
            this.Cursor = Cursors.Default;
            this.Invalidate();
            base.OnMouseLeave(e);
        }

		/// <summary>
		/// OnFontChanged override allows us to call UpdateSize
		/// </summary>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            // Size depends on the measured text, so a new font or text must remeasure and reapply
            // bounds.
            this.UpdateSize();
        }

		/// <summary>
		/// OnTextChanged override allows us to call UpdateSize
		/// </summary>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // Text is usually set before the font, so the tab is sized twice during creation; only
            // the last measurement counts.
            this.UpdateSize();
        }
    }
}
