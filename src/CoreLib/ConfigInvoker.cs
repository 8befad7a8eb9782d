/*
 * Static array of EncodingInfo entries, the array type Encoding.GetEncodings returns, null until
 * assigned.
 */
using System.Text;

namespace CoreLib
{
    sealed class ConfigInvoker
    {
        internal static EncodingInfo[] currentFilter;
    }
}
