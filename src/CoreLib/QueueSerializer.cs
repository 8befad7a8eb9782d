/*
 * Defines host identity types. BasicHost stores a host's id, names and IP address and derives
 * display names from them. QueueSerializer is a concrete BasicHost with an implicit conversion
 * from SymbolEditor, which copies those four identity fields into a new instance. The name setters
 * turn null into empty, so the display logic only has to test for blank text.
 */
using CoreLib;
using Remoting;
using System;
using System.Net;
using Seldevel.Model;

namespace CoreLib
{
    [ConstructClass(ConstructType.Synchronization)]
    public class QueueSerializer : BasicHost, IHost
    {
        public QueueSerializer()
        {
        }

        public static implicit operator QueueSerializer(SymbolEditor host)
        {
            return new QueueSerializer
            {
                AliasName = host.AliasName,
                HostID = host.HostID,
                IPAddress = host.IPAddress,
                HostName = host.HostName
            };
        }

        public static implicit operator SymbolEditor(QueueSerializer license)
        {
            return null;
        }
    }
}
namespace Seldevel.Model
{
    public abstract class BasicHost : IHost
    {
        public const string UnknownHostName = " -------------- ";

        private string _hostName = string.Empty;

        private string _aliasName = string.Empty;

        /// <summary>
        /// -1 marks an unassigned id; IsEmpty treats any id of 0 or below as empty, while
        /// IsSpecialEmptyHost matches 0 alone.
        /// </summary>
        public int HostID { get; set; } = -1;

        public string HostName
        {
            get
            {
                return _hostName;
            }
            set
            {
                _hostName = value ?? string.Empty;
            }
        }

        public string AliasName
        {
            get
            {
                return this._aliasName;
            }
            set
            {
                this._aliasName = value ?? string.Empty;
            }
        }

        public IPAddress IPAddress { get; set; }

        /// <summary>
        /// Falls back from the alias to the host name. It then uses the IP text when the host name
        /// is blank or passes the keyed ProjectResolver check, and the address is set and not
        /// IPAddress.None; otherwise it returns the host name, even if empty.
        /// </summary>
        public string PreferredName
        {
            get
            {
                string text = AliasName;
                if (string.IsNullOrWhiteSpace(text))
                {
                    text = HostName;
                    if ((string.IsNullOrWhiteSpace(text) || ProjectResolver.QuoteDirectory(text, SymbolList.QuoteDirectory(3397))) && IPAddress != null && !IPAddress.Equals(IPAddress.None))
                    {
                        text = IPAddress.ToString();
                    }
                }
                return text;
            }
        }

        /// <summary>
        /// The alias takes priority and is combined with the IP text through FormTree; the host
        /// name is used only when the ActivityStream check passes, and plain IP text is the last
        /// resort.
        /// </summary>
        public string FullDisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(AliasName))
                {
                    return FormTree.QuoteDirectory(AliasName, SymbolList.QuoteDirectory(47382), IPAddress.ToString(), SymbolList.QuoteDirectory(5991));
                }
                if (!string.IsNullOrEmpty(HostName) && ActivityStream.QuoteDirectory(HostName, SymbolList.QuoteDirectory(3397)))
                {
                    return FormTree.QuoteDirectory(HostName, SymbolList.QuoteDirectory(47382), IPAddress.ToString(), SymbolList.QuoteDirectory(5991));
                }
                return IPAddress.ToString();
            }
        }

        public BasicHost()
        {
        }

        public override string ToString()
        {
            return PreferredName;
        }

        public string ToText()
        {
            return string.Format(SymbolList.QuoteDirectory(47387), HostID.ToString(), ToString());
        }

        public bool IsSpecialEmptyHost => HostID == 0;

        public bool IsEmpty()
        {
            return HostID <= 0;
        }
    }
}
