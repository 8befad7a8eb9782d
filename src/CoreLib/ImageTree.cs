/*
 * Resets the referenced configured awaiter for a DeploymentType task to its default, clearing the
 * task it held.
 */
namespace CoreLib
{
    internal sealed class ImageTree
    {
        internal static void QuoteDirectory(ref System.Runtime.CompilerServices.ConfiguredTaskAwaitable<DeploymentType>.ConfiguredTaskAwaiter currentFilter)
        {
            currentFilter = default;
        }
    }
}
