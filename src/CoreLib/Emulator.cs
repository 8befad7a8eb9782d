/*
 * Void callback type for ISentinelOfflineNotificationArgs handlers.
 */
namespace CoreLib
{
    public delegate void Emulator(Seldevel.Controller.ISentinelOfflineNotificationArgs args);
}
