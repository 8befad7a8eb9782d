using CoreLib;


namespace Seldevel.PacketGenerator
{
    public class DefaultNetworkInterfaceData : StoreList
    {
        public DefaultNetworkInterfaceData() : base()
        {

        }

        public string ID
        {
            get
            {
                return SymbolList.QuoteDirectory(36364);
            }
        }

        public string DisplayName
        {
            get
            {
                return SymbolList.QuoteDirectory(36369);
            }
        }

    }
}
