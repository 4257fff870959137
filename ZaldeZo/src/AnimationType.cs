using System;

namespace ZaldeZo
{
	[Serializable]
	public enum AnimationType
	{
		/// <summary>
		/// Linear
		/// </summary>
		Linear = 0,
		/// <summary>
		/// Parameter curve
		/// </summary>
		EaseIn = 1,
		/// <summary>
		/// Parameter curve
		/// </summary>
		EaseOut = 2,
		/// <summary>
		/// Parameter curve
		/// </summary>
		FastEaseIn = 3,
		/// <summary>
		/// Parameter curve
		/// </summary>
		FastEaseOut = 4,
		/// <summary>
		/// Parameter curve
		/// </summary>
		EaseInOut = 5,
		/// <summary>
		/// Parameter curve
		/// </summary>
		EaseOutIn = 6,
	}
}
