namespace ZaldeZo
{
	/// <summary>
	/// Category IDs of usage events in the Errors section.
	/// </summary>
	public enum ErrorAction
	{
		Exception = 1,
	}
}
