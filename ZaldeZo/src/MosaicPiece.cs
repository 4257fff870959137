/*
 * Pairs a piece photo with the LabColor it stands for.
 */
using ZaldeZo;

internal sealed class MosaicPiece
{
  public IPhoto Photo;
  public LabColor Color;

  public MosaicPiece(IPhoto photo, LabColor color)
  {
    this.Photo = photo;
    this.Color = color;
  }
}
