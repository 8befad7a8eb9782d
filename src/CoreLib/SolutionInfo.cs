/*
 * Keeps one HostMaskAlertBinding in an internal static field, at its default value until assigned.
 */
namespace CoreLib
{
    sealed class SolutionInfo
    {
        internal static Seldevel.Alerts.HostMaskAlertBinding currentFilter;
    }
}
