using System.Diagnostics;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Dynamic;
using Jint;
using Seldevel.Utils;

namespace CoreLib
{
    /// <summary>
    /// Returns a fixed hash and a string from SymbolList, so instances carry no state of their own.
    /// </summary>
    internal sealed class XmlFile {
        [DebuggerHidden]
        public XmlFile()
        {
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            return 0;
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return SymbolList.QuoteDirectory(1);
        }
    }
}
