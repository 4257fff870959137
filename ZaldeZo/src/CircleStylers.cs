/// <summary>
/// Holds the circle looks offered by CircleStyler.
/// </summary>
internal static class CircleStylers
{
	public enum CircleStyle
	{
		/// <summary>A plain disc in the cell colour.</summary>
		SimpleCircles,
		/// <summary>A disc in the cell colour with a lighter inner disc, read as a ring.</summary>
		SimpleRings,
		/// <summary>The photo clipped to a disc.</summary>
		SmallCircles,
		/// <summary>A ring in the cell colour with the photo as a disc inside it.</summary>
		InsideRings,
		/// <summary>The photo as the outer disc with a small disc in the cell colour at its centre.</summary>
		OutsideRings,
	}
}
