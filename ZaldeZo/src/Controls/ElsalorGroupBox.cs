/*
 * Draws a framed panel whose corners and edges are cut from one frame image, with a caption label
 * and an optional check box in the header band. The corners are copied image regions. The edges
 * are filled with texture brushes made from single-pixel strips of that image. Because the control
 * can grow, OnResize shifts the bottom and right brushes so their texture stays aligned with edges
 * that move. The caption text is stored in the label.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ZaldeZo.Controls
{
    public class ElsalorGroupBox : ScrollableControl
    {
        /// <summary>
        /// Frame image from ImageResources; this control owns it and disposes it in Dispose.
        /// </summary>
        private Image m_TopLeftSample;
        private Point m_TopLeftCenter;
        private TextureBrush m_TopBorderBrush;
        private TextureBrush m_BottomBorderBrush;
        private TextureBrush m_LeftBorderBrush;
        private TextureBrush m_RightBorderBrush;
        private Label m_Label;
        private CheckBox m_CheckBox;

        /// <summary>
        /// Starts true, so SetupControl always creates m_CheckBox and the ShowCheckBox setter can
        /// use it.
        /// </summary>
        private bool m_ShowCheckBox = true;

        [System.ComponentModel.DefaultValue(true)]
        public bool ShowCheckBox
        {
            get
            {
                return m_ShowCheckBox;
            }
            set
            {
                // The early return keeps the label from being shifted twice when the same value is
                // set again.
                if (m_ShowCheckBox == value)
                {
                    return; // Do nothing.
                }
                m_ShowCheckBox = value;
                m_CheckBox.Visible = value;
                // Shifts the label by a fixed 20 px to make or reclaim room for the check box,
                // regardless of the check box's actual width.
                if (m_ShowCheckBox)
                {
                    m_Label.Location = new Point(m_Label.Location.X + 20, m_Label.Location.Y);
                }
                else
                {
                    m_Label.Location = new Point(m_Label.Location.X - 20, m_Label.Location.Y);
                }
            }
        }

        /// <summary>
        /// The caption is read from and written to the label.
        /// </summary>
        public override string Text
        {
            get
            {
                return m_Label.Text;
            }
            set
            {
                m_Label.Text = value;
            }
        }

        public ElsalorGroupBox()
        {
            SetupControl();
        }

        private void SetupControl()
        {
            // User painting with double buffering and a full repaint on resize, so
            // OnPaintBackground redraws the whole frame after every size change.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            // Paint top left image.
            m_TopLeftSample = ImageResources.GetGroupBoxFrame();
            // Split point in the frame image: 7 px is the side and bottom border thickness, and 44
            // px is the header height used for the top corners, the top edge and label centering.
            m_TopLeftCenter = new Point(7, 44);
            // To generate the pixel, we use the image as a background while scrolling it to the
            // specific location in small parts.
            m_TopBorderBrush = new TextureBrush(m_TopLeftSample, new Rectangle(m_TopLeftCenter.X, 0, 1, m_TopLeftCenter.Y));
            // The left brush is one 7-px-wide row at y=44, tiled down the left edge. Like the top
            // brush, it is drawn starting from the origin, so it needs no offset.
            m_LeftBorderBrush = new TextureBrush(m_TopLeftSample, new Rectangle(0, m_TopLeftCenter.Y, m_TopLeftCenter.X, 1));

            // The bottom and right brushes take the image strip from the split point to the
            // image's far edge. A texture brush tiles from the graphics origin, so OnResize
            // translates these two to the control's current bottom and right.
            m_BottomBorderBrush = new TextureBrush(m_TopLeftSample, new Rectangle(m_TopLeftCenter.X, m_TopLeftCenter.Y, 1, m_TopLeftSample.Height - m_TopLeftCenter.Y));
            m_RightBorderBrush = new TextureBrush(m_TopLeftSample, new Rectangle(m_TopLeftCenter.X, m_TopLeftCenter.Y, m_TopLeftSample.Width - m_TopLeftCenter.X, 1));

            // CheckBox
            if (ShowCheckBox)
            {
                m_CheckBox = new CheckBox();
                m_CheckBox.BackColor = Color.Transparent;
                m_CheckBox.Text = string.Empty;
                m_CheckBox.AutoSize = true;
                m_CheckBox.Location = new Point(10, 14);
                this.Controls.Add(m_CheckBox);
            }

            // Label
            m_Label = new Label();
            m_Label.Font = new Font(this.Font.FontFamily, 12, FontStyle.Regular);
            m_Label.BackColor = Color.Transparent;
            m_Label.AutoSize = true;
            m_Label.Text = this.Text;
            // Placed after the check box and centered vertically in the 44-px header; for example,
            // a 20-px-tall label gets y=12.
            m_Label.Location = new Point((m_CheckBox != null) ? m_CheckBox.Right : 10, (m_TopLeftCenter.Y - m_Label.Height) / 2);
            this.Controls.Add(m_Label);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Paints over the base background. The bottom corners and bottom edge use the 7-px
            // side thickness as their height, and the white center and the edges span the client
            // size minus the image size.
            base.OnPaintBackground(e);


            // Paint top left corner.
            e.Graphics.DrawImageUnscaledAndClipped(m_TopLeftSample, new Rectangle(0, 0, m_TopLeftCenter.X, m_TopLeftCenter.Y));

            // Paint top right corner.
            e.Graphics.DrawImage(m_TopLeftSample, new Rectangle(this.ClientRectangle.Right - m_TopLeftCenter.X + 1, 0, m_TopLeftCenter.X + 1, m_TopLeftCenter.Y),
                new Rectangle(m_TopLeftCenter.X, 0, m_TopLeftCenter.X + 1, m_TopLeftCenter.Y), GraphicsUnit.Pixel);

            // Paint bottom left corner.
            e.Graphics.DrawImage(m_TopLeftSample, new Rectangle(0, this.ClientRectangle.Bottom - m_TopLeftCenter.X, m_TopLeftCenter.X, m_TopLeftCenter.X),
                new Rectangle(0, m_TopLeftCenter.Y, m_TopLeftCenter.X, m_TopLeftCenter.X), GraphicsUnit.Pixel);

            // Paint bottom right corner.
            e.Graphics.DrawImage(m_TopLeftSample, new Rectangle(this.ClientRectangle.Right - m_TopLeftCenter.X + 1, this.ClientRectangle.Bottom - m_TopLeftCenter.X, m_TopLeftCenter.X + 1, m_TopLeftCenter.X),
                new Rectangle(m_TopLeftCenter.X, m_TopLeftCenter.Y, m_TopLeftCenter.X + 1, m_TopLeftCenter.X), GraphicsUnit.Pixel);

            // Fill center and edges.
            e.Graphics.FillRectangle(Brushes.White, new Rectangle(m_TopLeftCenter.X, m_TopLeftCenter.Y, this.ClientRectangle.Width - m_TopLeftSample.Width, this.ClientRectangle.Height - m_TopLeftSample.Height));
            // The top edge repeats the 1-px column across the width between the corners.
            e.Graphics.FillRectangle(m_TopBorderBrush, new Rectangle(m_TopLeftCenter.X, 0, this.ClientRectangle.Width - m_TopLeftSample.Width, m_TopLeftCenter.Y));
            // The rectangle reaches past the visible 7-px band and is clipped at the client
            // bottom. The brush translation set in OnResize decides which image rows show.
            e.Graphics.FillRectangle(m_BottomBorderBrush, new Rectangle(m_TopLeftCenter.X, this.ClientRectangle.Bottom - m_TopLeftCenter.X, this.ClientRectangle.Width - m_TopLeftSample.Width, m_TopLeftSample.Height));

            e.Graphics.FillRectangle(m_LeftBorderBrush, new Rectangle(0, m_TopLeftCenter.Y, m_TopLeftCenter.X, this.ClientRectangle.Height - m_TopLeftSample.Height));
            e.Graphics.FillRectangle(m_RightBorderBrush, new Rectangle(this.ClientRectangle.Right - m_TopLeftCenter.X + 1, m_TopLeftCenter.Y, m_TopLeftCenter.X + 1, this.ClientRectangle.Height - m_TopLeftSample.Height));
        }

        /// <summary>
        /// Re-anchors the bottom brush so the last row of its texture lands on the control's bottom
        /// edge, and the right brush so its texture starts at Width - 7 + 1, where the right edge
        /// is drawn. This runs before base.OnResize raises Resize.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            m_BottomBorderBrush.ResetTransform();
            m_BottomBorderBrush.TranslateTransform(0, this.ClientSize.Height - m_TopLeftSample.Height + m_TopLeftCenter.Y);
            m_RightBorderBrush.ResetTransform();
            m_RightBorderBrush.TranslateTransform(this.ClientSize.Width - m_TopLeftCenter.X + 1, 0);
            base.OnResize(e);
        }

        /// <summary>
        /// Releases the brushes, the frame image and the label font created in SetupControl. The
        /// label and check box are child controls, so the base class disposes them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_TopBorderBrush.Dispose();
                m_BottomBorderBrush.Dispose();
                m_LeftBorderBrush.Dispose();
                m_RightBorderBrush.Dispose();
                m_TopLeftSample.Dispose();
                m_Label.Font.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
