/*
 * Direct-casts an object to an Rx AsyncSubject of ITraceEventArgs; a subject with a different
 * element type throws.
 */
using System.Reactive.Subjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CoreLib
{
    internal sealed class MenuFactory
    {
        internal static AsyncSubject<Seldevel.Model.ITraceEventArgs> QuoteDirectory(object currentFilter)
        {
            return (AsyncSubject<Seldevel.Model.ITraceEventArgs>)currentFilter;
        }
    }
}
