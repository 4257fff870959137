namespace ZaldeZo
{
	/// <summary>
	/// Type of calculation which should be used to check the generation speed
	/// </summary>
	public enum SpeedCalculationType
	{
		/// <summary>
		/// Overall speed, using the time passed since generation begining (not very accurate)
		/// </summary>
		Overall,

		/// <summary>
		/// Instantaneous speed, calculated in the last time range
		/// </summary>
		Instantaneous,
	}
}
