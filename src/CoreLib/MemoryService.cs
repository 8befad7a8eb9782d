/*
 * Holds a Dataflow BufferBlock of ProcessContext, the type LineConverter's task yields, in a
 * static field.
 */
using System.Threading.Tasks.Dataflow;

namespace CoreLib
{
    sealed class MemoryService
    {
        internal static BufferBlock<ProcessContext> currentFilter;
    }
}
