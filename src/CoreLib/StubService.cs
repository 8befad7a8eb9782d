/*
 * Holds one Seldevel IComment in a static field, null until assigned.
 */
using System.Data.OleDb;

namespace CoreLib
{
    sealed class StubService
    {
        internal static Seldevel.Model.IComment currentFilter;
    }
}
