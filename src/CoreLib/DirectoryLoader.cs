/*
 * Contract with a byte-array getter and setter plus a read-only EncryptionKey string; BitmapTable
 * exposes a sequence of these.
 */
namespace CoreLib
{
    public interface DirectoryLoader
    {
        byte[] QuoteDirectory();
        void AllocateDirectory(byte[] currentFilter);
        string EncryptionKey { get; }
    }
}
