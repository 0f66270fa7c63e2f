using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Dordetro.Core.Extensions
{
    public static class UrlExtensions
    {
        /// <summary>
        /// Merges parameters into the URL's query; keys already in the dictionary override those in
        /// the URL. The passed dictionary is modified.
        /// </summary>
        public static string UpdateQueryString(this string url, Dictionary<string, string> parameters, bool ignoreFormatting = false)
        {
            // Malformed URLs are returned unchanged unless ignoreFormatting is set.
            if (!ignoreFormatting && !Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute))
            {
                return url;
            }

            if (url.IndexOf('?') == -1)
            {
                return AddParametersToUrlString(url, parameters);
            }

            string[] splitUrlOne = url.Split(new [] { '?' }, 2);
            Dictionary<string, string> paramsInUrl = GetParameters(splitUrlOne[1]);
            foreach (var parameter in paramsInUrl)
            {
                if (!parameters.ContainsKey(parameter.Key))
                {
                    parameters.Add(parameter.Key, parameter.Value);
                }
            }

            return AddParametersToUrlString(splitUrlOne[0], parameters);
        }

        private static Dictionary<string, string> GetParameters(string str)
        {
            // Splits on '=' only, so "a=1&b=2" gives pairs (a, "1&b") and (2 is dropped); an odd
            // trailing piece is ignored.
            string[] splitParams = str.Split(new [] { '=' });
            var parameters = new Dictionary<string, string>();
            for (int i = 0; i != splitParams.Length; i += 2)
            {
                if (i + 1 >= splitParams.Length)
                {
                    break;
                }

                // Add throws if the same key appears twice.
                parameters.Add(splitParams[i], splitParams[i + 1]);
            }

            return parameters;
        }

        private static string AddParametersToUrlString(string url, Dictionary<string, string> parameters)
        {
            var builder = new StringBuilder($"{url}?");
            foreach (var parameter in parameters)
            {
                // Keys and values are HTML-encoded, not URL-encoded.
                builder.Append($"{WebUtility.HtmlEncode(parameter.Key)}={WebUtility.HtmlEncode(parameter.Value)}&");
            }
            // Removes the trailing '&'; with no parameters there is none, and LastIndexOf returns
            // -1, so Remove throws.
            int lastindex = builder.ToString().LastIndexOf('&');
            return builder.Remove(lastindex, 1).ToString();
        }
    }
}
