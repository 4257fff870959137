/// <summary>
/// Holds one integer for each piece size name, Tiny through Huge, matching
/// StillMosaicPieceSizeType.
/// </summary>
internal struct PieceSizer
{
	public int Tiny;
	public int Small;
	public int Medium;
	public int Big;
	public int Huge;
}
