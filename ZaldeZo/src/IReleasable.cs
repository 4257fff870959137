/*
 * Single-method contract for objects that offer a Release step.
 */
namespace ZaldeZo
{
	public interface IReleasable
	{
		void Release();
	}
}
