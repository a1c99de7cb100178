/*
 * Provides static file helpers. Most of them catch any exception, show its message in an error box
 * and return a fallback, such as an empty string, null or nothing. SanitizeFileName, FileExists
 * and WriteStreamToFile do not catch, so their exceptions reach the caller.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;

namespace Daltalix.Common
{
	public static class FileOperations
	{
		/// <summary>
		/// Remove invalid path chars from a file name
		/// </summary>
		/// <param name="fileName">file name to sanitize</param>
		/// <returns>name of the file without path</returns>
		public static string SanitizeFileName(string fileName)
		{
			// Splitting on the invalid characters and joining the pieces drops those characters.
			// On Windows, "a/b:c.txt" becomes "abc.txt".
			return string.Concat(fileName.Split(Path.GetInvalidFileNameChars()));
		}
		
		public static void WriteTextToFile(string filename, string text, bool append)
		{
			try
			{
				// This creates an empty file first, so both branches below work on an existing
				// file.
				if(!File.Exists(filename))
				{
					using(StreamWriter sw = File.CreateText(filename))
					{
						sw.Close();
					}
				}

			
				// Appending adds the text plus a line break, while overwriting writes the text
				// exactly, with no line break.
				if(append)
				{
				    using(StreamWriter sw = File.AppendText(filename))
					{
						sw.WriteLine(text);
						sw.Close();
					}
				}
				else
				{
					File.WriteAllText(filename, text);
				}
			}
			catch (Exception ex)
			{
				Messages.Error(ex.Message);
			}
		}



		public static void AppendTextToFile(string filename, string text)
		{
			WriteTextToFile(filename, text, true);
		}


		public static void WriteBytesToFile(string filename, byte[] bytes)
		{
			try
			{
				File.WriteAllBytes(filename, bytes);
			}
			catch (Exception ex)
			{
				Messages.Error(ex.Message);
			}
		}


		public static string ReadTextFromFile(string filename)
		{
			try 
			{
				if (File.Exists(filename))
				{
					// FileShare.ReadWrite lets this read a file that another writer still holds
					// open. A missing file gives an empty string with no message.
					StreamReader reader =
						new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
					string file = reader.ReadToEnd();
					reader.Close();
					return file;
				}
			}
			catch (Exception ex)
			{
				Messages.Error(ex.Message);
			}

			return string.Empty;
		}


		public static byte[] ReadBytesFromFile(string filename)
		{
			try 
			{
				// On any failure the caller gets null, so the result must be checked.
				return File.ReadAllBytes(filename);
			}
			catch (Exception ex)
			{
				Messages.Error(ex.Message);
			}

			return null;
		}

        public static bool FileExists(string fileName) 
        {
            return File.Exists(fileName);
        }

        public static void CreateDirectory(string dir) 
        {
            try 
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }
            catch (Exception ex) 
            {
                Messages.Error(ex.Message);
            }
        }

        public static void WriteStreamToFile(Stream readStream, string filePath)
        {
            // FileMode.Create overwrites an existing file. Both streams are closed at the end, so
            // the caller hands over ownership of readStream.
            FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write);

            int bufferSize = 256;
            byte[] bytes = new byte[bufferSize];
            // The copy runs in 256-byte chunks until Read returns 0. Only the bytes actually read
            // are written each time.
            int count = readStream.Read(bytes, 0, bufferSize);
            while(count > 0)
            {
                fileStream.Write(bytes, 0, count);
                count = readStream.Read(bytes, 0, bufferSize);
            }

            readStream.Close();
            fileStream.Close();
        }
    }
}
