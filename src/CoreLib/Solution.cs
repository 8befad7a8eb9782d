/*
 * Void callback type receiving an Alert and an AlertAction.
 */
using Seldevel.Alerts;
using Seldevel.Alerts.Actions;

namespace CoreLib
{
    public delegate void Solution(Alert alert, AlertAction action);
}
