using System.Reflection;

namespace CoreLib
{
    /// <summary>
    /// Holds one helper that allocates an Assembly array.
    /// </summary>
    internal sealed class ActivitySerializer
    {
        internal static Assembly[] QuoteDirectory(int currentFilter)
        {
            return new Assembly[currentFilter];
        }
    }
}
