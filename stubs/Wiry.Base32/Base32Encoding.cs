// Stands in for Wiry.Base32 (not served by any registry): z-base-32 encoding handed on to SimpleBase.
namespace Wiry.Base32
{
    public class Base32Encoding
    {
        public static Base32Encoding ZBase32 { get; } = new Base32Encoding();

        /// <summary>
        /// Encodes without padding.
        /// </summary>
        public string GetString(byte[] data)
        {
            return SimpleBase.Base32.ZBase32.Encode(data, false);
        }
    }
}
