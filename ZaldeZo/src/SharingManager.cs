/*
 * Opens a social-network sharing page in the default browser and records the share, with network
 * and source, in usage statistics.
 */
using System;

using System.Windows.Forms;
using ZaldeZo;
using ZaldeZo.Properties;

namespace ZaldeZo
{
	public static class SharingManager
	{
		/// <summary>
		/// Each member's integer value, not its name, goes into the URL and the statistics, so
		/// reordering members changes what is reported.
		/// </summary>
		public enum Sources
		{
			SharingControl,
			SharingForm,
			TrayIcon
		}

		public static void Share(SocialNetworks socialNetwork, Sources source)
		{
			string version = Application.ProductVersion;
			int productId = UsageStatisticsManager.ProductID;

			string url = string.Format(Strings.SharingUrl, new object[] { socialNetwork.ToString().ToLower(), productId, version, ((int)source).ToString() });
			Services.OpenUrl(url);

			UsageStatisticsManager.AddUsageInformation(1, 9, 2, new UsageParameter(UsageStatisticsManager.ParameterSocialNetworkName, socialNetwork.ToString()), new UsageParameter(UsageStatisticsManager.ParameterSharingSource, ((int)source).ToString()));
		}
	}
}
