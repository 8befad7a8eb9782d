/*
 * Static array of ICollectorSessionData, null until assigned; DomainSet holds a single one.
 */
using System.ComponentModel.DataAnnotations;
using Seldevel.Controller;

namespace CoreLib
{
    sealed class ProcessFactory
    {
        internal static ICollectorSessionData[] currentFilter;
    }
}
