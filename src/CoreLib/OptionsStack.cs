/*
 * Keeps one DriveSerializer in an internal static field, at its default value until assigned.
 */
namespace CoreLib
{
    sealed class OptionsStack
    {
        internal static DriveSerializer currentFilter;
    }
}
