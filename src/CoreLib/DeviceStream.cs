/*
 * Void callback type receiving ITraceEventArgs; IconConverter has the identical signature.
 */
namespace CoreLib
{
    public delegate void DeviceStream(Seldevel.Model.ITraceEventArgs args);
}
