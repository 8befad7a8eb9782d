namespace CoreLib
{
    /// <summary>
    /// Holds one helper that builds an echo payload of a given length.
    /// </summary>
    internal sealed class StoreResolver
    {
        internal static byte[] AllocateDirectory(int currentFilter, byte[] logMap)
        {
            // The cargo is repeated to fill the payload; with no cargo the payload is spaces, as
            // the IPv4 sender fills it.
            byte[] payload = new byte[currentFilter];
            for (int i = 0; i < payload.Length; i++)
                payload[i] = logMap == null || logMap.Length == 0 ? (byte)32 : logMap[i % logMap.Length];
            return payload;
        }
    }
}
