/*
 * Sends a web request to the given URL and returns the whole response body as text, closing the
 * response afterwards.
 */
using System.IO;
using System.Net;

namespace CopyProtectorLib {
	public class Remote
	{
		public Remote()
		{
		}

		public static string callRemoteURL(string url)
		{

				WebRequest webReq = (HttpWebRequest)WebRequest.Create(url);
				HttpWebResponse resp = (HttpWebResponse)(webReq.GetResponse());
				StreamReader readStream = new StreamReader(resp.GetResponseStream());
			
				string result = readStream.ReadToEnd();
				resp.Close();
				return result;
			}
	}
}
