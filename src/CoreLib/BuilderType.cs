/*
 * Holds one System.ComponentModel ComponentConverter, a type converter for component objects, in
 * an internal static field. The field is shared across the assembly and is null until something
 * assigns it.
 */
using System.ComponentModel;
using System.Dynamic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Timers;
using System.Xml.Serialization;
using MessagePack;
using Seldevel.Persistence;

namespace CoreLib
{
    sealed class BuilderType
    {
        internal static ComponentConverter currentFilter;
    }
}
