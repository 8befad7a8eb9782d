/*
 * Seven-member enum numbered 0 to 6 in declaration order; ClientEditor exposes it as PP2Platform.
 */
namespace CoreLib
{
    public enum GroupQueue
    {
        currentFilter,
        logMap,
        idToken,
        lastTimer,
        namesHeader,
        variableHandle,
        previousWindow,
    }
}
