using System.Collections.Generic;
using System.Text;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// Class AssemblySet.
    /// Implements the <see cref="System.Collections.Generic.SortedList{System.UInt16, System.Single}" />
    /// </summary>
    /// <seealso cref="System.Collections.Generic.SortedList{System.UInt16, System.Single}" />
    public class AssemblySet : SortedList<ushort, float>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblySet"/> class.
        /// </summary>
        public AssemblySet()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblySet"/> class.
        /// </summary>
        /// <param name="lengths">The route lengths by hop.</param>
        private AssemblySet(IDictionary<ushort, float> lengths)
            : base(lengths)
        {
        }

        /// <summary>
        /// Creates the specified hosts.
        /// </summary>
        /// <param name="hosts">The hosts.</param>
        /// <returns>AssemblySet.</returns>
        public static AssemblySet Create(RouteHosts hosts)
        {
            // One entry for each hop from 1 to LastHopNumber, filled with the placeholder
            // PackageInvoker.idToken. For 3 hops the keys are 1, 2, 3.
            ushort num = hosts.LastHopNumber;
            ushort[] keys = new ushort[num];
            float[] values = new float[num];
            for (int i = 0; i < num; i++)
            {
                keys[i] = (ushort)(i + 1);
                values[i] = PackageInvoker.idToken;
            }
            return new AssemblySet(new Utils.XmlFileStreamDirectoryTable.VectorResolverDirectoryTable<ushort, float>(keys, values));
        }

        /// <summary>
        /// Sets the specified hop.
        /// </summary>
        /// <param name="hop">The hop.</param>
        /// <param name="length">The d.</param>
        public void SetRouteLength(ushort hop, float length)
        {
            // Adds the hop if missing, otherwise overwrites it; the sorted order by hop is kept.
            this[hop] = length;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            foreach (float dist in this.Values)
            {
                builder.AppendFormat(", {0}", PackageInvoker.RebuildConfig(dist, 2, "ms", DatabaseSettings.currentFilter));
            }
            // No entries means empty text. Otherwise the leading ", " is dropped, so lengths 1.5
            // and 2 render as "a, b" in the formatted form.
            if (builder.Length == 0)
            {
                return string.Empty;
            }
            return builder.ToString().Remove(0, 2);
        }

        /// <summary>
        /// Gets the route length.
        /// </summary>
        /// <param name="hop">The hop.</param>
        public string GetRouteLength(ushort hop)
        {
            // Hops that are not present give null rather than formatted text.
            if (!this.ContainsKey(hop))
            {
                return null;
            }
            return PackageInvoker.RebuildConfig(this[hop], 2, "ms", DatabaseSettings.currentFilter);
        }

        /// <summary>
        /// Fills to length.
        /// </summary>
        /// <param name="hosts">The hops.</param>
        public void FillToLength(RouteHosts hosts)
        {
            ushort num = hosts.LastHopNumber;
            // Goes backwards so removals do not shift the indexes still to be visited.
            for (int i = this.Count - 1; i >= 0; i--)
            {
                var key = this.Keys[i];
                if (key > num)
                {
                    this.Remove(key);
                }
            }
            // After this loop the keys are exactly 1..LastHopNumber. Existing lengths are kept and
            // gaps get the placeholder.
            for (ushort i = 1; i <= num; i++)
            {
                if (!this.ContainsKey(i))
                {
                    this.Add(i, PackageInvoker.idToken);
                }
            }
        }
    }
}
