/// <summary>
/// Two unsigned 32-bit fields, a size and a time, kept in declaration order.
/// </summary>
internal struct LastInputInfo
{
	public uint cbSize;
	public uint dwTime;
}
