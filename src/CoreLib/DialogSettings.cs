/*
 * Holds a target window token and a summary change type as plain read-write properties, with no
 * checks.
 */
using Seldevel.Model;

namespace CoreLib
{
  public class DialogSettings
  {
    private WindowToken targetItem;
    private SummaryChangeType change;

    public DialogSettings() {}

    public WindowToken TargetItem
    {
      get => targetItem;
      set => targetItem = value;
    }

    public SummaryChangeType Change
    {
      get => change;
      set => change = value;
    }
  }
}
