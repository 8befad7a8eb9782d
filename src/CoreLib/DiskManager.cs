using Remoting;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CoreLib {
    /// <summary>
    /// Gives access to the routes.  This class essentially provides runtime
    /// caching of the Routes table, and also assigns IDs to Routes
    /// that aren't saved.
    /// </summary>
    public class DiskManager {
        #region Constructor 

        public DiskManager(int nextCounter) {
            _counter = nextCounter;
        }

        public DiskManager() {
        }

        #endregion // constructors 

        #region Public Variables 

        private long _counter;

        /// <summary>
        /// Interlocked makes the increment atomic, so the first assigned ID is the starting counter
        /// plus one, e.g. 10 gives 11.
        /// </summary>
        private long NextCounter() { return System.Threading.Interlocked.Increment(ref this._counter); }

        /// <summary>
        /// The next RouteID that would be the counter.
        /// </summary>
        public long AllocateDirectory {
            // This returns the last ID handed out, not the next one; the next allocation is this
            // value plus one.
            get { return _counter; }
        }

        List<SolutionConverter> _routes = new List<SolutionConverter>(4);
        /// <summary>
        /// The list, represented as a read-only collection, of Routes known to this table.
        /// </summary>
        public ReadOnlyCollection<SolutionConverter> PublishAssembly {
            // A read-only wrapper over the live list; it is not a snapshot, so it changes as
            // routes are added or removed.
            get { return _routes.AsReadOnly(); }
        }

        #endregion // public variables 

        #region Public Methods 

        /// <summary>
        /// Sets the counter to the given value
        /// </summary>
        /// <param name="newCounter"></param>
        public void DisposeAddin(long newCounter) {
            // Written without locking or Interlocked, so calls racing with TestDeployment can
            // interleave.
            this._counter = newCounter;
        }

        /// <summary>
        /// Removes the route from the table
        /// </summary>
        /// <param name="solution"></param>
        public void ViewOutline(SolutionConverter solution) {
            lock (_routes) {
                _routes.Remove(solution);
            }
        }

        /// <summary>
        /// Clears all the routes from the table (but leaves the counter where it is.
        /// </summary>
        public void BuildCondition() {
            lock (_routes) {
                _routes.Clear();
            }
        }

        /// <summary>
        /// Adds the route to the table (forcibly) with the next counter ID.
        /// </summary>
        /// <param name="route"></param>
        public void TestDeployment(SolutionConverter route) {
            // A counter of -1 blocks new allocations; RebuildConfig also leaves a -1 counter
            // untouched.
            if (_counter == -1)
                throw new Exception("Not enough address space in route database.");
            lock (_routes) {
                // The caller's route ID is overwritten unconditionally.
                route.RouteID = NextCounter();
                _routes.Add(route);
            }
        }

        /// <summary>
        /// Adds a route to the table with a known ID if it doesn't already exist.
        /// </summary>
        /// <param name="solution">The route to attempt to add.</param>
        /// <returns>True if the add succeeded, or False if the solution was already known to the table.  Note that this add is based on the route ID.</returns>
        public bool RebuildConfig(SolutionConverter solution) {
            lock (_routes) {
                SolutionConverter route = _routes.FirstOrDefault(r => r.RouteID == solution.RouteID);
                // A match on both route ID and DbID must be the very same instance; an equal but
                // separate object for that ID is rejected as an error.
                if (route != null && route.DbID == solution.DbID
                  && route.RouteID == solution.RouteID) {
                    // Ensure that they're the same object
                    if (Object.ReferenceEquals(solution, route))
                        return false; // Already known..
                    else
                        throw new ArgumentException("Not the same route objects for the same route ID");
                }
                // The same route ID with a different DbID is treated as already known and not
                // added.
                if (route != null)
                    return false;

                // We're guaranteed to have -1 as counter if this happens, so we don't need to worry about masking the original
                if (_counter != -1) {
                    // We need to ensure that the max ID is greater than what's in the DB (or we'll have conflicts)
                    if (solution.RouteID > _counter)
                        _counter = solution.RouteID;
                }
                _routes.Add(solution);
                return true;
            }
        }

        /// <summary>
        /// Gets a route from the given ID, or null if the given route ID doesn't exist.
        /// </summary>
        /// <param name="routeID"></param>
        /// <returns></returns>
        public SolutionConverter ChangeDomain(long routeID) {
            lock (_routes) {
                for (int i = 0; i < _routes.Count; ++i) {
                    // This matches on DbID, not RouteID, despite the parameter name;
                    // ClearAssistant does the RouteID lookup.
                    if (_routes[i].DbID == routeID)
                        return _routes[i];
                }
                return null;
            }
        }

        /// <summary>
        /// If route with the given identifier exists, it is returned.
        /// </summary>
        /// <param name="id">Unique identifier of the route to return.</param>
        /// <returns>Route if exists; null otherwise.</returns>
        public SolutionConverter ClearAssistant(long id) {
            lock (_routes) {
                return _routes.FirstOrDefault(r => r.RouteID == id);
            }
        }

        /// <summary>
        /// Adds a route to the in-memory table if it doesn't already exist.
        /// </summary>
        /// <param name="solution">The route to attempt to register with this table.</param>
        /// <param name="addSent">OUPUT: Whether or not a previously existing route was found.</param>
        /// <returns>registered route if unique (added-sent == false) or a previously existing route if not unique (added-sent == true)</returns>
        public SolutionConverter RegisterForm(SolutionConverter solution, out bool addSent) {
            lock (_routes) {
                addSent = false;
                // The flag is set even when an existing route is returned instead of this one.
                solution.IsComplete = true; // Data is known to be complete from the database

                // Check to see if any other route has the same hops as this one.
                SolutionConverter d = _routes.
                  Where(r => r.Hosts.HasSameHosts(solution.Hosts)).
                  FirstOrDefault();
                if (d != null) {
                    addSent = true; // Let the caller know that it's a variant of the route
                    return d;
                }

                // The lock is re-entered on the same thread, which Monitor allows, so matching and
                // adding stay atomic.
                TestDeployment(solution);
                return solution;
            }
        }

        #endregion // public methods 
    }
}
