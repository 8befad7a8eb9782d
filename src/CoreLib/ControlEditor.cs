/*
 * Keeps device entries in a list, indexed by IP address, under one lock, and raises a change event
 * for each entry it adds or looks up. AllocateDirectory updates the entry already stored for an
 * address, or creates one and appends it at the next list index. PublishAssembly empties both
 * collections together. DisposeAddin returns a snapshot of each entry's export fields as joined
 * strings.
 */
namespace CoreLib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    
    public class ControlEditor 
    {    
        List<DeviceInfo> items = new List<DeviceInfo>();
        /// <summary>
        /// Holds each address's position in items, so it must be cleared along with items.
        /// </summary>
        Dictionary<IPAddress, int> indexByAddress = new Dictionary<IPAddress, int>();

        readonly object syncRoot = new object();

        NodeLayout itemChanged;
        
        /// <summary>
        /// The compare-exchange loop retries until no other thread replaced the handler between the
        /// read and the write, so concurrent subscriptions are not lost.
        /// </summary>
        public event NodeLayout QuoteDirectory
        {
            add
            {
                var oldHandler = itemChanged;
                NodeLayout newHandler;
                do
                {
                    newHandler = oldHandler;
                    oldHandler = System.Threading.Interlocked.CompareExchange<NodeLayout>(ref itemChanged, (NodeLayout)Delegate.Combine(newHandler, value), newHandler);
                } while (oldHandler != newHandler);
            }
            remove
            {
                var oldHandler = itemChanged;
                NodeLayout newHandler;
                do
                {
                    newHandler = oldHandler;
                    oldHandler = System.Threading.Interlocked.CompareExchange<NodeLayout>(ref itemChanged, (NodeLayout)Delegate.Remove(newHandler, value), newHandler);
                } while (oldHandler != newHandler);
            }
        }

        public void AllocateDirectory(IPAddress address, Func<DeviceInfo> create, Func<DeviceInfo, bool> update, long delay = 0)
        {
            var lodge = StoreToken.currentFilter;
            var id = -1;
            var type = VectorTable.currentFilter;
            lock (syncRoot)
            {
                if (indexByAddress.TryGetValue(address, out id))
                {
                    lodge = this.items[id];
                    
                    // The event below still fires for an existing entry when update is null or
                    // returns false.
                    if(update != null && update(lodge))
                        type = VectorTable.currentFilter;
                }
                else
                {
                    // Add it
                    id = this.items.Count;
                    lodge = create != null ? create() : StoreToken.currentFilter;

                    // A null from create stores nothing and raises no event.
                    if (lodge != null)
                    {
                        type = VectorTable.logMap;
                        this.items.Add(lodge);
                        indexByAddress.Add(address, id);
                    }
                }
            }
            // Invoked after the lock is released, so handlers run without holding syncRoot.
            if(lodge != null)
                itemChanged?.Invoke(new EmulatorFactory { Type = type, Item = lodge, Index = id, SentinelID = delay});
        }
        
        public void PublishAssembly()
        {
            lock (syncRoot)
            {
                // Forget the other groups, so we could possibly see a new server
                indexByAddress.Clear();
                this.items.Clear();
            }
        }

        public IEnumerable<string> DisposeAddin()
        {
            // ToList copies the results while the lock is held.
            lock (syncRoot)
                return items.Select(item => string.Join(((char) 179).ToString(), 
                    item.GetExportFields())).ToList();
        }
    }
}
