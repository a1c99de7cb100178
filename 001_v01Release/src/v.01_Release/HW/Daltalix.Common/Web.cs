using System.IO;
using System.Net;

namespace Daltalix.Common
{
	public class Web
	{
		private const int TIMEOUT_MS = 15000;

		/// <summary>
		/// Sends an HTTP GET to the address and returns the body of the answer (the distribution server answers
		/// an empty body when it accepted the report). Network errors are thrown as WebException.
		/// </summary>
		public static string WebPageRequest(string url)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "GET";
			request.Timeout = TIMEOUT_MS;
			request.ReadWriteTimeout = TIMEOUT_MS;

			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			{
				using (StreamReader reader = new StreamReader(response.GetResponseStream()))
				{
					return reader.ReadToEnd();
				}
			}
		}
	}
}
