using System;
using System.Collections;

namespace Seldevel.Settings
{
	public abstract partial class SettingsBase
	{
		/// <summary>
		/// True when the property holds a list whose items are written one by one; a null value
		/// is not a list.
		/// </summary>
		private static bool IsList(Type type, object value)
		{
			return value is IList && typeof(IList).IsAssignableFrom(type);
		}
	}
}
