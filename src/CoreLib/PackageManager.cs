/*
 * Holds one IconSettings in a static field, at its default value until assigned.
 */
using NGraphics;

namespace CoreLib
{
    sealed class PackageManager
    {
        internal static IconSettings currentFilter;
    }
}
