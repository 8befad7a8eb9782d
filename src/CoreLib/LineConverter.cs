/*
 * Disposable async contract. It takes two IP addresses, two bytes, an int, a byte payload and a
 * cancellation token, and yields a ProcessContext.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace CoreLib
{
    public interface LineConverter : IDisposable
    {
        Task<ProcessContext> QuoteDirectory(IPAddress currentFilter, IPAddress logMap, byte idToken, byte lastTimer, int namesHeader, byte[] variableHandle, CancellationToken previousWindow);
    }
}
