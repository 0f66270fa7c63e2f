/*
 * Computes Base64 digests for signing HTTP requests. GenerateBodyHash reads a request body and
 * returns its SHA-1 hash. CreateHMACString joins url, timestamp and body into one string and signs
 * it with HMAC-SHA1, keyed by dkey. Both convert text to ISO-8859-1 bytes, so characters outside
 * that set are replaced by '?' before hashing.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Dordetro.Core.Utilities.Crypto
{
    /// <summary>
    /// Class to generate the HMAC to be used in the Authorization of the HTTP Requests.
    /// </summary>
    public class HMACUtils
    {
        public static readonly Encoding ISO_8859_1 = Encoding.GetEncoding("ISO-8859-1");

        public static async Task<string> GenerateBodyHash(HttpContent content)
        {
            if (content != null)
            {
                string body         = await content.ReadAsStringAsync();
                var sha1            = new SHA1CryptoServiceProvider();
                // The body is re-encoded as ISO-8859-1 rather than in the content's own charset,
                // so the hash matches only if the other side encodes the same way.
                string bodyHash     = Convert.ToBase64String(sha1.ComputeHash(ISO_8859_1.GetBytes(body)));
                return bodyHash;
            }
            else
            {
                // Null content yields null, not the hash of an empty body.
                return null;
            }
        }

        public static string CreateHMACString(string url, string ts, string dkey, string body = "")
        {
            // The parts are joined with no separator, so the order url, ts, body must match the
            // verifying side; with the default body the signed string is just url plus ts.
            string hmacString = url + ts + body;
            byte[] hash = EncodeHMACSHA1(hmacString, dkey);
            string hashAsString = Convert.ToBase64String(hash);
            return hashAsString;
        }

        private static byte[] EncodeHMACSHA1(string message, string secret)
        {
            HMACSHA1 hmac = new HMACSHA1(ISO_8859_1.GetBytes(secret));
            byte[] hash = hmac.ComputeHash(ISO_8859_1.GetBytes(message));

            return hash;
        }

    }
}
