/*
 * Builds an output image by tiling cached pieces from the builder across ZoomBounds, stepping by
 * the tile size, then wraps the filled surface in a photo from the container's factory. Each piece
 * is drawn under a lock on this composer, between EnterProtectedMode and ExitProtectedMode.
 */
using ZaldeZo;

internal sealed class TiledPhotoComposer : IPhotoProvider {
    public IPhoto GetPhoto(
        MosaicBuilder builder,
        FactoryContainer container,
        ThreadedSectionData data
    ) {
        System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(data.OutputSurface);

        System.Drawing.Rectangle outputBounds = data.ZoomBounds;
        System.Drawing.Size inputSize = builder.GetTileSize();

        // Walks columns, then rows within each column; for example, a 250-wide area with tile
        // width 100 visits x = 0, 100 and 200 relative to Left, and GetPieceBounds places each
        // piece.
        for (int x = outputBounds.Left; x < outputBounds.Right; x += inputSize.Width) {
            for (int y = outputBounds.Top; y < outputBounds.Bottom; y += inputSize.Height) {
                IPhoto inputPhoto = builder.GetPieceFromCache(new System.Drawing.Point(x, y), container.GetAnimationSettings().GetScaleFactor());

                System.Drawing.RectangleF area;
                lock (this) {
                    inputPhoto.EnterProtectedMode();
                    area = builder.GetPieceBounds(outputBounds, x, y, data.DrawingOffset);
                    graphics.DrawImage(inputPhoto.RawImage, area);
                    inputPhoto.ExitProtectedMode(false);
                }
            }
        }

        // The Graphics is disposed before the surface goes to the photo factory.
        graphics.Dispose();

        return container.GetPhotoFactory().GetPhoto(data.OutputSurface);
    }
}
