/*
 * Delegate type that returns true or false for an IHost and a collectorID string.
 */
using Seldevel.Model;

namespace CoreLib
{
    public delegate bool PageEditor(IHost host, string collectorID);
}
