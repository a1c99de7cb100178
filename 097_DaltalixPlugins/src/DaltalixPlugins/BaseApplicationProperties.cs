/*
 * Stores serializable application settings and a list of recently opened files. The list is a
 * SortedList keyed by the time each path was added, so the oldest path sorts first. Adding a path
 * moves it to the newest slot and trims the list to seven, and reading the list returns paths
 * newest first.
 */
using System;
using System.Collections.Generic;

namespace Daltalix.Plugins
{
	[Serializable]
	public partial class BaseApplicationProperties
	{
		private SortedList<DateTime, string> recentlyOpenedFiles;
		private string certifier;
		private string institute;
		private int width;
		private int height;
		private string culture;
		private ApplicationVersion applicationVersion;

		public ApplicationVersion AppVersion
		{
			get { return applicationVersion; }
			set { applicationVersion = value; }
		}

		public string Institute
		{
			get { return institute; }
			set { institute = value; }
		}

		public string Certifier
		{
			get { return certifier; }
			set { certifier = value; }
		}

		public string Culture
		{
			get { return culture; }
			set { culture = value; }
		}

		public void AddToRecentlyOpenedFilesList(string filepath)
		{
			int overFlow = 0;

			if (filepath == null)
				return;

			if (recentlyOpenedFiles == null)
				recentlyOpenedFiles = new SortedList<DateTime, string>();

			// Removes an earlier entry for the same path so that it is re-added as the newest
			// entry instead of appearing twice; breaking at once avoids going on enumerating a
			// modified list.
			foreach (KeyValuePair<DateTime, string> kvp in recentlyOpenedFiles)
			{
				if (kvp.Value == filepath)
				{
					recentlyOpenedFiles.Remove(kvp.Key);
					break;
				}
			}

			// Add throws ArgumentException if DateTime.Now matches an existing key, and in that
			// case the path is not stored.
			try
			{
				recentlyOpenedFiles.Add(DateTime.Now, filepath);
			}
			catch (ArgumentException) { }

			// Adding an eighth distinct path gives overFlow 1, so RemoveAt(0) drops the oldest
			// entry.
			overFlow = recentlyOpenedFiles.Count - 7;
			if (overFlow > 0)
			{
				for (int i = 0; i < overFlow; i++)
				{
					recentlyOpenedFiles.RemoveAt(0);
				}
			}
		}

		/// <summary>
		/// Fills an array of string with the values saved in the recently opened files list
		/// </summary>
		/// <returns></returns>
		public string[] GetRecentlyOpenedFilesList()
		{
			string[] recentFiles;
			int fileCount;

			if (recentlyOpenedFiles != null)
			{
				IList<string> files = recentlyOpenedFiles.Values;
				fileCount = files.Count;
				recentFiles = new string[fileCount];

				foreach (string value in files)
				{
					// Values run from oldest to newest, so filling the array from the end returns
					// paths a, b, c as c, b, a.
					recentFiles[--fileCount] = value;
				}
			}
			else
				recentFiles = new string[0];

			return recentFiles;
		}

		public int Width
		{
			get { return width; }
			set { width = value; }
		}

		public int Height
		{
			get { return height; }
			set { height = value; }
		}

		public BaseApplicationProperties()
		{
			recentlyOpenedFiles = new SortedList<DateTime, string>();
			culture = "en-US";
			certifier = "";
			institute = "";
		}
	}
}
