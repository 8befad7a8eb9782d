/*
 * Supplies a ClientEditor whose descriptive values are fixed rather than computed. Four string
 * properties return the same SymbolList lookup, the product OS is reported as not specified, and
 * the platform comes from a shared static GroupQueue instance. AboutInfo is the only settable
 * member. It starts as a ReferenceFactory built from two SymbolList lookups and the UTC time at
 * construction.
 */
using System;
using Seldevel.Common;

namespace CoreLib
{
    public class AspectInvoker : ClientEditor
    {
        /// <summary>
        /// The timestamp is taken once per instance, when this field initializer runs. It therefore
        /// reflects construction time, not the time AboutInfo is read.
        /// </summary>
        private ReferenceFactory aboutInfo = new ReferenceFactory(SymbolList.QuoteDirectory(55505), SymbolList.QuoteDirectory(55532), DateTime.UtcNow);
        public AspectInvoker() : base() 
        {
        }

        public ReferenceFactory AboutInfo
        {
            get
            {
                return this.aboutInfo;
            }
            set
            {
                this.aboutInfo = value;
            }
        }

        /// <summary>
        /// AppDataFolder, QuoteDirectory, AllocateDirectory and PublishAssembly all return the
        /// lookup used as the first argument of the initial AboutInfo. Changing that index changes
        /// every one of them.
        /// </summary>
        public string AppDataFolder
        {
            get
            {
                return SymbolList.QuoteDirectory(55505);
            }
        }

        public string QuoteDirectory
        {
            get
            {
                return SymbolList.QuoteDirectory(55505);
            }
        }

        public ProductOS ProductOS
        {
            get
            {
                return ProductOS.NotSpecified;
            }
        }

        public string AllocateDirectory
        {
            get
            {
                return SymbolList.QuoteDirectory(55505);
            }
        }

        public string PublishAssembly
        {
            get
            {
                return SymbolList.QuoteDirectory(55505);
            }
        }

        public GroupQueue PP2Platform
        {
            get
            {
                return GroupQueue.currentFilter;
            }
        }
    }
}
