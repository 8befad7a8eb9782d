/*
 * Holds process-wide defaults: the current ClientEditor, which starts as an AspectInvoker, and an
 * ActivitySite. QuoteDirectory reads AboutInfo from whichever editor is current at the time of the
 * call, so after AllocateDirectory swaps the editor, later reads come from the new one.
 */
namespace CoreLib
{
    public static class PackageSerializer
    {
        private static ClientEditor productInfo = new AspectInvoker();
        public static ClientEditor ProductInfo
        {
            get
            {
                return productInfo;
            }
            private set
            {
                productInfo = value;
            }
        }

        public static ReferenceFactory QuoteDirectory
        {
            get
            {
                return ProductInfo.AboutInfo;
            }
        }

        private static ActivitySite features = new ActivitySite();

        public static ActivitySite Features
        {
            get
            {
                return features;
            }
            private set
            {
                features = value;
            }
        }

        /// <summary>
        /// The old editor's AboutInfo is not carried over. Passing null is accepted here, but
        /// QuoteDirectory then fails when it dereferences ProductInfo.
        /// </summary>
        public static void AllocateDirectory(ClientEditor info)
        {
            ProductInfo = info;
        }
    }
}
