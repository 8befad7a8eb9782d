using System;
using Seldevel.Alerts;

namespace Seldevel.Model.Impl
{
    /// <summary>
    /// A registered action kind: AlertSystem builds actions of this kind with Constructor.
    /// </summary>
    public class AlertActionType
    {
        public string Name { get; set; }
        public Func<AlertAction> Constructor { get; set; }
    }

    /// <summary>
    /// A registered condition kind, keyed by ID in AlertSystem.AlertConditions.
    /// </summary>
    public class AlertConditionType
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public Func<AlertCondition> Constructor { get; set; }
    }

    public class AlertException : Exception
    {
        public AlertException(string message) : base(message) { }
        public AlertException(string message, Exception innerException) : base(message, innerException) { }
    }
}

namespace Seldevel.Alerts
{
    /// <summary>
    /// An error whose message is written for the user and is shown as it is.
    /// </summary>
    public class XFriendlyException : Exception
    {
        public XFriendlyException(string message) : base(message) { }
    }

    /// <summary>
    /// Latency values below zero are result codes; a failed (timed-out) probe reads -1.
    /// </summary>
    public static class LatencyResult
    {
        public const float LatencyFailure = -1f;
    }
}
