/*
 * Defines a fixed set of five trigger kinds, valued 1 to 5, in enumeration style. Each kind gets a
 * display name from a SymbolList lookup, and the kinds are compared as shared static instances.
 */
using CoreLib;
using System.Linq;

namespace Seldevel.Alerts
{
	public class ConditionStateTrigger : Seldevel.Utils.Enumeration
	{
		private ConditionStateTrigger(int value, string displayName)
			: base(value, displayName)
		{
		}

		public static readonly ConditionStateTrigger WhenAlertConditionsStart = new ConditionStateTrigger(1, SymbolList.QuoteDirectory(69256));
		public static readonly ConditionStateTrigger WhenAlertConditionsEnd = new ConditionStateTrigger(2, SymbolList.QuoteDirectory(69311));
		public static readonly ConditionStateTrigger EachTimeAlertConditionsFail = new ConditionStateTrigger(3, SymbolList.QuoteDirectory(69362));
		public static readonly ConditionStateTrigger EachTimeAlertConditionsPass = new ConditionStateTrigger(4, SymbolList.QuoteDirectory(69447));
		public static readonly ConditionStateTrigger AlwaysNotifyAction = new ConditionStateTrigger(5, SymbolList.QuoteDirectory(69544));

		/// <summary>
		/// An unknown value returns the first defined trigger instead of failing.
		/// </summary>
		public static ConditionStateTrigger GetFromValue(int value)
		{
			return Seldevel.Utils.Enumeration.FromValueOrFirst<ConditionStateTrigger>(value);
		}

		/// <summary>
		/// Returns the four triggers other than AlwaysNotifyAction.
		/// </summary>
		public static ConditionStateTrigger[] Triggers()
		{
			return Seldevel.Utils.Enumeration.GetAll<ConditionStateTrigger>().Where(c => c != AlwaysNotifyAction).ToArray();
		}
	}
}
