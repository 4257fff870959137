using System.Drawing;

namespace ZaldeZo
{
    /// <summary>
    /// Class containing properties passed to the still photo mosaic generator.
    /// </summary>
    public class StillPhotoMosaicProperties
    {
        /// <summary>
        /// Width and Height of mosaic in pixel. 
        /// </summary>
        public Size SurfaceSize;

        /// <summary>
        /// Computed size of mosaic square pieces.
        /// </summary>
        public Size PieceSize {
            // PieceSize is recomputed on every read, so it changes whenever the styler, surface
            // size or size type changes.
            get {
                if (Styler != null)
                {
                    return Styler.DetectPieceSize(this.SurfaceSize, PieceSizeType);
                }

                // With no styler the size is empty, and the generator's divisions by piece width
                // or height would then fail.
                return Size.Empty;
            }
        }

        /// <summary>
        /// Size of pieces in the mosaic : XS,S,M,L,XL.
        /// </summary>
        public StillMosaicPieceSizeType PieceSizeType;

        /// <summary>
        /// Difference of the nominal surface size and actual pieces surfaces. Typically fit height or full fit.
        /// </summary>
        public MosaicFitType FitType;
        /// <summary>
        /// Generator from photo mosaic. Esp. for bricks,classic.
        /// </summary>
        public IStillMosaicStyler Styler;
    }
}
