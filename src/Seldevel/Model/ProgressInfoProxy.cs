using CoreLib;
using Remoting;

namespace Seldevel.Model
    {
	[ConstructClass(ConstructType.Remote)]
	public class ProgressInfoProxy : Remotable, IProgressInfo
		{
            public string LoaderID
                {
                get
                    {
                    return ContractID;
    }
        }

            public event BuilderContext ProgressChanged
                {
                add
                    {
                    // The add and remove accessors use the same event name, so an unsubscribe
                    // reaches the same remote event as the subscribe.
                    SubscribeEvent(value, SymbolList.QuoteDirectory(50204));
                    }

                remove
                    {
                    UnsubscribeEvent(value, SymbolList.QuoteDirectory(50204));
                    }
                }

            string IProgressInfo.ContractID
                {
                get
                    {
                    return ContractID;
                    }

                set
                    {
                    ContractID = value;
                    }
                }

            public ProgressInfoProxy()
                { }

            public void Cancel()
                {
                // The remote call is identified by the name GetMemberName returns.
                DoRemoteFunction(GetMemberName());
                }

            public static implicit operator ProgressInfoProxy(ProgressInfo progressInfo)
                {
                // Only the ContractID is carried over. Status, counts and the token stay on the
                // server object.
                return new ProgressInfoProxy
                {
                    ContractID = progressInfo.ContractID,
                };
                }

            public static implicit operator ProgressInfo(ProgressInfoProxy proxy)
                {
                return null;
                }
            }
        }
