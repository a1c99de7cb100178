#region

using System;
using System.IO;
using System.Runtime.CompilerServices;

#endregion

namespace CopyProtectorLib
{
    public static class FileOperations
    {
        /// <summary>
        ///     Writes text to file.
        /// </summary>
        /// <param name="filename">File name</param>
        /// <param name="text">Text to write to file</param>
        /// <param name="append">Indicates whether text must be appended to file or replace it with new text</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteTextToFile(string filename, string text, bool append)
        {
            try
            {
                if (!File.Exists(filename))
                {
                    using (StreamWriter sw = File.CreateText(filename))
                    {
                        sw.Close();
                    }
                }

                if (append)
                    using (StreamWriter sw = File.AppendText(filename))
                    {
                        sw.WriteLine(text);
                        sw.Close();
                    }
                else
                    File.WriteAllText(filename, text);
            }
            catch (Exception ex)
            {
                Messages.Error(ex.Message);
            }
        }

        /// <summary>
        ///     Appends text to file.
        /// </summary>
        /// <param name="filename">File name</param>
        /// <param name="text">Text to append</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AppendTextToFile(string filename, string text)
        {
            WriteTextToFile(filename, text, true);
        }

        /// <summary>
        ///     Writes bytes to file.
        /// </summary>
        /// <param name="filename">File name</param>
        /// <param name="bytes">Bytes to write.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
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

        /// <summary>
        ///     Reads text from file.
        /// </summary>
        /// <param name="filename">File to read text from</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ReadTextFromFile(string filename)
        {
            try
            {
                if (File.Exists(filename))
                    return File.ReadAllText(filename);
            }
            catch (Exception ex)
            {
                Messages.Error(ex.Message);
            }

            return string.Empty;
        }

        /// <summary>
        ///     Reads bytes from file.
        /// </summary>
        /// <param name="filename">File to read bytes from</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] ReadBytesFromFile(string filename)
        {
            try
            {
                return File.ReadAllBytes(filename);
            }
            catch (Exception ex)
            {
                Messages.Error(ex.Message);
            }

            return null;
        }

        /// <summary>
        ///     Checks if file exists.
        /// </summary>
        /// <param name="fileName">File name to check</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool FileExists(string fileName)
        {
            return File.Exists(fileName);
        }

        /// <summary>
        ///     Deletes the file.
        /// </summary>
        /// <param name="fileName">File to delete</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DeleteFile(string fileName)
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Creates directory structure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CreateDirectory(string dir)
        {
            try
            {
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
            }
            catch (Exception ex)
            {
                Messages.Error(ex.Message);
            }
        }
    }
}
