/*
 * Returns the runtime type handle of float, which is System.Single.
 */
namespace CoreLib
{
    internal sealed class NodeEventArgs
    {
        internal static System.RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(float).TypeHandle;
        }
    }
}
