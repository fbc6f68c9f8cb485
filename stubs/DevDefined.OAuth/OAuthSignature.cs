// Stand-in for DevDefined.OAuth (OAuth 1.0a consumer library; not served): the signature of RFC 5849 section 3.4:
// the base string of method, URL and sorted parameters, signed by PLAINTEXT, HMAC-SHA1 or RSA-SHA1.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DevDefined.OAuth.Consumer
{
    /// <summary>
    /// Builds the signature base string from the method, the normalized URL and the percent-encoded
    /// parameters sorted by name, then by value. It signs that string with the consumer secret and
    /// token secret joined by '&amp;', and PLAINTEXT returns that key as it is. ParseForm and
    /// Encode read and write the name/value pairs on both sides.
    /// </summary>
    internal static class OAuthSignature
    {
        public static string BaseString(string method, Uri uri, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            var port = uri.IsDefaultPort ? "" : ":" + uri.Port;
            var url = uri.Scheme.ToLowerInvariant() + "://" + uri.Host.ToLowerInvariant() + port + uri.AbsolutePath;
            var normalized = parameters
                .Select(p => new KeyValuePair<string, string>(Encode(p.Key), Encode(p.Value)))
                .OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + p.Value);
            return method.ToUpperInvariant() + "&" + Encode(url) + "&" + Encode(string.Join("&", normalized));
        }

        public static string Sign(OAuthConsumerContext context, string tokenSecret, string baseString)
        {
            var key = Encode(context.ConsumerSecret) + "&" + Encode(tokenSecret);
            switch (context.SignatureMethod)
            {
                case "PLAINTEXT":
                    return key;
                case "HMAC-SHA1":
                    using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
                        return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
                case "RSA-SHA1":
                    var rsa = context.Key as RSA;
                    if (rsa == null) throw new InvalidOperationException("RSA-SHA1 needs the consumer's RSA private key.");
                    var formatter = new RSAPKCS1SignatureFormatter(rsa);
                    formatter.SetHashAlgorithm("SHA1");
                    using (var sha1 = SHA1.Create())
                        return Convert.ToBase64String(formatter.CreateSignature(sha1.ComputeHash(Encoding.ASCII.GetBytes(baseString))));
                default:
                    throw new NotSupportedException("Unknown OAuth signature method '" + context.SignatureMethod + "'.");
            }
        }

        /// <summary>
        /// Percent-encoding of RFC 3986: every byte of the UTF-8 form but the unreserved characters.
        /// </summary>
        public static string Encode(string value)
        {
            var result = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(value ?? ""))
            {
                var c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '.' || c == '_' || c == '~')
                    result.Append(c);
                else
                    result.Append('%').Append(b.ToString("X2"));
            }
            return result.ToString();
        }

        /// <summary>
        /// The name/value pairs of a query string or a form body.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> ParseForm(string text)
        {
            foreach (var pair in (text ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = pair.IndexOf('=');
                var name = separator < 0 ? pair : pair.Substring(0, separator);
                var value = separator < 0 ? "" : pair.Substring(separator + 1);
                yield return new KeyValuePair<string, string>(Decode(name), Decode(value));
            }
        }

        private static string Decode(string value)
        {
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }
    }
}
