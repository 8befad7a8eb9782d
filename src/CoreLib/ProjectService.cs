/*
 * Keeps one ILicense in an internal static field, null until assigned.
 */
using Seldevel.Licensing;

namespace CoreLib
{
    sealed class ProjectService
    {
        internal static ILicense currentFilter;
    }
}
