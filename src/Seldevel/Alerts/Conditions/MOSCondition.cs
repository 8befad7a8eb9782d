/*
 * Declares a Rolling MOS alert condition holding one MOS setting; this class overrides only start
 * and stop, and both do nothing.
 */
using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
	public class MOSCondition : AlertCondition
	{
		public MOSCondition()
		{
		}

		public override string TypeID
		{
			get { return "mos"; }
		}

		public override string TypeName
		{
			get { return "Rolling MOS"; }
		}

		[Setting()]
		public float MOS { get; set; }

		protected override void PerformStart()
		{
		}

		protected override void PerformStop()
		{
		}
	}
}
