/*
 * Holds one CancellationTokenSource in a static field. Once cancelled, a source stays cancelled,
 * and it is disposable.
 */
using System.Threading;

namespace CoreLib
{
    sealed class MenuProvider
    {
        internal static CancellationTokenSource currentFilter;
    }
}
