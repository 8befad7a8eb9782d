/*
 * Read-only contract exposing an ID string and a display name string.
 */
namespace CoreLib
{
    public interface StoreList
    {
        string ID { get; }
        string DisplayName { get; }
    }
}
