/*
 * Client-side remotable proxy whose StrandedServerException subscriptions and removals are passed
 * to the base class's event registration under one fixed symbol key.
 */
using Remoting;
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    [ConstructClass(ConstructType.Addin)]
    public class Aspect : Remotable, IBoundaryExceptionService
    {
        public Aspect(string scheme, IClientTransport transport) : base(scheme, transport) { }

        public event ConnectionDictionary StrandedServerException
        {
            add { base.SubscribeEvent(value, SymbolList.QuoteDirectory(45775)); }
            remove { base.UnsubscribeEvent(value, SymbolList.QuoteDirectory(45775)); }
        }
    }
}
