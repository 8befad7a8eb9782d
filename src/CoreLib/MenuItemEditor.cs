/*
 * Holds one ExceptionLogState in a static field, at its default value until assigned.
 */
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    sealed class MenuItemEditor
    {
        internal static ExceptionLogState currentFilter;
    }
}
