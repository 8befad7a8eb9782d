/*
 * Void callback type receiving IClientAlertActionEventArgs; QueueDictionary shares this signature.
 */
using Seldevel.Alerts;

namespace CoreLib
{
    public delegate void FormSettings(IClientAlertActionEventArgs args);
}
