#region " Usings "
using System.Drawing;
#endregion

namespace ZaldeZo {
    /// <summary>
    /// Stores all of the resources that need to be passed to a threaded section method.
    /// </summary>
    public class ThreadedSectionData {
        public ThreadedSectionData(Rectangle zoomBounds, Bitmap outputSurface, int totalSections, int sectionId, Point drawingOffset) {
            this.zoomBounds = zoomBounds;
            this.outputSurface = outputSurface;
            this.totalSections = totalSections;
            this.sectionId = sectionId;
            this.drawingOffset = drawingOffset;
        }

        #region " Accessors "
        /// <summary>
        /// Gets the output <see cref="Bitmap"/> that will contain the section data.
        /// </summary>
        public Bitmap OutputSurface {
            get { return outputSurface; }
        }
        /// <summary>
        /// Setters are internal so that only the code that partitions the render fills these
        /// fields; outside code gets a read-only view.
        /// </summary>
        internal void SetOutputSurface(Bitmap value) {
            this.outputSurface = value;
        }

        /// <summary>
        /// Gets the bounds of the image's zoom.
        /// </summary>
        public Rectangle ZoomBounds {
            get { return zoomBounds; }
        }
        internal void SetZoomBounds(Rectangle value) {
            this.zoomBounds = value;
        }

        /// <summary>
        /// Gets the amount of sections the <see cref="Bitmap"/> has been partitioned into.
        /// </summary>
        public int TotalSections {
            get { return totalSections; }
        }
        internal void SetTotalSections(int value) {
            this.totalSections = value;
        }

        /// <summary>
        /// Gets the section identifier.
        /// </summary>
        public int SectionId {
            get { return sectionId; }
        }
        internal void SetSectionId(int value) {
            this.sectionId = value;
        }

        /// <summary>
        /// Gets the drawing offset of this section.
        /// </summary>
        public Point DrawingOffset {
            get { return drawingOffset; }
        }
        internal void SetDrawingOffset(Point value) {
            this.drawingOffset = value;
        }
        #endregion

        #region " Fields "
        // The section specific resources.
        private Bitmap outputSurface;
        /// <summary>
        /// This is a value-type copy, so reading ZoomBounds does not let callers change the stored
        /// bounds.
        /// </summary>
        private Rectangle zoomBounds;
        private int totalSections;
        private int sectionId;
        private Point drawingOffset;
        #endregion
    }
}
