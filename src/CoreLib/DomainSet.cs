/*
 * Holds one ICollectorSessionData in a static field, null until assigned; ProcessFactory keeps an
 * array of the same type.
 */
using System.ComponentModel.DataAnnotations;

namespace CoreLib
{
    sealed class DomainSet
    {
        internal static Seldevel.Controller.ICollectorSessionData currentFilter;
    }
}
