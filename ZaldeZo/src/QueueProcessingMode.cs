namespace ZaldeZo
{
	public enum QueueProcessingMode
	{
		/// <summary>
		/// Time is 0 and the default.
		/// </summary>
		Time,
		Idle,
		/// <summary>
		/// The queue processor starts itself again while files are left, one round per due time.
		/// </summary>
		Backlog,
	}
}
