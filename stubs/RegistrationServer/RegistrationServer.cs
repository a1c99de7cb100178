// Stand-in for the vendor's registration and update-report server (register.php / update.php, not part of the
// repo): a small HttpListener program that accepts each GET, decodes the "p" parameter the way
// CopyProtectorLib.DataEncoding encodes it, logs the values and answers an empty body (= accepted).
// Usage: mono RegistrationServer.exe [prefix, default http://127.0.0.1:8085/] [log file] [--count N]
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace RegistrationServer
{
	public static class Program
	{
		private const string KEY = "HASH_SALT_PLACEHOLDER";

		public static int Main(string[] args)
		{
			string prefix = "http://127.0.0.1:8085/";
			string logFile = null;
			int count = -1;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--count" && i + 1 < args.Length) count = int.Parse(args[++i]);
				else if (args[i].StartsWith("http")) prefix = args[i].EndsWith("/") ? args[i] : args[i] + "/";
				else logFile = args[i];
			}

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			Log(logFile, "listening on " + prefix);
			while (count != 0)
			{
				HttpListenerContext context = listener.GetContext();
				string raw = context.Request.RawUrl;
				string line = DateTime.Now.ToString("s") + " " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath;
				try
				{
					line += " " + string.Join(" | ", Decode(Parameter(raw, "p")));
				}
				catch (Exception ex)
				{
					line += " undecodable: " + ex.Message;
				}
				Log(logFile, line);
				context.Response.StatusCode = 200;
				context.Response.ContentLength64 = 0;
				context.Response.Close();
				if (count > 0) count--;
			}
			listener.Stop();
			return 0;
		}

		/// <summary>The raw value of a query parameter (base64 keeps its '+' and '/').</summary>
		private static string Parameter(string rawUrl, string name)
		{
			int q = rawUrl.IndexOf('?');
			if (q < 0) throw new FormatException("no query");
			foreach (string pair in rawUrl.Substring(q + 1).Split('&'))
			{
				if (pair.StartsWith(name + "=")) return Uri.UnescapeDataString(pair.Substring(name.Length + 1));
			}
			throw new FormatException("no parameter " + name);
		}

		/// <summary>md5hex(base64(text) + key) followed by base64(text); text = base64 values joined by ';'.</summary>
		public static string[] Decode(string data)
		{
			string hash = data.Substring(0, 32);
			string encoded = data.Substring(32);
			StringBuilder expected = new StringBuilder();
			foreach (byte b in MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(encoded + KEY))) expected.Append(b.ToString("x2"));
			if (expected.ToString() != hash) throw new FormatException("hash does not match");
			string[] values = Encoding.UTF8.GetString(Convert.FromBase64String(encoded)).Split(';');
			for (int i = 0; i < values.Length; i++) values[i] = Encoding.UTF8.GetString(Convert.FromBase64String(values[i]));
			return values;
		}

		private static void Log(string logFile, string line)
		{
			Console.WriteLine(line);
			if (logFile != null) File.AppendAllText(logFile, line + Environment.NewLine);
		}
	}
}
