namespace ZaldeZo
{
	public enum ThumbnailFitTypes
	{
		/// <summary>
		/// Explicit values keep stored numbers stable when members move.
		/// </summary>
		StretchToFit = 0,
		FitWithoutStretch = 1,
		ProportionalFit = 2,
		NoResize = 3,
	}
}
