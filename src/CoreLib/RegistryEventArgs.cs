/*
 * Server-side service that raises StrandedServerException for each ExceptionBundle passed to
 * QuoteDirectory, after marking it as a service-boundary exception. Handlers are added and removed
 * without locks.
 */
using Remoting;
using System;
using System.Threading;
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    public class RegistryEventArgs : RemotableService, IBoundaryExceptionService
    {
        public RegistryEventArgs(IServerTransport transport) : base(transport, SymbolList.QuoteDirectory(45724), true) { }

        private ConnectionDictionary _strandedException;
        public event ConnectionDictionary StrandedServerException
        {
            add
            {
                // Retries the combine until CompareExchange confirms that no other thread changed
                // the field in the meantime, so concurrent subscriptions are not lost.
                ConnectionDictionary oldCb, newCb;
                do
                {
                    oldCb = _strandedException;
                    newCb = (ConnectionDictionary)Delegate.Combine(oldCb, value);
                }
                while (Interlocked.CompareExchange(ref _strandedException, newCb, oldCb) != oldCb);
            }
            remove
            {
                ConnectionDictionary oldCb, newCb;
                do
                {
                    oldCb = _strandedException;
                    newCb = (ConnectionDictionary)Delegate.Remove(oldCb, value);
                }
                while (Interlocked.CompareExchange(ref _strandedException, newCb, oldCb) != oldCb);
            }
        }

        public void QuoteDirectory(ExceptionBundle exception)
        {
            // The flag is set on the bundle even when no handler is subscribed.
            exception.WasServiceBoundaryException = true;
            // Does nothing if no handler is subscribed.
            this._strandedException?.Invoke(exception);
        }
    }
}
