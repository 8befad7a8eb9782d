namespace CoreLib
{
    /// <summary>
    /// Holds the CRC-32 (IEEE, reflected polynomial 0xEDB88320) used for trace-file checksums.
    /// </summary>
    internal sealed class ActionContext
    {
        internal static uint AllocateDirectory(byte[] currentFilter)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in currentFilter)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }
}
