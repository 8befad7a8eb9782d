/*
 * Holds one Task<bool> in a static field. Awaiting it again after it completes returns the same
 * result without rerunning anything.
 */
using System.Threading.Tasks;

namespace CoreLib
{
    sealed class ComponentSettings
    {
        internal static Task<bool> currentFilter;
    }
}
