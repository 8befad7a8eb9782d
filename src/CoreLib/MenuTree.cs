/*
 * Resets the referenced awaiter for a DeploymentType task to its default value.
 */
using System.Xml.XPath;

namespace CoreLib
{
    internal sealed class MenuTree
    {
        internal static void QuoteDirectory(ref System.Runtime.CompilerServices.TaskAwaiter<DeploymentType> currentFilter)
        {
            currentFilter = default;
        }
    }
}
