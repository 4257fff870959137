namespace ZaldeZo
{
	/// <summary>
	/// Source IDs of installation usage events.
	/// </summary>
	public enum InfoType
	{
		Install = 7,
	}
}
