namespace ZaldeZo
{
	/// <summary>
	/// Source IDs of usage events, beside the plain numbers the callers pass.
	/// </summary>
	public enum UsageSection
	{
		Errors = 5,
	}
}
