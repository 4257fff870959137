/*
 * Shared network helpers: choose a server address that an environment variable can override, test
 * a URL with an HTTP GET, and open a URL through the shell.
 */
using System.Diagnostics;
using System.Net;

namespace ZaldeZo
{
	public static class Services
	{
		/// <summary>
		/// A server's address: the environment variable named points it elsewhere, such as at
		/// this machine; without it, the address given.
		/// </summary>
		public static string ServerAddress(string variable, string address)
		{
			string setting = System.Environment.GetEnvironmentVariable(variable);
			return string.IsNullOrEmpty(setting) ? address : setting;
		}

		public static bool IsConnectionAvailable(string server)
		{
			string statusDescription;
			return IsConnectionAvailable(server, out statusDescription);
		}

		/// <summary>
		/// Returns true only for an HTTP 200 reply. GetResponse throws WebException for error
		/// statuses and unreachable hosts, and that message becomes statusDescription. An empty or
		/// null server gives false with an empty description.
		/// </summary>
		public static bool IsConnectionAvailable(string server, out string statusDescription)
		{
			statusDescription = string.Empty;

			if (string.IsNullOrEmpty(server))
			{
				return false;
			}

			try
			{
				HttpWebRequest http = (HttpWebRequest)WebRequest.Create(server);
				HttpWebResponse response = (HttpWebResponse)http.GetResponse();
				statusDescription = response.StatusDescription;

				if (response.StatusCode == HttpStatusCode.OK)
				{
					response.Close();
					return true;
				}
				else
				{
					response.Close();
					return false;
				}
			}
			catch (WebException e)
			{
				statusDescription = e.Message;
				return false;
			}
		}

		public static void OpenUrl(string url)
		{
			try
			{
				// Starting a URL hands it to its default handler, such as the browser; any failure
				// is ignored, so callers get no signal.
				Process.Start(url);
			}
			catch
			{
			}
		}
	}
}
