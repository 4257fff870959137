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
		/// <summary>
		/// FullFit shows the whole source and Fill covers the whole thumbnail; FitHeight has no
		/// branch of its own and is drawn like FullFit.
		/// </summary>
		FullFit = ProportionalFit,
		Fill = FitWithoutStretch,
		FitHeight = 4,
	}
}
