/*
 * Two-member enum numbered 0 and 1; currentFilter is the default value.
 */
namespace CoreLib
{
    public enum RegistryStack
    {
        currentFilter,
        logMap,
    }
}
