/*
 * Flags enum with implicit values 0, 1 and 2, so logMap|idToken is 3 and ToString prints it as
 * "logMap, idToken". A member added after idToken would implicitly get 3 and collide with that
 * combination.
 */
namespace CoreLib
{
    [System.FlagsAttribute]
    public enum PageStream
    {
        currentFilter,
        logMap,
        idToken,
    }
}
