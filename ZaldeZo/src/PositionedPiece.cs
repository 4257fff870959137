using System.Drawing;
using ZaldeZo;

/// <summary>
/// A piece placed in the mosaic: its photo, its cell in the grid, its pixel location and the Lab
/// colour it was matched on.
/// </summary>
public sealed class PositionedPiece
{
  public IPhoto Piece;
  public Point Index;
  public Point Location;
  public LabColor Color;

  public PositionedPiece(IPhoto piece, Point index, Point location, LabColor color)
  {
    this.Piece = piece;
    this.Index = index;
    this.Location = location;
    this.Color = color;
  }
}
