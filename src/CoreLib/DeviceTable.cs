/*
 * Keeps one Jint JsValue in an internal static field, null until assigned.
 */
using Jint;
using Jint.Native;

namespace CoreLib
{
    sealed class DeviceTable
    {
        internal static JsValue currentFilter;
    }
}
