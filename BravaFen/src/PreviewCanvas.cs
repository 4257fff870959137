/*
 * Renders one of three kinds of content onto a WinForms control or onto a supplied Graphics
 * surface: a centred caption, a single photo, or a zoomed and panned slice of a frame source's
 * thumbnail. Dispatch takes a render request and, for a control, moves it onto the control's
 * thread first. It records the kind in Target, runs the caller's action, then triggers drawing:
 * through Invalidate/Update for a control, which raises the Paint handler wired in the
 * constructor, or directly otherwise. DrawOnScreen picks the drawing method by Target and then
 * calls EndRender, closing what TryBeginRender opened.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZaldeZo;

internal sealed class PreviewCanvas : ViewBase {
    private Control VisualControl;

    private Graphics VisualGraphics;

    /// <summary>
    /// Off-screen mode: with no control, Dispatch draws straight into visualGraphics, and the
    /// canvas size comes from the given size rather than from a control.
    /// </summary>
    public PreviewCanvas(Graphics visualGraphics, Size destinationSize) {
        VisualGraphics = visualGraphics;
        CanvasSize = destinationSize;
    }

    public PreviewCanvas(Control visualControl) {
        this.VisualControl = visualControl;
        CanvasSize = visualControl.Size;
        // Every paint of the control redraws according to the current Target, so a repaint raised
        // by Windows replays the last requested kind and also calls EndRender.
        VisualControl.Paint += (o, e) => this.DrawOnScreen(e.Graphics);
    }

    private void DrawScreensaverText(Graphics visualizationGraphics) {
        if (!IsReady()) return;

        visualizationGraphics.ResetTransform();
        visualizationGraphics.Clear(Color.Black);
        visualizationGraphics.SetClip(GetBounds());

        // The font scales with the longer side of the bounds; for example, 900x600 bounds give 900
        // / 45 = 20.
        float size = Math.Max(GetBounds().Width, GetBounds().Height);
        double fontSize = size / 45;

        visualizationGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

        StringFormat format = null;

        // Only right-to-left captions get a StringFormat; otherwise null is passed to DrawString
        // and its defaults apply.
        if (IsRightToLeft()) {
            format = new StringFormat(StringFormatFlags.DirectionRightToLeft);
            format.Alignment = StringAlignment.Far;
        }

        Font font = new Font(FontFamily.GenericSansSerif, (float)fontSize, FontStyle.Regular);
        SizeF sizeF = visualizationGraphics.MeasureString(GetCaption(), font);

        // Centres the measured caption inside the bounds; for example, a width of 900 and a text
        // width of 300 give Left + 300. The cast truncates the difference before halving it.
        Point point = new Point(
            GetBounds().Left + (int)(GetBounds().Width - sizeF.Width) / 2,
            GetBounds().Top + (int)(GetBounds().Height - sizeF.Height) / 2
        );

        using (SolidBrush shadow = new SolidBrush(Color.FromArgb(128, 128, 128, 128)), tint = new SolidBrush(GetTint())) {
            // The shadow is drawn first, offset one pixel right and down, so the tinted text is
            // painted over it.
            visualizationGraphics.DrawString(GetCaption(), font, shadow, new Point(point.X + 1, point.Y + 1), format);
            visualizationGraphics.DrawString(GetCaption(), font, tint, point, format);
        }
        font.Dispose();
        if (format != null) format.Dispose();
    }

    private void DrawScreensaverPhoto(Graphics visualizationGraphics) {
        if (!IsReady()) return;

        visualizationGraphics.ResetTransform();
        // The photo is drawn unscaled, with its top-left corner at GetOrigin.
        visualizationGraphics.TranslateTransform(GetOrigin().X, GetOrigin().Y);
        visualizationGraphics.Clear(Color.Black);
        visualizationGraphics.DrawImage(GetPhoto().RawImage, Point.Empty);
    }

    private void DrawScreensaverPhotoJourney(Graphics visualizationGraphics) {
        if (!IsReady()) return;

        if (GetFrameSource() != null) {
            // Draws only when this view's level matches the source's current level; otherwise the
            // surface is left untouched.
            if (GetLevel() == GetFrameSource().GetLevel()) {
                int drawingScale = GetContext().GetAnimationSettings().GetScaleFactor();
                float viewScale = ScaleFactor;

                // Blends between 1 and the cell ratio by the zoom; for example, ratio 4 with zoom
                // 0.5 gives (4-1)*0.5+1 = 2.5, and zoom 0 gives 1.
                float cellZoomX = (GetFrameSource().GetCellRatio().X - 1) * GetZoom() + 1;
                float cellZoomY = (GetFrameSource().GetCellRatio().Y - 1) * GetZoom() + 1;

                // For example, viewScale 2, cellZoomX 2.5 and drawingScale 2 give a horizontal
                // stretch of 2 * 2.5 / 2 = 2.5.
                float stretchWidth = viewScale * cellZoomX / drawingScale;
                float stretchHeight = viewScale * cellZoomY / drawingScale;

                visualizationGraphics.ResetTransform();
                visualizationGraphics.SetClip(GetBounds());

                // Shifts the drawing so the selection's corner lands at the origin, using ratio
                // times zoom rather than the blended cellZoom; for example, selection X 10,
                // viewScale 2, ratio 4 and zoom 0.5 give originX - 40.
                var newTranslationBasedOnPointOfInterest = new PointF(
                    -GetFrameSource().GetSelection().Location.X * (viewScale * GetFrameSource().GetCellRatio().X * GetZoom()) + GetOrigin().X,
                    -GetFrameSource().GetSelection().Location.Y * (viewScale * GetFrameSource().GetCellRatio().Y * GetZoom()) + GetOrigin().Y
                );

                visualizationGraphics.TranslateTransform(
                    newTranslationBasedOnPointOfInterest.X,
                    newTranslationBasedOnPointOfInterest.Y
                );

                visualizationGraphics.ScaleTransform(stretchWidth, stretchHeight);
                // Bilinear smoothing is applied only when the drawing scale is above 1.
                if (drawingScale > 1) visualizationGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;

                var bmp = GetFrameSource().GetThumbnail().RawImage;
                visualizationGraphics.DrawImage(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel);
            }
        }
    }

    private void DrawOnScreen(Graphics visualizationGraphics) {
        switch (Target) {
            case RenderTargetKind.Frame:
                this.DrawScreensaverPhotoJourney(visualizationGraphics);
                break;
            case RenderTargetKind.Photo:
                this.DrawScreensaverPhoto(visualizationGraphics);
                break;
            case RenderTargetKind.Text:
                this.DrawScreensaverText(visualizationGraphics);
                break;
            default:
                break;
        }

        EndRender();
    }

    protected override void Dispatch(ArgsHandler action, RenderTargetKind messageType, params object[] parameters) {
        if (!IsReady()) return;

        try {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (VisualControl != null && VisualControl.InvokeRequired) {
                // Re-enters Dispatch synchronously on the control's thread with the same
                // arguments; this outer call then returns without rendering anything itself.
                this.VisualControl.Invoke(
                    new RenderHandler(this.Dispatch),
                    new object[] {
                        action,
                        messageType,
                        parameters
                    }
                );
                return;
            }
            // Rendering happens only when TryBeginRender succeeds; otherwise the request is
            // dropped, not queued.
            if (TryBeginRender()) {
                Target = messageType;

                action(parameters);

                if (VisualControl != null) {
                    // Invalidate followed by Update makes the Paint handler run immediately, and
                    // that handler calls DrawOnScreen and EndRender.
                    VisualControl.Invalidate(false);
                    VisualControl.Update();
                } else {
                    this.DrawOnScreen(VisualGraphics);
                }
            }
        }
        catch {
            // An exception from the action or from drawing is swallowed here, and EndRender still
            // closes the render begun by TryBeginRender.
            this.EndRender();
        }
    }
}
