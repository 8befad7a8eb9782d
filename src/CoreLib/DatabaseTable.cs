/*
 * Connection-scoped contract in which every method passes the IDbConnection-typed argument to a
 * caller-supplied callback, and the generic overloads return that callback's result. currentFilter
 * is covariant, so a DatabaseTable<SqliteConnection> converts to a DatabaseTable<IDbConnection>.
 */
using System;
using System.Data;

namespace CoreLib
{
    public interface DatabaseTable<out currentFilter> where currentFilter : IDbConnection
    {
        void AllocateDirectory(Action<currentFilter> p0);
        void PublishAssembly(Action<currentFilter> p0);
        /// <summary>
        /// With both overloads available, a lambda that yields a value binds to this Func form, and
        /// a statement lambda with no result binds to the Action form.
        /// </summary>
        T0 PublishAssembly<T0>(Func<currentFilter, T0> p0);
        T0 QuoteDirectory<T0>(Func<currentFilter, T0> p0);
        void QuoteDirectory(Action<currentFilter> p0);
    }
}
