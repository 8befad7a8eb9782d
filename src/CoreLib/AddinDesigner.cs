/*
 * Declares Addin, whose one method maps a PageQueue and a string to a float. AddinDesigner keeps a
 * single MethodBase in an internal static field, which is null until something assigns it.
 */
using System.Reflection;
using ICSharpCode.SharpZipLib.Zip;
using Jint.Native;
using Wiry.Base32;
namespace CoreLib
{
    public interface Addin
    {
        float QuoteDirectory(PageQueue currentFilter, string logMap);
    }

    sealed class AddinDesigner
    {
        internal static MethodBase currentFilter;
    }
}
