/*
 * Serializable gradient directions: None at 0 and four directions numbered 1 to 4.
 */
using System;

namespace ZaldeZo
{
	[Serializable]
	public enum GradientStyles
	{
		None = 0,
		LeftToRight = 1,
		RightToLeft = 2,
		TopToBottom = 3,
		BottomToTop = 4,
    }
}
