/*
 * Read-only view over the given list of column display states.
 */
using System.Collections.Generic;
using Seldevel.ViewModel;

namespace CoreLib
{
	public class MethodTree : System.Collections.ObjectModel.ReadOnlyCollection<ColumnDisplayState>
	{
		public MethodTree(IList<ColumnDisplayState> states)
			: base(states)
		{
		}
	}
}
