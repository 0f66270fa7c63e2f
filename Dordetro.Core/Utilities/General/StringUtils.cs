/*
 * String helpers for timestamps and file paths. They resolve absolute paths and relative folders
 * with Uri, swap path separators per platform, and list every ancestor folder of a file name split
 * on the storage library's separator character.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PCLStorage;
using Xamarin.Forms;

namespace Dordetro.Core.Utilities.General
{
    public static class StringUtils
    {
        /// <summary>
        /// Uses local time, formatted like "05-03-2021, 14:07:09".
        /// </summary>
        public static string Timestamp => string.Format("{0:dd-MM-yyyy, HH:mm:ss}", DateTime.Now);
        public static char Separator => PortablePath.DirectorySeparatorChar;

        private static string FolderPathByAbsolutePath(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public static string CalculateAbsolutePathFromRelative(string currentUri, string relativePath)
        {
            Uri UriCurrent = new Uri(currentUri);
            Uri absoluteUri = new Uri(UriCurrent, relativePath);

            return absoluteUri.AbsolutePath;
        }

        /// <summary>
        /// Corrects the name of the file for mixed cases.
        /// </summary>
        /// <returns>The seperator.</returns>
        /// <param name="fileName">File name.</param>
        public static string CorrectSeperator(string fileName)
        {
            // OnPlatform takes its values in the order iOS, Android, Windows, so iOS and Android
            // get forward slashes and only the third platform gets backslashes.
            return Xamarin.Forms.Device.OnPlatform(
                fileName.Replace("\\", "/"),
                fileName.Replace("\\", "/"),
                fileName.Replace("/", "\\")
            );
        }

        public static string[] GetPotentialFolders(string fileName)
        {
            // A name without the separator has no folders and yields an empty array.
            if (fileName.IndexOf(Separator) != -1)
            {
                string[] splitName = fileName.Split(Separator);
                var splitFolders = new List<String>();
                StringBuilder currentFolder = new StringBuilder();

                // The last segment is the file itself, so it is skipped. For example, "a/b/c.txt"
                // yields "a" and then "a/b", each prefix building on the one before.
                for (int i = 0; i < splitName.Length - 1; i++)
                {
                    if (i != 0)
                    {
                        currentFolder.Append(Separator);
                    }

                    currentFolder.Append(splitName[i]);
                    splitFolders.Add(currentFolder.ToString());
                }

                return splitFolders.ToArray();
            }
            else
            {
                return new string[0];
            }
        }

        public static string MakeRelativePath(string fromPath, string toPath)
        {
            string relativeAttempt = new Uri(fromPath).MakeRelativeUri(new Uri(toPath)).OriginalString;

            return relativeAttempt.Substring(0, relativeAttempt.LastIndexOf('/') + 1);
        }
    }
}
