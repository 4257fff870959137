#region " Usings "
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
#endregion

namespace ZaldeZo {
    /// <summary>
    /// Provides a way to specify how a thumbnail is to be created.
    /// </summary>
    public sealed class ThumbnailAttributes {
        #region " Fields/properties "
        /// <summary>
        /// The thumbnail output size. Default is 128x128.
        /// </summary>
        public Size Size = new Size(128, 128);

        /// <summary>
        /// How the input image is to be fitted
        /// within the <see cref="Size"/> region.
        /// Default is <see cref="ThumbnailFitTypes.ProportionalFit"/>.
        /// </summary>
        public ThumbnailFitTypes FitType = ThumbnailFitTypes.ProportionalFit;

        /// <summary>
        /// Method of vertical alignment the image will have when fit within <see cref="Size"/>.
        /// </summary>
        public VerticalAlignmentTypes VerticalAlignment = VerticalAlignmentTypes.Center;

        /// <summary>
        /// Method of horizontal alignment the image will have when fit within <see cref="Size"/>.
        /// </summary>
        public HorizontalAlignmentTypes HorizontalAlignment = HorizontalAlignmentTypes.Center;

        /// <summary>
        /// Brush to fill in with if necessary.
        /// </summary>
        public Brush BackgroundBrush = new SolidBrush(Color.White);

        /// <summary>
        /// The list of patterns to choose from in case there are any remaining regions to fill.
        /// </summary>
        public BitmapCollection Patterns = new BitmapCollection();

        /// <summary>
        /// The paths of the patterns that have been added through <b>FastAddPattern</b>.
        /// </summary>
        private string[] patternIndex = new string[0];

        /// <summary>
        /// Gets the final image drawing rectangle.
        /// </summary>
        public Rectangle DrawRectangle {
            get { return drawRectangle; }
        }
        internal void SetDrawRectangle(Rectangle value) {
            this.drawRectangle = value;
        }

        /// <summary>
        /// The interpolation mode to use when scaling the original image. Using a high-part
        /// version will produce better results. Default is <see cref="InterpolationMode.High"/>.
        /// </summary>
        public InterpolationMode InterpolationMode = InterpolationMode.High;

        /// <summary>
        /// Whether to use nearest-neighbor resampling in case the resulting scaled image
        /// will be smaller than the provided <see cref="InterpolationMode"/> is able to
        /// resample. This applies just when proportional thumbnail scaling is being used.
        /// </summary>
        public bool UseNearestNeighborIfSmaller;

        /// <summary>
        /// The drawing rectangle holding the projected image coordinates and dimensions.
        /// </summary>
        private Rectangle drawRectangle;

        /// <summary>
        /// Whether empty regions should be left as they are.
        /// </summary>
        public bool LeaveEmptyRegions = true;
        #endregion

        #region " Constructor "
        /// <summary>
        /// Initializes a new instance of the <see cref="ThumbnailAttributes"/> class.
        /// </summary>
        public ThumbnailAttributes() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThumbnailAttributes"/> class.
        /// </summary>
        /// <param name="size">The thumbnail output size.</param>
        /// <param name="fitType">How the input image is to be fitted within the <paramref name="size"/> region.</param>
        public ThumbnailAttributes(Size size, ThumbnailFitTypes fitType) {
            // The values are stored as given; a zero or negative size is not checked here.
            Size = size;
            FitType = fitType;
        }
        #endregion

        #region " Methods "
        /// <summary>
        /// Performs a fast addition of a pattern to this <see cref="ThumbnailAttributes"/> object prior to
        /// execution.
        /// </summary>
        /// <param name="patternPath">The pattern path.</param>
        public void FastAddPattern(string patternPath) {
            // Initialize a new set of attributes all with defaults.
            ThumbnailAttributes patternAttributes = new ThumbnailAttributes();

            // Add the pattern through the major method.
            FastAddPattern(patternPath, patternAttributes);
        }

        /// <summary>
        /// Performs a fast addition of a pattern to this <see cref="ThumbnailAttributes"/> object prior
        /// to execution.
        /// </summary>
        /// <param name="patternPath">The pattern path.</param>
        /// <param name="patternAttributes">The pattern's thumbnail attributes.</param>
        public void FastAddPattern(string patternPath, ThumbnailAttributes patternAttributes) {
            // Check whether the pattern bitmap is already stored...
            if ((Array.IndexOf(patternIndex, patternPath)) >= 0)
                // ...and in that case avoid re-adding it.
                return;


            // Set the required size to be equal to this attributes'
            // size.
            patternAttributes.Size = this.Size;
            // Revert the pattern's background brush since it's useless.
            patternAttributes.BackgroundBrush = null;

            // The file is loaded before the path is recorded, so a file that fails to load is
            // neither indexed nor added, and a later call can add it.
            Bitmap pattern = ThumbnailCreator.FromFile(patternPath, patternAttributes);
            if (pattern == null)
                return;

            // Append the pattern path to the pattern path index.
            Array.Resize(ref patternIndex, patternIndex.Length + 1);
            patternIndex[patternIndex.Length - 1] = patternPath;

            // Add the pattern to the collection.
            Patterns.Add(pattern);
        }

        /// <summary>
        /// Performs a fast addition of a pattern bitmap to this <see cref="ThumbnailAttributes"/>
        /// object prior to execution.
        /// </summary>
        /// <param name="patternBitmap">The pattern bitmap.</param>
        public void FastAddPattern(Bitmap patternBitmap) {
            // Initialize a new set of attributes all with defaults.
            ThumbnailAttributes patternAttributes = new ThumbnailAttributes();

            // Add the pattern through the major method.
            FastAddPattern(patternBitmap, patternAttributes);
        }

        /// <summary>
        /// Performs a fast addition of a pattern bitmap to this <see cref="ThumbnailAttributes"/>
        /// object prior to execution.
        /// </summary>
        /// <param name="patternBitmap">The pattern bitmap.</param>
        /// <param name="patternAttributes">The scaled pattern thumbnail attributes.</param>
        public void FastAddPattern(Bitmap patternBitmap, ThumbnailAttributes patternAttributes) {
            // Set the required size to be equal to this attributes'
            // size.
            patternAttributes.Size = this.Size;
            // Revert the pattern's background brush since it's useless.
            patternAttributes.BackgroundBrush = null;

            // Add the pattern to the pattern collection.
            Patterns.Add(ThumbnailCreator.FromImage(patternBitmap, patternAttributes));
        }

        /// <summary>
        /// Removes all the patterns that had previously been added through the
        /// method <b>FastAddPattern</b> from this <see cref="ThumbnailAttributes"/>
        /// object instance.
        /// </summary>
        public void ClearPatterns() {
            // Bitmaps removed from the collection are not disposed here.
            Patterns.Clear();
            patternIndex = new string[0];
        }
        #endregion
    }
}
