/*
 * Holds one SendEmail from Seldevel.Alerts.Actions in a static field, at its default value until
 * assigned.
 */
using Seldevel.Alerts.Actions;

namespace CoreLib
{
    sealed class IconTree
    {
        internal static SendEmail currentFilter;
    }
}
