/*
 * Turns string values into one outgoing text: each value is UTF-8 Base64 encoded and the pieces
 * are joined with semicolons, then EncryptString Base64 encodes the whole again and prefixes an
 * MD5 hex digest of it plus a fixed key.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace CopyProtectorLib{
	public class DataEncoding{
		public static string EncodeDataForSending(string[] values)
		{
			int i;
			String temp;
			StringBuilder build;

			build = new StringBuilder();
			for (i = 0; i < values.Length; i++) {
				temp = values[i];
				build.AppendFormat("{0}{1}", EncodeToBase64(temp), ";");
			}

			// Removes the trailing separator, so ["a","b"] gives "YQ==;Yg==".
			if (build.Length >= ";".Length) {
				build.Remove(build.Length - ";".Length, ";".Length);
			}
			return EncryptString(build.ToString());

		} // end method EncodeDataForSending




		public static string EncryptString(string text)
		{
			string key, temp;
			temp = EncodeToBase64(text);
			key = "HASH_SALT_PLACEHOLDER";
			// create MD5 hash of the encoded text and the key
			byte[] ukey = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(temp + key));

			// The 16 hash bytes become a fixed 32-character lowercase hex prefix.
			StringBuilder sbKey = new StringBuilder();
			for (int i = 0; i < ukey.Length; i++) {
				sbKey.Append(ukey[i].ToString("x2"));
			}
			return sbKey.ToString() + temp;
		}
		public static string EncodeToBase64(string text)
		{

			return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

		}
	}


}
