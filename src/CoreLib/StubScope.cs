/*
 * Three-member enum numbered 0 to 2; DatabaseConverter and StoreSet pass it as state.
 */
namespace CoreLib
{
    public enum StubScope
    {
        currentFilter,
        logMap,
        idToken,
    }
}
