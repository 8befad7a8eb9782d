using System.Collections.Generic;
using System.Text;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// Class holding a route trace
    /// </summary>
    public class SolutionConverter
    {
        /// <summary>
        /// The database identifier
        /// </summary>
        private long _dbID;
        /// <summary>
        /// The popularity updated
        /// </summary>
        private bool _popularityUpdated;
        /// <summary>
        /// The popularity
        /// </summary>
        private int _popularity;
        /// <summary>
        /// The hosts
        /// </summary>
        private RouteHosts _hosts;
        /// <summary>
        /// The route identifier
        /// </summary>
        private long _routeID = -1;
        /// <summary>
        /// The is complete
        /// </summary>
        private bool _isComplete;
        /// <summary>
        /// The reverse
        /// </summary>
        private Dictionary<int, ushort> _reverse;

        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionConverter"/> class.
        /// </summary>
        public SolutionConverter()
        {
            // Hosts is never null after construction; every public constructor creates or wraps a
            // RouteHosts.
            Hosts = new RouteHosts();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionConverter"/> class.
        /// </summary>
        /// <param name="expectedLength">The expected length.</param>
        public SolutionConverter(int expectedLength)
        {
            Hosts = new RouteHosts(expectedLength);
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionConverter"/> class.
        /// </summary>
        /// <param name="hosts">The hosts.</param>
        private SolutionConverter(RouteHosts hosts)
        {
            // The hosts are used as given, without a copy. Create passes in a fresh copy, so the
            // two traces do not share one array.
            Hosts = hosts;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionConverter"/> class.
        /// </summary>
        /// <param name="orderedHosts">The ordered hosts.</param>
        public SolutionConverter(SymbolEditor[] orderedHosts)
        {
            // The array is wrapped, not copied, so later changes the caller makes to orderedHosts
            // show through this trace.
            Hosts = new RouteHosts(orderedHosts);
        }

        /// <summary>
        /// Gets or sets the database identifier.
        /// </summary>
        /// <value>The database identifier.</value>
        public long DbID
        {
            get
            {
                return this._dbID;
            }
            set
            {
                this._dbID = value;
            }
        }

        /// <summary>
        /// Gets or sets the route identifier.
        /// </summary>
        /// <value>The route identifier.</value>
        public long RouteID
        {
            get
            {
                return this._routeID;
            }
            set
            {
                this._routeID = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [popularity updated].
        /// </summary>
        /// <value><c>true</c> if [popularity updated]; otherwise, <c>false</c>.</value>
        public bool PopularityUpdated
        {
            get
            {
                return this._popularityUpdated;
            }
            set
            {
                this._popularityUpdated = value;
            }
        }

        /// <summary>
        /// Gets or sets the popularity.
        /// </summary>
        /// <value>The popularity.</value>
        public int Popularity
        {
            get
            {
                return this._popularity;
            }
            set
            {
                if (this._popularity != value)
                {
                    this._popularity = value;
                    // Only a real change sets the flag, and nothing here clears it; whoever saves
                    // the popularity is expected to reset it.
                    this.PopularityUpdated = true;
                }
            }
        }

        /// <summary>
        /// Gets the hosts.
        /// </summary>
        /// <value>The hosts.</value>
        public RouteHosts Hosts
        {
            get
            {
                return _hosts;
            }
            private set
            {
                this._hosts = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is complete.
        /// </summary>
        /// <value><c>true</c> if this instance is complete; otherwise, <c>false</c>.</value>
        public bool IsComplete
        {
            get
            {
                return _isComplete;
            }
            set
            {
                this._isComplete = value;
            }
        }

        /// <summary>
        /// Creates the specified trace.
        /// </summary>
        /// <param name="trace">The trace.</param>
        /// <returns>SolutionConverter.</returns>
        public static SolutionConverter Create(SolutionConverter trace)
        {
            // Only the hosts are carried over. DbID, RouteID, Popularity and IsComplete start at
            // their defaults, so RouteID is -1 again.
            return new SolutionConverter(trace.Hosts.Copy());
        }

        /// <summary>
        /// Tries the get hop number.
        /// </summary>
        /// <param name="hostID">The host identifier.</param>
        /// <param name="hop">The hop.</param>
        /// <returns><c>true</c> if the host is on the route, <c>false</c> otherwise.</returns>
        public bool TryGetHop(int hostID, out ushort hop)
        {
            // A complete route is treated as fixed, so a host-to-hop map is built once and reused.
            // If hosts change after IsComplete is set, the cached map is not rebuilt and answers
            // go stale.
            if (IsComplete)
            {
                if (_reverse == null)
                {
                    this._reverse = new Dictionary<int, ushort>();
                    foreach (KeyValuePair<ushort, SymbolEditor> kvp in Hosts)
                    {
                        // When a host ID appears at several hops, the later hop wins here. The
                        // linear scan below returns the first match instead.
                        this._reverse[kvp.Value.HostID] = kvp.Key;
                    }
                }
				return _reverse.TryGetValue(hostID, out hop);
            }
            else
            {
                return Hosts.TryGetHopNumber(hostID, out hop);
            }
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            // Two traces with the same host sequence hash alike, whatever their IDs or popularity.
            return Hosts.GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("Route {0}", this.RouteID);
            return builder.ToString();
        }
    }
}
