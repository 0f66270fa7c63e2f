using PCLStorage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Dordetro.Core.Extensions;
using static Xamarin.Essentials.Permissions;

namespace Dordetro.Core.Extensions
{
    public static class CommonExtensions
    {
        /// <summary>
        /// Returns the index of the item "t" in an IQueryable. It will return -1 if the item is not in the queryable.
        /// </summary>
        public static int IndexOf<T>(this IQueryable<T> queryable, T t)
        {
            int i = 0;
            while (i != queryable.Count())
            {
                if (queryable.ElementAt(i).Equals(t))
                    return i;
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Works similarly to .Equals, but if 'this' or the comparing string are null, it regards them as simply an empty string.
        /// </summary>
        public static bool StringEqualsAllowNull(this string str, string compareString)
        {
            // Null and "" compare equal, and the comparison is ordinal and case-sensitive.
            if ((str == null) && (compareString == null))
                return true;
            string strToCheck = str ?? "";
            string comparingString = compareString ?? "";

            return strToCheck.Equals(comparingString);
        }

        public static string ToUTF8String(this Stream stream, long length = -1, long startPosition = 0)
        {
            byte[] buffer = stream.ToByteArray(length, startPosition);
            return Encoding.UTF8.GetString(buffer, 0, buffer.Length);
        }

        public static byte[] ToByteArray(this Stream stream, long length = -1, long startPosition = 0)
        {
            // The stream must be seekable, since Position and Length are used.
            stream.Position = startPosition;
            if (length == -1)
                length = stream.Length - startPosition;
            var buffer = new byte[length];
            long totalBytesRead = 0;

            while (totalBytesRead < length)
            {
                // A stream that ends early stops the loop, leaving the rest of the buffer zeroed.
                int read = stream.Read(buffer, (int)totalBytesRead, Convert.ToInt32(length - totalBytesRead));
                if (read == 0)
                    break;
                totalBytesRead += read;
            }
            return buffer;
        }

        static public void CopyStream(this Stream input, Stream output, int bytes)
        {
            byte[] buffer = new byte[32768];
            int read;
            // Stops after the requested byte count or at end of input, whichever comes first; a
            // short input is not reported.
            while (bytes > 0 &&
                   (read = input.Read(buffer, 0, Math.Min(buffer.Length, bytes))) > 0)
            {
                output.Write(buffer, 0, read);
                bytes -= read;
            }
        }

        // based The Old New Thing: https://blogs.msdn.microsoft.com/oldnewthing/20131121-00/?p=3923
        public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> source, int N)
        {
            // Enumerates the source twice, and N larger than the count yields the whole sequence.
            return source.Skip(Math.Max(0, source.Count() - N));
        }

        public static string FixExtensions(this string obj)
        {
            return obj.Replace('/', PortablePath.DirectorySeparatorChar)
                .Replace('\\', PortablePath.DirectorySeparatorChar);
        }

        public static string RemoveRootDirectory(this string obj)
        {
            // Every "../" is removed, not only the leading one, e.g. "../a/../b" becomes "a/b".
            if (obj.StartsWith("../"))
                return obj.Replace("../", "");
            if (obj.StartsWith("..\\"))
                return obj.Replace("..\\", "");
            return obj;
        }

        public static string RemoveFileFromFolderPath(this string obj)
        {
            if (obj.Contains(PortablePath.DirectorySeparatorChar.ToString()))
            {
                var parts = obj.Split(PortablePath.DirectorySeparatorChar);
                // The last segment is treated as a file only if it contains a dot, so a folder
                // named "v1.2" is dropped too.
                if (parts[parts.Length - 1].Contains("."))
                {
                    if (parts.Length > 1)
                    {
                        return string.Join(PortablePath.DirectorySeparatorChar.ToString(), parts.Take(parts.Length - 1));
                    }
                }
            }
            return obj;
        }

        /// <summary>
        /// This will check against all string properties of the 
        /// class and see if it contains the string we search for.
        /// </summary>
        public static bool CheckForStringMatch(this object obj, string str, bool caseSensitive = false)
        {
            // Empty search text matches any object; null search text throws.
            if (str.Length == 0) return true;
            if (!caseSensitive)
                str= str.ToLower();
            // Includes non-public and inherited properties, and an indexed string property would
            // throw on GetValue.
            var props = obj.GetType().GetRuntimeProperties();
            foreach (var prop in props)
            {
                if (prop.PropertyType == typeof(string))
                {
                    string val = (string)prop.GetValue(obj);
                    if (val == null)
                        continue;
                    if (!caseSensitive)
                    {
                        val = val.ToLower();
                    }
                    if (val.Contains(str))
                        return true;
                }
            }
            return false;
        }

        public static bool ContainsAny(this string haystack, params string[] needles)
        {
            foreach (string needle in needles)
            {
                // Matching is ordinal and case-sensitive; an empty needle always matches.
                if (haystack.Contains(needle))
                    return true;
            }

            return false;
        }

        /// <param name="dateTime"></param>
        /// <returns>The UTC epoch time in seconds</returns>
        public static long GetUTCEpochTime(this DateTime dateTime)
        {
            // The dateTime argument is converted to UTC; an unspecified kind is treated as local.
            return (long)(dateTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
        }

        /// <param name="dateTime"></param>
        /// <returns>The UTC epoch time in milliseconds</returns>
        public static long GetUTCEpochTimeMS(this DateTime dateTime)
        {
            // The dateTime argument is converted to UTC, as in GetUTCEpochTime.
            return (long)(dateTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds;
        }
    }
}
