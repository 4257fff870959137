/*
 * Returns true or false for a file given as a string.
 */
namespace ZaldeZo
{
	public interface IRepositoryCriteria
	{
		bool Check(string file);
	}
}
