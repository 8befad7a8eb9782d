/*
 * Void callback type taking one session ID string; ServerType declares two events of this type.
 */
namespace CoreLib
{
    public delegate void BookmarkSite(string sessionID);
}
