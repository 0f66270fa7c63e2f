/*
 * Merges a dictionary of query parameters into a URL string. UpdateQueryString parses any existing
 * query with GetParameters and adds the pairs the caller did not supply. It then rebuilds the URL
 * through AddParametersToUrlString, so supplied values win over existing ones.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Dordetro.Core.Extensions
{
    public static class UrlExtensions
    {
        public static string UpdateQueryString(this string url, Dictionary<string, string> parameters, bool ignoreFormatting = false)
        {
            // A string that is not a well-formed URI comes back unchanged unless ignoreFormatting
            // is set.
            if (!ignoreFormatting && !Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute))
            {
                return url;
            }

            // No '?' means no existing query, so the parameters are simply appended.
            if (url.IndexOf('?') == -1)
            {
                return AddParametersToUrlString(url, parameters);
            }

            string[] splitUrlOne = url.Split(new [] { '?' }, 2);
            // Splits at the first '?' only; e.g. "page?a=1&b=2" with {a: 9} keeps a=9 and adds b=2
            // to the new query.
            Dictionary<string, string> paramsInUrl = GetParameters(splitUrlOne[1]);
            foreach (var parameter in paramsInUrl)
            {
                if (!parameters.ContainsKey(parameter.Key))
                {
                    // This adds to the caller's dictionary, so it holds the merged set afterwards.
                    parameters.Add(parameter.Key, parameter.Value);
                }
            }

            return AddParametersToUrlString(splitUrlOne[0], parameters);
        }

        private static Dictionary<string, string> GetParameters(string str)
        {
            // Splits on '&' into pairs, then each pair on its first '='; a piece without '=' is
            // ignored.
            string[] splitParams = str.Split(new [] { '&' });
            var parameters = new Dictionary<string, string>();
            for (int i = 0; i != splitParams.Length; i++)
            {
                string[] pair = splitParams[i].Split(new [] { '=' }, 2);
                if (pair.Length < 2)
                {
                    continue;
                }

                // A key repeated in the query makes Add throw ArgumentException.
                parameters.Add(WebUtility.UrlDecode(pair[0]), WebUtility.UrlDecode(pair[1]));
            }

            return parameters;
        }

        private static string AddParametersToUrlString(string url, Dictionary<string, string> parameters)
        {
            var builder = new StringBuilder($"{url}?");
            foreach (var parameter in parameters)
            {
                // Keys and values are URL-encoded.
                builder.Append($"{WebUtility.UrlEncode(parameter.Key)}={WebUtility.UrlEncode(parameter.Value)}&");
            }
            // Removes the trailing '&'; with no parameters the url is returned without a '?'.
            int lastindex = builder.ToString().LastIndexOf('&');
            return parameters.Count == 0 ? url : builder.Remove(lastindex, 1).ToString();
        }
    }
}
