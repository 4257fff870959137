/*
 * Social network choices: Unknown at 0 and two named networks at 1 and 2.
 */
namespace ZaldeZo
{
	public enum SocialNetworks
	{
		Unknown = 0,
		Facebook = 1,
		Twitter = 2,
	}
}
