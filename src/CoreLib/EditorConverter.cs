/*
 * Holds a float array in an assembly-wide static field, null until assigned.
 */
namespace CoreLib
{
    sealed class EditorConverter
    {
        internal static float[] currentFilter;
    }
}
