namespace ZaldeZo
{
	/// <summary>
	/// Names of the parameters of update usage events.
	/// </summary>
	public static class UsageParameters
	{
		public const string UpdateCode = "UpdateCode";
		public const string UpdateStageNum = "UpdateStageNum";
		public const string UpdateSubStageNum = "UpdateSubStageNum";
	}
}
