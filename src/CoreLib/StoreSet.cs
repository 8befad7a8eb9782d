/*
 * Void callback type carrying an alert, its action and condition, a StubScope state, a
 * condition-changed flag and trace arguments.
 */
using Seldevel.Model;
using Seldevel.Alerts;
using Seldevel.Alerts.Actions;
using AngleSharp.Dom.Events;

namespace CoreLib
{
    public delegate void StoreSet(Alert alert, AlertAction action, AlertCondition condition, StubScope state, bool conditionDidChange, ITraceEventArgs traceEventArgs);
}
