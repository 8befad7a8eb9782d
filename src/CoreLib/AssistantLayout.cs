using Remoting;
using ScreenService;

namespace CoreLib
{
    public class AssistantLayout : Remotable, IScreenService
    {
        public AssistantLayout(string name, IClientTransport transport) : base(name, transport)
        {
        }

        public IScreenResponse GetPage(IScreenRequest request)
        {
            // The request travels as the only element of the argument array. Its shape must match
            // the server's GetPage signature.
            var memberName = GetMemberName(SymbolList.QuoteDirectory(1041));
            return DoRemoteFunction<IScreenResponse>(memberName, new object[] { request });
        }

        public IScreenResponse DoAction(IScreenRequest request)
        {
            string memberName = GetMemberName(SymbolList.QuoteDirectory(1056));
            return DoRemoteFunction<IScreenResponse>(memberName, new object[] { request });
        }

        public byte[] GetBinaryResource(string resourceName)
        {
            string memberName = GetMemberName(SymbolList.QuoteDirectory(1073));
            return DoRemoteFunction<byte[]>(memberName, new object[] { resourceName });
        }

        public string GetStringResource(string resourceName)
        {
            string memberName = GetMemberName(SymbolList.QuoteDirectory(1108));
            return DoRemoteFunction<string>(memberName, new object[] { resourceName });
        }
    }
}
