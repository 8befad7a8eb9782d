/*
 * Void callback type receiving an Alert, an AlertAction and a message string.
 */
using Seldevel.Alerts;

namespace CoreLib
{
    public delegate void CommandLayout(Alert alert, AlertAction action, string message);
}
