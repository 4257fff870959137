/// <summary>
/// Stand-in for the tray's hidden-string table: the table is not part of this project, so nothing
/// is decoded and each number gives the library's stable name for it.
/// </summary>
internal static class ResourceKeys
{
	internal static string br(int id)
	{
		return StringResolver.ResolveString(id);
	}
}
