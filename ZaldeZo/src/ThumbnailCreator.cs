using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;


namespace ZaldeZo
{
    /// <summary>
    /// <para>
    ///     Provides methods for converting images and image files into thumbnail based on a set of attributes and 
    ///     instructions contained in a <see cref="ThumbnailAttributes"/> object.
    /// </para>
    /// </summary>
    public static class ThumbnailCreator
    {
        #region FromImage Methods

        /// <summary>
        /// Converts image to another image with default attributes.
        /// </summary>
        /// <param name="sourceImage">Image to be converted.</param>
        /// <returns>Thumbnail of sourceImage.</returns>
        public static Bitmap FromImage(Image sourceImage)
        {
            return FromImage(sourceImage, new ThumbnailAttributes(), 0);
        }

        /// <summary>
        /// Converts image to another image with default attributes.
        /// </summary>
        /// <param name="sourceImage">Image to be converted.</param>
        /// <param name="frame">Animated gif specific frame</param>
        /// <returns>Thumbnail of sourceImage</returns>
        public static Bitmap FromImage(Image sourceImage, int frame)
        {
            return FromImage(sourceImage, new ThumbnailAttributes(), frame);
        }

        /// <summary>
        /// Converts image to another image with specific attributes.
        /// </summary>
        /// <param name="sourceImage">Image to be converted.</param>
        /// <param name="thumbnailAttributes">Attributes.</param>
        /// <returns>Thumbnail of sourceImage.</returns>
        public static Bitmap FromImage(Image sourceImage, ThumbnailAttributes thumbnailAttributes)
        {
            return FromImage(sourceImage, thumbnailAttributes, 0);
        }
        /// <summary>
        /// Converts image to another image with specific attributes.
        /// </summary>
        /// <param name="sourceImage">Image to be converted.</param>
        /// <param name="thumbnailAttributes">Attributes.</param>
        /// <param name="frame">Animated gif specific frame</param>
        /// <returns>Thumbnail of sourceImage.</returns>
        public static Bitmap FromImage(Image sourceImage, ThumbnailAttributes thumbnailAttributes, int frame)
        {
            // A null source returns null rather than throwing. FromFile depends on this when the
            // decoded image is not a Bitmap.
            if (sourceImage == null)
            {
                return null;
            }

            // Frame 0 or a negative frame skips selection. An index at or past the frame count is
            // ignored silently. SelectActiveFrame changes the caller's image, so the chosen frame
            // stays active after this returns.
            if (frame > 0)
            {
                // Only the first frame dimension is used, which is time for GIF and page for
                // multi-page TIFF.
                FrameDimension dimension = new FrameDimension(sourceImage.FrameDimensionsList[0]);
                int frameCount = sourceImage.GetFrameCount(dimension);
                if (frame < frameCount)
                    sourceImage.SelectActiveFrame(dimension, frame);
            }

            Size thumbnailSize = thumbnailAttributes.Size;
            // A zero or negative requested size returns a 1x1 bitmap instead of dividing by zero
            // or failing in the Bitmap constructor.
            if (thumbnailSize.Width <= 0 || thumbnailSize.Height <= 0)
                return new Bitmap(1, 1);

            Bitmap thumbnailImage = null;
            // Ratios are source pixels per thumbnail pixel. For example, 400x200 into 100x100
            // gives ratioX 4 and ratioY 2.
            float ratioX = (float)sourceImage.Width / (float)thumbnailSize.Width;
            float ratioY = (float)sourceImage.Height / (float)thumbnailSize.Height;
            if (!thumbnailAttributes.LeaveEmptyRegions)
            {
                // ProportionalFit without empty regions shrinks one side of the output so no
                // padding remains. For example, 400x200 into 100x100 has source aspect 2 > 1, so
                // Height becomes 200 / 4 = 50 and the output is 100x50.
                if (thumbnailAttributes.FitType == ThumbnailFitTypes.ProportionalFit)
                {
                    if ((float)sourceImage.Width / (float)sourceImage.Height >
                        (float)thumbnailSize.Width / (float)thumbnailSize.Height)
                        thumbnailSize.Height = (int)(sourceImage.Height / ratioX);
                    else
                        thumbnailSize.Width = (int)(sourceImage.Width / ratioY);
                }
            }
            // The ratios are recomputed because thumbnailSize may have just shrunk. In the example
            // above, both become 4.
            ratioX = (float)sourceImage.Width / (float)thumbnailSize.Width;
            ratioY = (float)sourceImage.Height / (float)thumbnailSize.Height;

            // Truncation can reduce a side to 0 for very wide or tall sources. For example, 1000x1
            // into 100x100 gives a height of (int)(1 / 10) = 0.
            if (thumbnailSize.Width <= 0 || thumbnailSize.Height <= 0)
                return new Bitmap(1, 1);

            thumbnailImage = new Bitmap(thumbnailSize.Width, thumbnailSize.Height);
            // DrawImageUnscaled draws at the image's physical size. Matching the source DPI keeps
            // those draws at one pixel per pixel. A source that reports no resolution (0 DPI, as
            // an in-memory bitmap can under libgdiplus) leaves the thumbnail's own.
            if (sourceImage.HorizontalResolution > 0 && sourceImage.VerticalResolution > 0)
                thumbnailImage.SetResolution(sourceImage.HorizontalResolution, sourceImage.VerticalResolution);
            Graphics graphics = Graphics.FromImage(thumbnailImage);
            graphics.InterpolationMode = thumbnailAttributes.InterpolationMode;
            if (thumbnailAttributes.BackgroundBrush != null)
            {
                // The background is filled before the image, so transparent or uncovered areas
                // show the brush.
                graphics.FillRectangle(thumbnailAttributes.BackgroundBrush, new Rectangle(new Point(), thumbnailSize));
            }
            int x = 0, y = 0;

            // TileFlipXY stops GDI+ from blending edge pixels with the transparent area outside
            // the source when scaling, so no faint border appears.
            ImageAttributes tileFlipAttributes = new ImageAttributes();
            tileFlipAttributes.SetWrapMode(WrapMode.TileFlipXY);
            // This compares against the requested Size, not the possibly shrunk thumbnailSize.
            // Enlarging on either axis overrides the interpolation mode set above.
            if (thumbnailAttributes.UseNearestNeighborIfSmaller)
            {
                if (sourceImage.Size.Width < thumbnailAttributes.Size.Width ||
                    sourceImage.Size.Height < thumbnailAttributes.Size.Height)
                    graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            }

            // An exact size match is copied without scaling, whatever the fit type.
            if (sourceImage.Size == thumbnailSize)
            {
                thumbnailAttributes.SetDrawRectangle(new Rectangle(Point.Empty, thumbnailSize));
                graphics.DrawImageUnscaled(sourceImage, Point.Empty);
            }
            else
            {
                switch (thumbnailAttributes.FitType)
                {
                    // Aspect ratio and alignment are ignored here.
                    case ThumbnailFitTypes.StretchToFit:
                        thumbnailAttributes.SetDrawRectangle(new Rectangle(new Point(), thumbnailSize));
                        graphics.DrawImage(sourceImage, thumbnailAttributes.DrawRectangle, 0, 0, sourceImage.Width, sourceImage.Height, GraphicsUnit.Pixel, tileFlipAttributes);
                        break;
                    // This mode crops the source. It takes a region of the source with the
                    // thumbnail's aspect ratio, scaled by the smaller ratio so the region fits
                    // inside the source. For example, 400x200 into 100x100 uses ratioY 2, giving a
                    // 200x200 region. Centered, that region starts at x = (400 - 200) / 2 = 100.
                    case ThumbnailFitTypes.FitWithoutStretch:
                        Rectangle rect = Rectangle.Empty;

                        if ((float)thumbnailSize.Width / (float)thumbnailSize.Height <
                            (float)sourceImage.Width / (float)sourceImage.Height)
                            rect.Size = new Size((int)Math.Ceiling(thumbnailSize.Width * ratioY), (int)Math.Ceiling(thumbnailSize.Height * ratioY));
                        else
                            rect.Size = new Size((int)Math.Ceiling(thumbnailSize.Width * ratioX), (int)Math.Ceiling(thumbnailSize.Height * ratioX));
                        // Alignment picks which part of the source is kept. Top and Left leave the
                        // offset at 0.
                        switch (thumbnailAttributes.VerticalAlignment)
                        {
                            case VerticalAlignmentTypes.Center:
                                y = (sourceImage.Height - rect.Height) / 2;
                                break;
                            case VerticalAlignmentTypes.Bottom:
                                y = sourceImage.Height - rect.Height;
                                break;
                        }
                        switch (thumbnailAttributes.HorizontalAlignment)
                        {
                            case HorizontalAlignmentTypes.Center:
                                x = (sourceImage.Width - rect.Width) / 2;
                                break;
                            case HorizontalAlignmentTypes.Right:
                                x = sourceImage.Width - rect.Width;
                                break;
                        }
                        rect.Location = new Point(x, y);

                        // Size equals thumbnailSize in this branch, since only ProportionalFit
                        // shrinks it.
                        thumbnailAttributes.SetDrawRectangle(new Rectangle(Point.Empty, thumbnailAttributes.Size));
                        graphics.DrawImage(sourceImage, thumbnailAttributes.DrawRectangle, rect.X, rect.Y, rect.Width, rect.Height, GraphicsUnit.Pixel, tileFlipAttributes);
                        break;
                    // The source is drawn at its native pixels. Offsets go negative when the
                    // source is larger, and the bitmap clips it. For example, 300 wide centered in
                    // 100 gives x = -100.
                    case ThumbnailFitTypes.NoResize:
                        switch (thumbnailAttributes.HorizontalAlignment)
                        {
                            case HorizontalAlignmentTypes.Center:
                                x = (thumbnailSize.Width - sourceImage.Width) / 2;
                                break;
                            case HorizontalAlignmentTypes.Right:
                                x = thumbnailSize.Width - sourceImage.Width;
                                break;
                        }
                        switch (thumbnailAttributes.VerticalAlignment)
                        {
                            case VerticalAlignmentTypes.Center:
                                y = (thumbnailSize.Height - sourceImage.Height) / 2;
                                break;
                            case VerticalAlignmentTypes.Bottom:
                                y = thumbnailSize.Height - sourceImage.Height;
                                break;
                        }
                        thumbnailAttributes.SetDrawRectangle(new Rectangle(new Point(x, y), sourceImage.Size));
                        graphics.DrawImageUnscaled(sourceImage, new Point(x, y));

                        break;
                    // ProportionalFit and any other value scale by the larger ratio, so the whole
                    // source fits, then align it inside the thumbnail. For example, with empty
                    // regions kept, 400x200 into 100x100 gives drawSize 100x50 and a centered
                    // vertical offset of 25.
                    default:
                        Size drawSize = Size.Empty;
                        if ((float)thumbnailSize.Width / (float)thumbnailSize.Height >
                            (float)sourceImage.Width / (float)sourceImage.Height)
                            drawSize = new Size((int)Math.Ceiling(sourceImage.Width / ratioY), (int)Math.Ceiling(sourceImage.Height / ratioY));
                        else
                            drawSize = new Size((int)Math.Ceiling(sourceImage.Width / ratioX), (int)Math.Ceiling(sourceImage.Height / ratioX));
                        switch (thumbnailAttributes.VerticalAlignment)
                        {
                            case VerticalAlignmentTypes.Center:
                                y = (thumbnailSize.Height - drawSize.Height) / 2;
                                break;
                            case VerticalAlignmentTypes.Bottom:
                                y = thumbnailSize.Height - drawSize.Height;
                                break;
                        }
                        switch (thumbnailAttributes.HorizontalAlignment)
                        {
                            case HorizontalAlignmentTypes.Center:
                                x = (thumbnailSize.Width - drawSize.Width) / 2;
                                break;
                            case HorizontalAlignmentTypes.Right:
                                x = thumbnailSize.Width - drawSize.Width;
                                break;
                        }
                        Point drawPoint = new Point(x, y);
                        // DrawRectangle records where the image landed, so callers can read it
                        // afterwards.
                        thumbnailAttributes.SetDrawRectangle(new Rectangle(drawPoint, drawSize));
                        graphics.DrawImage(sourceImage, thumbnailAttributes.DrawRectangle, 0, 0, sourceImage.Width, sourceImage.Height, GraphicsUnit.Pixel, tileFlipAttributes);
                        break;
                }
            }
            // Patterns are stretched over the whole thumbnail after the image, in list order, so
            // later patterns draw on top.
            if (thumbnailAttributes.Patterns.Count > 0)
            {
                foreach (Bitmap patternImage in thumbnailAttributes.Patterns)
                {
                    graphics.DrawImage(patternImage, new Rectangle(0, 0, thumbnailSize.Width, thumbnailSize.Height), 0, 0, patternImage.Width, patternImage.Height, GraphicsUnit.Pixel, tileFlipAttributes);
                }
            }
            graphics.Dispose();
            tileFlipAttributes.Dispose();
            // The DPI is reset only after all drawing, so the output always reports 96 whatever
            // the source had.
            thumbnailImage.SetResolution(96, 96);
            return thumbnailImage;
        }

        #endregion

        #region FromFile Methods

        /// <summary>
        /// Converts an image file located in disk to thumbnail.
        /// </summary>
        /// <param name="imagePath">Path of source image file.</param>
        /// <returns>Returns image or null if path or file is invalid.</returns>
        public static Bitmap FromFile(string imagePath)
        {
            return FromFile(imagePath, new ThumbnailAttributes(), 0, true);
        }

        /// <summary>
        /// Converts an image file located in disk to thumbnail.
        /// </summary>
        /// <param name="imagePath">Path of source image file.</param>
        /// <param name="frame">Animated gif specific frame</param>
        /// <returns>Returns image or null if path or file is invalid.</returns>
        public static Bitmap FromFile(string imagePath, int frame)
        {
            return FromFile(imagePath, new ThumbnailAttributes(), frame, true);
        }
		
        /// <summary>
        /// Converts an image file located in disk to thumbnail.
        /// </summary>
        /// <param name="imagePath">Path of source image file.</param>
        /// <param name="thumbnailAttributes">Attributes.</param>
        /// <returns>Returns image or null if path or file is invalid.</returns>
        public static Bitmap FromFile(string imagePath, ThumbnailAttributes thumbnailAttributes)
        {
            return FromFile(imagePath, thumbnailAttributes, 0, true);
        }
		
        /// <summary>
        /// Converts an image file located in disk to thumbnail.
        /// </summary>
        /// <param name="imagePath">Path of source image file.</param>
        /// <param name="thumbnailAttributes">Attributes.</param>
        /// <param name="frame">Animated gif specific frame</param>
        /// <returns>Returns image or null if path or file is invalid.</returns>
        public static Bitmap FromFile(string imagePath, ThumbnailAttributes thumbnailAttributes, int frame)
        {
            return FromFile(imagePath, thumbnailAttributes, frame, true);
        }
		
        /// <summary>
        /// Converts an image file located in disk to thumbnail.
        /// </summary>
        /// <param name="imagePath">Path of source image file.</param>
        /// <param name="thumbnailAttributes">Attributes.</param>
        /// <param name="fast">Set it to true for performance. Set it to false to prevent problems with some files.</param>
        /// <returns>Returns image or null if path or file is invalid.</returns>
        public static Bitmap FromFile(string imagePath, ThumbnailAttributes thumbnailAttributes, bool fast)
        {
            return FromFile(imagePath, thumbnailAttributes, 0, fast);
        }

        /// <summary>
        /// Converts an image file located in disk to thumbnail.
        /// </summary>
        /// <param name="imagePath">Path of source image file.</param>
        /// <param name="thumbnailAttributes">Attributes.</param>
        /// <param name="frame">Animated gif specific frame</param>
        /// <param name="fast">Set it to true for performance. Set it to false to prevent problems with some files.</param>
        /// <returns>Returns image or null if path or file is invalid.</returns>
        public static Bitmap FromFile(string imagePath, ThumbnailAttributes thumbnailAttributes, int frame, bool fast)
        {
            // Any failure returns null and the exception is swallowed. That covers a missing file,
            // an unreadable format, or an image that is not a Bitmap.
            System.IO.FileStream fileStream = null;
            Bitmap sourceImage = null;
            Bitmap thumbnail = null;
            try
            {
                fileStream = System.IO.File.OpenRead(imagePath);
                // fast = false makes GDI+ validate the image data. The `as` cast yields null for
                // metafiles, and FromImage then returns null.
                sourceImage = Image.FromStream(fileStream, true, !fast) as Bitmap;
                thumbnail = FromImage(sourceImage, thumbnailAttributes, frame);
            }
            catch
            {
            }
            finally
            {
                // The stream stays open until the thumbnail is drawn, because GDI+ needs the
                // stream for the lifetime of an image loaded from it.
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                }
                // The thumbnail is a separate bitmap, so disposing the source does not affect it.
                if (sourceImage != null)
                {
                    sourceImage.Dispose();
                }
                sourceImage = null;
            }
            if (thumbnail != null)
            {
                return thumbnail;
            }
            return null;
        }
        #endregion
    }
}
