/*
 * Static slot for a pending Task that yields an ILicense, null until a task is stored.
 */
using Seldevel.Licensing;
using System.Threading.Tasks;

namespace CoreLib
{
    sealed class BuilderQueue
    {
        internal static Task<ILicense> currentFilter;
    }
}
