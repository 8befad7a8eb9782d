using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
    /// <summary>
    /// Its type ID is its class name, which the e-mail history data compares against: for this
    /// condition the e-mail holds the traces of the last Interval seconds. No sample handling is
    /// defined here.
    /// </summary>
    public class RouteInformationRetrievedCondition : AlertCondition
    {
        public RouteInformationRetrievedCondition()
        {
        }

        public override string TypeID => nameof(RouteInformationRetrievedCondition);
        public override string TypeName => "Route Information Retrieved";

        [Setting(3600)]
        public int Interval { get; set; }

        protected override void PerformStart()
        {
        }

        protected override void PerformStop()
        {
        }
    }
}
