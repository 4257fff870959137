namespace ZaldeZo
{
	public enum RepositoryMode
	{
		/// <summary>
		/// Simple is 0 and the default.
		/// </summary>
		Simple,
		Full,
		/// <summary>
		/// Like Simple, photos are only listed; their colours are not added to the pieces map.
		/// </summary>
		Gentle,
	}
}
