/*
 * Holds one column's index, width, definition name and hidden flag, all settable.
 */
namespace Seldevel.ViewModel
{
	public class ColumnDisplayState
	{
		public ColumnDisplayState()
		{
		}
		public int Index
		{
			get;
			set;
		}
		public double Width
		{
			get;
			set;
		}
		public string ColDefName
		{
			get;
			set;
		}
		public bool Hidden
		{
			get;
			set;
		}
	}
}
