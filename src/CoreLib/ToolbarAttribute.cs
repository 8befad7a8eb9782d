/*
 * Orders window tokens by running a chain of pane-helper comparers on each token's PaneHelper, in
 * the given order. The first nonzero result decides, and descending order swaps the arguments.
 */
using LocalizationResources;
using System.Collections.Generic;
using ScreenResources;
using Seldevel.Model;
using Seldevel.Settings;

namespace CoreLib
{
  public class ToolbarAttribute : IComparer<WindowToken>
  {
    readonly IEnumerable<IComparer<DockingPaneHelper>> comparers;
    readonly bool ascending;

    public ToolbarAttribute(
      IEnumerable<IComparer<DockingPaneHelper>> comparers,
      bool ascending)
    {
      this.comparers = comparers;
      this.ascending = ascending;
    }

    public int Compare(WindowToken a, WindowToken b)
    {
      var result = 0;

      foreach (var comparer in comparers)
      {
        if (ascending)
          result = comparer.Compare(a?.PaneHelper, b?.PaneHelper);
        else
          result = comparer.Compare(b?.PaneHelper, a?.PaneHelper);

        // A null token passes a null helper, and with no comparers, or all returning zero, the
        // tokens compare equal.
        if (result != 0)
          break;
      }

      return result;
    }
  }
}
