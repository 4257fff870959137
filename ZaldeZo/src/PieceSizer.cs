internal struct PieceSizer
{
	/// <summary>
	/// Five integers; a default instance holds zero in each.
	/// </summary>
	public int Value1;
	public int Value2;
	public int Value3;
	public int Value4;
	public int Value5;
}
