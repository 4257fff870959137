using System.Globalization;

/// <summary>
/// Stand-in for the code's hidden-string scheme: the table it reads is not part of this project,
/// so nothing is decoded and each number gives a stable name made from itself.
/// </summary>
public static class StringResolver
{
	public static string ResolveString(int id)
	{
		return "S" + id.ToString(CultureInfo.InvariantCulture);
	}
}
