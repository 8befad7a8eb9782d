using System;
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
    /// <summary>
    /// Keyed signatures of content: HMAC-SHA256 over the bytes with the UTF-8 key.
    /// </summary>
    public static class ConnectionStackDirectoryTable
    {
        /// <summary>The base64 signature of the data.</summary>
        public static string AllocateDirectory(byte[] currentFilter, string logMap)
        {
            return Convert.ToBase64String(Sign(currentFilter, logMap));
        }

        /// <summary>True only when the signature is the data's signature under the key.</summary>
        public static bool PublishAssembly(byte[] currentFilter, byte[] logMap, string idToken)
        {
            if (currentFilter == null || logMap == null || idToken == null) return false;
            return CryptographicOperations.FixedTimeEquals(Sign(currentFilter, idToken), logMap);
        }

        private static byte[] Sign(byte[] data, string key)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
                return hmac.ComputeHash(data);
        }
    }
}
