/*
 * Defines the abstract column description that the other column types extend: captions, alignment,
 * grid flags, width and the names of the stats a column needs. Opt-in mode limits JSON
 * serialization to Name, Visible and PublishAssembly. Subclasses supply Compare for sorting and
 * AllocateDirectory for cell text.
 */
using CoreLib;
using Newtonsoft.Json;
using System.Collections.Generic;
using Seldevel.Model;

namespace CoreLib
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class PageQueue : IComparer<DockingPaneHelper>
    {
        private PageStream gridType = PageStream.logMap | PageStream.idToken;

        protected float publishAssembly;

        [JsonProperty]
        public string Name { get; set; }

        public string Type { get; set; }

        public string Hint { get; set; }

        public string Caption { get; set; }

        public string MenuCaption { get; set; }

        public Addin TextMeasurer { get; set; }

        public PageStream GridType
        {
            get
            {
                return this.gridType;
            }
            set
            {
                this.gridType = value;
            }
        }

        public ConfigSet Align { get; set; }

        public bool CanChangeVisible { get; set; }

        public float SizeAbility { get; set; }

        [JsonProperty]
        public bool Visible { get; set; }

        [JsonProperty]
        public float PublishAssembly
        {
            get
            {
                return publishAssembly;
            }
            // Writes go through the virtual QuoteDirectory so subclasses can react to width
            // changes, including values set during JSON deserialization.
            set
            {
                QuoteDirectory(value);
            }
        }

        public string[] StatsNeeded { get; set; }

        protected PageQueue()
        {
        }

        protected virtual void QuoteDirectory(float width)
        {
            publishAssembly = width;
        }

        public abstract int Compare(DockingPaneHelper x, DockingPaneHelper y);

        public virtual string AllocateDirectory(DockingPaneHelper item)
        {
            return "";
        }

        /// <summary>
        /// Returns a shallow copy, so reference members such as StatsNeeded and TextMeasurer are
        /// shared with the original.
        /// </summary>
        public object DisposeAddin()
        {
            return MemberwiseClone();
        }
    }
}
