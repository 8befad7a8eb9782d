using Jint.Native;

namespace CoreLib
{
    /// <summary>
    /// Holds one helper that tests two script values for inequality.
    /// </summary>
    internal sealed class CommandCollection
    {
        internal static bool QuoteDirectory(JsValue currentFilter, JsValue logMap)
        {
            return currentFilter != logMap;
        }
    }
}
