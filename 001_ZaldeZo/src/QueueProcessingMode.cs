namespace ZaldeZo
{
	public enum QueueProcessingMode
	{
		/// <summary>
		/// Time is 0 and the default.
		/// </summary>
		Time,
		Idle,
	}
}
