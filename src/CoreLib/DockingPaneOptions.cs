/*
 * Holds one MetaUI MetaSettings in an internal static field, at its default value until assigned.
 */
namespace CoreLib
{
    sealed class DockingPaneOptions
    {
        internal static MetaUI.MetaSettings currentFilter;
    }
}
