namespace ZaldeZo
{
	public enum RepositoryMode
	{
		/// <summary>
		/// Simple is 0 and the default.
		/// </summary>
		Simple,
		Full,
	}
}
