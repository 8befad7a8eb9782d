/*
 * Void callback type for IClientAlertActionEventArgs, identical in shape to FormSettings.
 */
using Seldevel.Alerts;

namespace CoreLib
{
    public delegate void QueueDictionary(IClientAlertActionEventArgs args);
}
