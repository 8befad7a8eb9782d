/*
 * Void callback type receiving ITraceEventArgs, identical in shape to DeviceStream.
 */
using Seldevel.Model;

namespace CoreLib
{
    public delegate void IconConverter(ITraceEventArgs args);
}
