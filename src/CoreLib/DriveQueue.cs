/*
 * Void callback type for ISentinelLndDeviceDataArgs handlers.
 */
namespace CoreLib
{
    public delegate void DriveQueue(Seldevel.Controller.ISentinelLndDeviceDataArgs args);
}
