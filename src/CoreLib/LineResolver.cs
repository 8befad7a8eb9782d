/*
 * Void callback type receiving a Jint Engine, a RegistryInfo and a VectorDictionary.
 */
using System.Collections.Concurrent;
using Jint;

namespace CoreLib
{
    public delegate void LineResolver(Engine engine, RegistryInfo loader, VectorDictionary result);
}
