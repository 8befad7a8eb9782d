using System;

namespace Utils
{
    /// <summary>Bytes to text and back for storing binary data in settings (base64).</summary>
    public static class MethodScopeDirectoryTable
    {
        public static string QuoteDirectory(byte[] currentFilter) => Convert.ToBase64String(currentFilter);

        public static byte[] AllocateDirectory(string currentFilter) => Convert.FromBase64String(currentFilter);
    }
}
