namespace ZaldeZo
{
	/// <summary>
	/// Installation steps reported as usage events; 1 is a successful install.
	/// </summary>
	public enum InstallStates
	{
		SuccessfulUninstall = 2,
		LaunchApp = 3,
		Update = 4,
	}
}
