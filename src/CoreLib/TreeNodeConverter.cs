using System.Collections.Generic;
using System.Linq;

namespace CoreLib
{
    /// <summary>
    /// A grid's column definitions, in display order, with the stat definitions their values are
    /// read through.
    /// </summary>
    public class TreeNodeConverter : List<PageQueue>
    {
        public ConnectionLayout StatDefs { get; set; }

        /// <summary>
        /// A copy whose columns can be changed (widths, visibility) without touching these; the
        /// stat definitions stay shared.
        /// </summary>
        public TreeNodeConverter PublishAssembly()
        {
            var copy = new TreeNodeConverter { StatDefs = StatDefs };
            copy.AddRange(this.Select(col => (PageQueue)col.DisposeAddin()));
            return copy;
        }

        /// <summary>
        /// The column of that name as a sort comparer, or null.
        /// </summary>
        public PageQueue DisposeAddin(string name)
        {
            return this.FirstOrDefault(col => col.Name == name);
        }
    }
}
