/*
 * Contract for drawing text or photos, panning a mosaic builder by zoom and progress, managing
 * per-builder resources, and right-to-left layout.
 */
using System.Windows.Forms;
using System.Drawing;
using ZaldeZo;

internal interface ISceneRenderer
{
    void SetSource(FactoryContainer source);
    void Reset();
    void DrawText(string text, Color color);
    void ShowPhoto(IPhoto photo);
    void Pan(MosaicBuilder builder, float zoom, float progress);
    void PreProcess(MosaicBuilder builder);
    void ReleaseResources(MosaicBuilder builder);
    bool IsRightToLeft();
    void SetRightToLeft(bool enabled);
}
