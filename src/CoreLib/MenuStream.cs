#if !PACKAGING
using System;
#endif
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace CoreLib
{
    #pragma warning disable S3011
    #pragma warning disable MA0037
    #pragma warning disable MA0003
    internal sealed class MenuStream
    {
        internal static System.RuntimeTypeHandle QuoteDirectory()
        {
            return typeof(object[]).TypeHandle;
        }
    }
}
