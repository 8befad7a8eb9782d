/*
 * Void callback type receiving an ILicense, like AssistantToken and BuilderTree.
 */
using System.Xml.Serialization;
using Seldevel.Licensing;
using ICSharpCode.SharpZipLib.BZip2;

namespace CoreLib
{
    public delegate void DirectoryType(ILicense license);
}
