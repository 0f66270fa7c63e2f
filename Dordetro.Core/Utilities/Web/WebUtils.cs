/*
 * Builds request data from objects. It turns properties marked with [JsonProperty] into key/value
 * pairs or a URL-encoded query string, checks URLs, and escapes long strings in 32000-character
 * chunks.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Dordetro.Core.Utilities.Web
{
    public static class WebUtils
    {
        public static bool CheckURLValid(string source)
        {
            Uri result;
            // Only absolute URIs count, so a relative path returns false.
            return Uri.TryCreate(source, UriKind.Absolute, out result);
        }

        public static KeyValuePair<string, string>[] JsonObjectToKeyValuePairs(object jsonObject)
        {
            var properties = new List<KeyValuePair<string, string>>();

            foreach (PropertyInfo property in jsonObject.GetType().GetRuntimeProperties())
            {
                // Properties without the attribute are skipped, and the key is the attribute's
                // PropertyName rather than the C# property name.
                if (property.GetCustomAttribute<JsonPropertyAttribute>(true) != null)
                {
                    string key = property.GetCustomAttribute<JsonPropertyAttribute>(true).PropertyName;
                    // Non-string values, such as numbers or booleans, become empty strings, as do
                    // nulls.
                    string value = property.GetValue(jsonObject) as string ?? "";

                    properties.Add(new KeyValuePair<string, string>(key, value));
                }
            }

            return properties.ToArray();
        }

        public static string JsonObjectToUriString(object jsonObject)
        {
            var properties = new Dictionary<string, string>();

            foreach (PropertyInfo property in jsonObject.GetType().GetRuntimeProperties())
            {
                if (property.GetCustomAttribute<JsonPropertyAttribute>(true) != null)
                {
                    string key = property.GetCustomAttribute<JsonPropertyAttribute>(true).PropertyName;
                    string value = property.GetValue(jsonObject) as string ?? "";

                    // Dictionary.Add throws when two properties map to the same key, whereas the
                    // array form above keeps duplicates.
                    properties.Add(key, value);
                }
            }

            // For example, properties "a" = "x y" and "b" = null produce "a=x%20y&b=".
            return String.Join("&", properties.Select(c => EscapeUri(c.Key) + "=" + EscapeUri(c.Value)));
        }

        public static string KeyValuePairToUriString(KeyValuePair<string, string>[] values)
        {
            // Pair order is kept and duplicate keys are allowed.
            return String.Join("&", values.Select(c => EscapeUri(c.Key) + "=" + EscapeUri(c.Value)));
        }

        public static string EscapeUri(string stringToEscape)
        {
            if (stringToEscape.Length < 32000)
                return Uri.EscapeDataString(stringToEscape);

            StringBuilder sb = new StringBuilder();

            // For a 70000-character string, loops is 2. The chunks are characters 0–31999, then
            // 32000–63999, then the remaining 64000–69999. When the length is an exact multiple of
            // 32000, the last chunk is empty.
            int loops = stringToEscape.Length / 32000;
            for (int i = 0; i <= loops; i++)
            {
                if (i < loops)
                {
                    sb.Append(Uri.EscapeDataString(stringToEscape.Substring(32000 * i, 32000)));
                }
                else
                {
                    sb.Append(Uri.EscapeDataString(stringToEscape.Substring(32000 * i)));
                }
            }
            return sb.ToString();
        }
    }
}
