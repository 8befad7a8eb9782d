/*
 * Holds one Utils.AssemblyLoaderDirectoryTable in a static field, at its default value until
 * assigned.
 */
namespace CoreLib
{
    sealed class GroupStack
    {
        internal static Utils.AssemblyLoaderDirectoryTable currentFilter;
    }
}
