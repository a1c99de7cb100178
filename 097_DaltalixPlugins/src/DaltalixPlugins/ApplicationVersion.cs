using System;

namespace Daltalix.Plugins
{
	[Serializable]
	public partial class ApplicationVersion
	{
		public string version = "0.0.0";
		public string build = "0";

		public ApplicationVersion(string version, string build)
		{
			this.version = version;
			this.build = build;
		}

		public string Version
		{
			get { return version; }
		}

		public string Build
		{
			get { return build; }
		}

		public string ToString()
		{
			return version + " " + build;
		}

		/// <summary>
		/// Method that returns 1 if this version is greater than the supplied version, -1 if it is lesser, and 0 if they are equal
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		public int compareTo(ApplicationVersion o)
		{
			int result = 0;

			// Int16.Parse throws on any segment that is not a number or is above 32767. Only
			// segments present in both strings are compared, so "1.2" and "1.2.7" tie here and the
			// build decides.
			string[] arr1 = version.Split(new char[] { '.' });
			// When the other version is null, every segment ties and only the builds are compared.
			string[] arr2 = o.Version != null ? o.Version.Split(new char[] { '.' }) : arr1;

			for (int c = 0; c < arr1.Length && c < arr2.Length; c++)
			{
				int n1 = Int16.Parse(arr1[c]);
				int n2 = Int16.Parse(arr2[c]);

				if (n1 < n2)
					return -1;

				if (n1 > n2)
					return 1;
			}

			int buildNumber1 = Int16.Parse(build);
			int buildNumber2 = Int16.Parse(o.Build);

			if (buildNumber1 < buildNumber2)
				return -1;

			if (buildNumber1 > buildNumber2)
				return 1;

			return result;
		}
	}
}
