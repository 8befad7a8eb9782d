/*
 * Keeps one SolutionConverter in an internal static field, at its default value until assigned.
 */
namespace CoreLib
{
    sealed class MethodSerializer
    {
        internal static SolutionConverter currentFilter;
    }
}
