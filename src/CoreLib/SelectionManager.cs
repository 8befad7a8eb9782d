/*
 * Produces compact text identifiers from GUIDs by z-base-32 encoding their 16 bytes, and offers a
 * helper that does this for a new random GUID.
 */
using System;
using System.CodeDom;
using System.Text;
using Wiry.Base32;

namespace CoreLib
{
    public static class SelectionManager
    {
        public static string QuoteDirectory(this Guid guid)
        {
            Base32Encoding zBase = Base32Encoding.ZBase32;
            // ToByteArray uses the Guid's internal byte order, with the first three fields
            // little-endian, so the text differs from encoding the bytes of the hex form in order.
            var bytes = guid.ToByteArray();
            string text = zBase.GetString(bytes);
            return text;
        }

        public static string AllocateDirectory()
        {
            return SelectionManager.QuoteDirectory(Guid.NewGuid());
        }
    }
}
