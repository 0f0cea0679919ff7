/*
 * Base64Decode reverses Base64Encode, so any string survives a round trip through the pair.
 */
using System;
using System.Text;

namespace Graph.API
{
    public static class Utils
    {
        public static string Base64Encode(string plainText)
        {
            var encodedData = Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
            return encodedData;
        }

        public static string Base64Decode(string base64EncodedData)
        {
            // Throws FormatException on invalid Base64; malformed UTF-8 bytes become replacement
            // characters instead of throwing.
            var bytes = Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
