/*
 * Void callback type receiving a SymbolEditor host and a float latency.
 */
namespace CoreLib
{
    public delegate void ProcessCollection(SymbolEditor host, float latency);
}
