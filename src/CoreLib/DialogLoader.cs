/*
 * Holds one ProgressInfo in an assembly-wide static field, at its default value until assigned.
 */
namespace CoreLib
{
    sealed class DialogLoader
    {
        internal static Seldevel.Model.ProgressInfo currentFilter;
    }
}
