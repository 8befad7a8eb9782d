using CoreLib;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Seldevel.Model
{
	/// <summary>
	/// Class RouteHosts.
	/// Implements the <see cref="System.Collections.Generic.IEnumerable{System.Collections.Generic.KeyValuePair{System.UInt16, CoreLib.SymbolEditor}}" />
	/// </summary>
	/// <seealso cref="System.Collections.Generic.IEnumerable{System.Collections.Generic.KeyValuePair{System.UInt16, CoreLib.SymbolEditor}}" />
	public class RouteHosts : IEnumerable<KeyValuePair<ushort, SymbolEditor>>
	{
		/// <summary>
		/// The ordered hosts
		/// </summary>
		private SymbolEditor[] _orderedHosts;
		/// <summary>
		/// The hash code
		/// </summary>
		private int _hashCode;
		/// <summary>
		/// The useful hops count
		/// </summary>
		private int _assignedHopsCount;

		/// <summary>
		/// Initializes a new instance of the <see cref="RouteHosts" /> class.
		/// </summary>
		public RouteHosts()
		{
			_orderedHosts = new SymbolEditor[0];
			// -1 means "not yet counted". A _hashCode of 0 likewise means "not yet computed", so a
			// real hash of 0 is just worked out again each time.
			_assignedHopsCount = -1;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RouteHosts" /> class.
		/// </summary>
		/// <param name="expectedLength">The expected length.</param>
		public RouteHosts(int expectedLength)
		{
			_orderedHosts = new SymbolEditor[expectedLength];
			_assignedHopsCount = -1;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RouteHosts" /> class.
		/// </summary>
		/// <param name="orderedHosts">The ordered hosts.</param>
		public RouteHosts(SymbolEditor[] orderedHosts)
		{
			// The caller's array is kept by reference, not copied.
			_orderedHosts = orderedHosts;
			_assignedHopsCount = -1;
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
		public override int GetHashCode()
		{
			lock (this)
			{
				if (_hashCode == 0)
				{
					string str = "";

					for (int i = 0; i < _orderedHosts.Length; i++)
					{
						SymbolEditor iHost = _orderedHosts[i];
						// Null hops still add a "-", so hosts [5, null, 7] give "5--7-". This
						// keeps the position of each host part of the hash.
						str += (iHost?.HostID.ToString() ?? "") + "-";
					}

					_hashCode = str.GetHashCode();
				}

				return _hashCode;
			}
		}

		/// <summary>
		/// Gets the useful hops count.
		/// </summary>
		/// <value>The useful hops count.</value>
		public int AssignedHopsCount
		{
			get
			{
				lock (this)
				{
					if (_assignedHopsCount == -1)
					{
						_assignedHopsCount = 0;
						foreach (var iHost in _orderedHosts)
						{
							if (iHost != null)
							{
								_assignedHopsCount++;
							}
						}
					}
					return _assignedHopsCount;
				}
			}
		}

		/// <summary>
		/// Counts the responsive hosts.
		/// </summary>
		/// <returns>Number of hosts with a positive host ID</returns>
		public int ResponsiveHosts
		{
			get
			{
				// This locks this object, like the other members, so it excludes writers that
				// lock this. Set and Remove can swap the array for a new one.
				lock (this)
				{
					int numHosts = 0;
					for (int i = 0; i < _orderedHosts.Length; ++i)
					{
						if (_orderedHosts[i] != null)
						{
							if (_orderedHosts[i].HostID > 0)
							{
								++numHosts;
							}
						}
					}
					return numHosts;
				}
			}
		}

		/// <summary>
		/// Returns a clone
		/// </summary>
		public RouteHosts Copy()
		{
			lock (this)
			{
				SymbolEditor[] clone = new SymbolEditor[_orderedHosts.Length];
				Array.Copy(_orderedHosts, clone, _orderedHosts.Length);
				return new RouteHosts(clone);
			}
		}

		/// <summary>
		/// Sets the host at the specified hop, redimensioning the array as necessary
		/// </summary>
		/// <param name="hop">The hop.</param>
		/// <param name="host">The host.</param>
		/// <exception cref="System.Exception">
		/// No host given to set at hop {0}
		/// or
		/// Hop number must be positive. was given {0} with {1} ({2})
		/// </exception>
		public void Set(ushort hop, SymbolEditor host)
		{
			if (host == null)
			{
				throw new Exception(string.Format("No host given to set at hop {0}", hop));
			}
			// A ushort is never negative, so this only rejects 0. Without it, index hop-1 would be
			// out of range.
			if (hop <= 0)
			{
				throw new Exception(string.Format("Hop number must be positive. was given {0} with {1} ({2})", hop, host.HostName, host.IPAddress));
			}
			lock (this)
			{
				// Growing the array leaves nulls at any skipped hops. Setting hop 5 on an empty
				// route gives four empty hops.
				if (_orderedHosts.Length < hop)
					Array.Resize(ref _orderedHosts, hop);
				_orderedHosts[hop - 1] = host;
				// Every change clears both cached values.
				_hashCode = 0;
				_assignedHopsCount = -1;
			}
		}

		/// <summary>
		/// Removes the host at the specified hop, resizing the array as necessary by removing nulls at the end.
		/// </summary>
		/// <param name="hop">The hop from which to remove the host.</param>
		public void Remove(ushort hop)
		{
			lock (this)
			{
				// A hop past the end is ignored. Hop 0 would index -1 and throw.
				if (_orderedHosts.Length >= hop)
					_orderedHosts[hop - 1] = null;
				for (int i = _orderedHosts.Length - 1; i >= 0; --i)
				{
					if (_orderedHosts[i] != null)
					{
						// Trailing nulls are trimmed, so LastHopNumber always ends at a real host.
						// If every entry is null, the length is left as it was.
						if (i < _orderedHosts.Length - 1) //resize (remove trailing nulls)
							Array.Resize(ref _orderedHosts, i + 1);
						break;
					}
				}
				_hashCode = 0;
				_assignedHopsCount = -1;
			}
		}

		/// <summary>
		/// Returns if there is a host at the specified hop
		/// </summary>
		/// <param name="hop">The hop to check</param>
		public bool HasHostAtHop(ushort hop)
		{
			lock (this)
			{
				if (hop > _orderedHosts.Length)
				{
					return false;
				}
				return _orderedHosts[hop - 1] != null;
			}
		}

		/// <summary>
		/// Gets the last hop number.
		/// </summary>
		/// <returns>Last hop number used by route.</returns>
		public ushort LastHopNumber
		{
			get
			{
				lock (this)
				{
					return (ushort)(_orderedHosts.Length);
				}
			}
		}

		/// <summary>
		/// Replaces the host and returns the old one (or null)
		/// </summary>
		public SymbolEditor ReplaceHost(ushort hop, SymbolEditor host)
		{
			// Set locks this too, so the read and the write are atomic with respect to other
			// members.
			lock (this)
			{
				SymbolEditor oldHost = GetHost(hop);
				Set(hop, host);
				return oldHost;
			}
		}

		/// <summary>
		/// Returns whether this hosts property is identical with another one
		/// </summary>
		/// <param name="routeHosts">The hosts property of another route details object</param>
		/// <returns><c>true</c> if the hosts are identical, <c>false</c> otherwise.</returns>
		public bool HasSameHosts(RouteHosts routeHosts)
		{
			routeHosts = routeHosts.Copy();
			lock (this)
			{
				lock (routeHosts)
				{
					if (_orderedHosts.Length != routeHosts._orderedHosts.Length)
					{
                        return false;
					}
					// Cheap rejection before the element loop. The loop compares by reference, not
					// by host ID.
					if (this.GetHashCode() != routeHosts.GetHashCode())
					{
						return false;
					}
					for (int i = 0; i < _orderedHosts.Length; i++)
					{
						if (_orderedHosts[i] != routeHosts._orderedHosts[i])
						{
							return false;
						}
					}
					return true;
				}
			}
		}

		/// <summary>
		/// Gets the array of host IDs
		/// </summary>
		/// <returns>System.Int32[].</returns>
		public int[] GetHostIDs()
		{
			lock (this)
			{
				int[] ids = new int[_orderedHosts.Length];
				int j = 0;
				foreach (SymbolEditor host in _orderedHosts)
				{
					if (host != null)
						ids[j] = host.HostID;
					j++;
				}
				return ids;
			}
		}

		/// <summary>
		/// Returns all the hosts which are used by the route, not including empty hops (nulls)
		/// </summary>
		/// <returns>The hosts of the route.</returns>
		public SymbolEditor[] GetHosts()
		{
			lock (this)
			{
				// Unlike GetHostIDs, this compacts the array, so hop positions are lost.
				SymbolEditor[] hosts = new SymbolEditor[_orderedHosts.Length];
				int j = 0;
				foreach (SymbolEditor host in _orderedHosts)
				{
					if (host != null)
					{
						hosts[j] = host;
						j++;
					}
				}
				if (hosts.Length > j)
					Array.Resize(ref hosts, j);
				return hosts;
			}
		}

		/// <summary>
		/// Matches against another route's hosts, so that partial matches will still occur if one
		/// route is longer.
		/// </summary>
		/// <param name="otherHosts">The other hosts.</param>
		/// <returns><c>true</c> if matches, <c>false</c> otherwise.</returns>
		public bool Matches(RouteHosts otherHosts)
		{
			otherHosts = otherHosts.Copy();
			lock (this)
			{
				lock (otherHosts)
				{
					int len = Math.Min(this._orderedHosts.Length, otherHosts._orderedHosts.Length);
					for (int i = 0; i < len; i++)
					{
						SymbolEditor myHost = this._orderedHosts[i];
						SymbolEditor otherHost = otherHosts._orderedHosts[i];
						// Positions where either host is null, a special empty host, or has no IP
						// count as wildcards. Only two real IPs that differ cause a mismatch, and
						// hops beyond the shorter route are ignored.
						if (myHost != otherHost)
						{
							if (myHost != null && !myHost.IsSpecialEmptyHost
								&& myHost.IPAddress != null
								&& otherHost != null && !otherHost.IsSpecialEmptyHost
								&& otherHost.IPAddress != null)
							{
								if (!myHost.IPAddress.Equals(otherHost.IPAddress))
								{
									return false;
								}
							}
						}
					}
					return true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="SymbolEditor"/> with the specified hop.
		/// </summary>
		/// <param name="hop">The hop.</param>
		/// <value>The host at hop</value>
		public SymbolEditor this[ushort hop]
		{
			get
			{
				return GetHost(hop);
			}
			set
			{
				Set(hop, value);
			}
		}

		/// <summary>
		/// Returns the host at a given hop.
		/// </summary>
		/// <param name="hop">The hop.</param>
		/// <returns>Host.</returns>
		public SymbolEditor GetHost(ushort hop)
		{
			lock (this)
			{
				// Hop 0 would index -1 and throw; hops past the end give null.
				if (_orderedHosts.Length >= hop)
				{
					return _orderedHosts[hop - 1];
				}
				else
					return null;
			}
		}

		/// <summary>
		/// Gets the host at some valid hop.
		/// </summary>
		/// <param name="hop">The hop.</param>
		/// <param name="host">The host.</param>
		/// <returns><c>true</c> if there is a host at the hop, <c>false</c> otherwise.</returns>
		public bool TryGetHost(ushort hop, out SymbolEditor host)
		{
			host = GetHost(hop);
			return (host != null);
		}

		/// <summary>
		/// Tries the get hop number.
		/// </summary>
		/// <param name="host">The host.</param>
		/// <param name="hop">The hop.</param>
		/// <returns><c>true</c> if the host is on the route, <c>false</c> otherwise.</returns>
		public bool TryGetHopNumber(SymbolEditor host, out ushort hop)
		{
			return TryGetHopNumber(host.HostID, out hop);
		}

		/// <summary>
		/// Tries the get hop number.
		/// </summary>
		/// <param name="hostID">The host identifier.</param>
		/// <param name="hop">The hop.</param>
		/// <returns><c>true</c> if the host is on the route, <c>false</c> otherwise.</returns>
		public bool TryGetHopNumber(int hostID, out ushort hop)
		{
			lock (this)
			{
				for (int i = 0; i < _orderedHosts.Length; i++)
				{
					SymbolEditor host = _orderedHosts[i];
					// Null hosts never match, and the first hop is returned. The result is
					// 1-based.
					if (host?.HostID == hostID)
					{
						hop = (ushort)(i + 1);
						return true;
					}
				}
			}
			hop = 0;
			return false;
		}

		/// <summary>
		/// Shortens the to hop, removing trailing hosts
		/// </summary>
		/// <param name="hop">The new last hop.</param>
		public void ShortenToHop(ushort hop)
		{
			lock (this)
			{
				// Only shortens and never grows. Trailing nulls inside the new length are kept.
				if (_orderedHosts.Length > hop)
				{
					Array.Resize(ref _orderedHosts, hop);
					_hashCode = 0;
					_assignedHopsCount = -1;
				}
			}
		}

		/// <summary>
		/// Gets the last host or null, if there are no hosts
		/// </summary>
		public SymbolEditor LastHost
		{
			get
			{
				lock (this)
				{
					return (_orderedHosts.Length > 0) ? _orderedHosts[_orderedHosts.Length - 1] : null;
				}
			}
		}

		/// <summary>
		/// Minimizes hosts that share an ip address to be only at the smallest hop index, for proper distance averaging (done by highest level analysis)
		/// </summary>
		public void RemoveHostsNotAtHop(SymbolEditor host, ushort hop)
		{
			lock (this)
			{
				for (int i = 0; i < _orderedHosts.Length; ++i)
				{
					// Compares by reference, so distinct objects with the same IP are not cleared
					// here.
					if (i + 1 != hop && _orderedHosts[i] == host)
					{
						_orderedHosts[i] = null;
					}
				}
				for (int i = _orderedHosts.Length - 1; i >= 0; --i) //remove sequential nulls from the end
				{
					if (_orderedHosts[i] != null)
					{
						if (i < _orderedHosts.Length - 1) //resize (remove trailing nulls)
							Array.Resize(ref _orderedHosts, i + 1);
						break;
					}
				}
				_hashCode = 0;
				_assignedHopsCount = -1;
			}
		}

		/// <summary>
		/// Fixes conflicts so that for a given hop not beyond the first the host ID's are in sorted order
		/// </summary>
		public void FixDuplicateOrdering()
		{
			lock (this)
			{
				for (int i = 0; i < _orderedHosts.Length; ++i)
				{
					for (int j = i + 1; j < _orderedHosts.Length; ++j)
					{
						if (_orderedHosts[i] != null && _orderedHosts[j] != null)
						{
							// Matching hosts are swapped into ascending HostID order. The assigned
							// count is unchanged because only positions move.
							if (_orderedHosts[i].PublishAssembly(_orderedHosts[j]))
							{
								if (_orderedHosts[i].HostID > _orderedHosts[j].HostID)
								{
									var tmp = _orderedHosts[i];
									_orderedHosts[i] = _orderedHosts[j];
									_orderedHosts[j] = tmp;
									_hashCode = 0;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>An <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.</returns>
		public IEnumerator<KeyValuePair<ushort, SymbolEditor>> GetEnumerator()
		{
			lock (this)
			{
				// The pairs are built as a snapshot under the lock, so the caller can iterate
				// without holding the lock. Empty hops are skipped.
				List<KeyValuePair<ushort, SymbolEditor>> keyValuePairs = new List<KeyValuePair<ushort, SymbolEditor>>(_orderedHosts.Length);

                for (int i = 0; i < _orderedHosts.Length; i++)
                {
					SymbolEditor iHost = _orderedHosts[i];
					if (iHost != null)
                    {
						keyValuePairs.Add(new KeyValuePair<ushort, SymbolEditor>((ushort)(i + 1), iHost));
                    }
                }
				return keyValuePairs.GetEnumerator();
            }
		}

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
