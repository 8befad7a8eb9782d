using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
    /// <summary>
    /// Password encryption of byte blocks and files: AES-256-CBC, key = SHA-256 of the UTF-8
    /// password, a random IV written in front of the cipher text.
    /// </summary>
    public static class FunctionInvokerDirectoryTable
    {
        /// <summary>Encrypts the bytes.</summary>
        public static byte[] DisposeAddin(byte[] currentFilter, string logMap)
        {
            using (var aes = Create(logMap))
            {
                aes.GenerateIV();
                using (var enc = aes.CreateEncryptor())
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    var cipher = enc.TransformFinalBlock(currentFilter, 0, currentFilter.Length);
                    output.Write(cipher, 0, cipher.Length);
                    return output.ToArray();
                }
            }
        }

        /// <summary>Decrypts bytes made by DisposeAddin; gives null when they cannot be decrypted.</summary>
        public static byte[] ViewOutline(byte[] currentFilter, string logMap)
        {
            try
            {
                using (var aes = Create(logMap))
                using (var dec = aes.CreateDecryptor(aes.Key, currentFilter[..16]))
                    return dec.TransformFinalBlock(currentFilter, 16, currentFilter.Length - 16);
            }
            catch (CryptographicException) { return null; }
            catch (System.ArgumentException) { return null; }
        }

        /// <summary>Encrypts the file at currentFilter into the file logMap.</summary>
        public static void PublishAssembly(string currentFilter, string logMap, string idToken)
        {
            File.WriteAllBytes(logMap, DisposeAddin(File.ReadAllBytes(currentFilter), idToken));
        }

        private static Aes Create(string password)
        {
            var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(password));
            return aes;
        }
    }
}
