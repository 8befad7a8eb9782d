/*
 * Void callback type receiving an IAggregationProcessState.
 */
using Seldevel.Controller;

namespace CoreLib
{
    public delegate void DirectoryHelper(IAggregationProcessState args);
}
