/*
 * Answers a few environment questions once per process and caches the answers. The OS checks use
 * RuntimeInformation. The three assembly checks scan the assemblies already loaded into the
 * current AppDomain for a name that ProjectResolver.QuoteDirectory matches against a string from
 * SymbolList.QuoteDirectory. Each answer sits in a Lazy<bool>, so the first read of a property
 * does the work and later reads return the stored value. BuildCondition is derived from
 * PublishAssembly and ViewOutline. AddinLayout beside it is a table of shared read-only colors
 * built at type initialization.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace CoreLib
{
    public static class AssemblyHelper
    {
        /// <summary>
        /// Lazy&lt;bool&gt; built with only a factory is thread-safe, so if several threads read
        /// QuoteDirectory for the first time at once, the platform check still runs a single time.
        /// </summary>
        private static Lazy<bool> isWindows = new Lazy<bool>(() =>
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        });

        private static Lazy<bool> isLinux = new Lazy<bool>(() =>
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
        });

        /// <summary>
        /// The scan happens on the first read of PublishAssembly. An assembly loaded after that
        /// point never changes the cached answer, so reading it too early can lock in false.
        /// </summary>
        private static Lazy<bool> hasFirstAssembly = new Lazy<bool>(() =>
        {
            return AppDomain.CurrentDomain.GetAssemblies().Any(a => ProjectResolver.QuoteDirectory(a.GetName().Name, SymbolList.QuoteDirectory(110696)));
        });

        private static Lazy<bool> hasSecondAssembly = new Lazy<bool>(() =>
        {
            return AppDomain.CurrentDomain.GetAssemblies().Any(a => ProjectResolver.QuoteDirectory(a.GetName().Name, SymbolList.QuoteDirectory(110719)));
        });

        private static Lazy<bool> hasThirdAssembly = new Lazy<bool>(() =>
        {
            return AppDomain.CurrentDomain.GetAssemblies().Any(a => ProjectResolver.QuoteDirectory(a.GetName().Name, SymbolList.QuoteDirectory(110742)));
        });

        /// <summary>
        /// Depends on two other lazies, and || short-circuits, so the third-assembly scan runs only
        /// when the first-assembly check returned false.
        /// </summary>
        private static Lazy<bool> hasFirstOrThirdAssembly = new Lazy<bool>(() =>
        {
            return AssemblyHelper.PublishAssembly || AssemblyHelper.ViewOutline;
        });

        /// <summary>
        /// Checks if Windows is executing the current assembley on.
        /// </summary>
        public static bool QuoteDirectory => isWindows.Value;

        /// <summary>
        /// Checks if Linux is executing the current assembley on.
        /// </summary>
        public static bool AllocateDirectory => isLinux.Value;

        public static bool PublishAssembly => hasFirstAssembly.Value;

        public static bool DisposeAddin => hasSecondAssembly.Value;

        public static bool ViewOutline => hasThirdAssembly.Value;

        /// <summary>
        /// IconSettings' static constructor reads this together with DisposeAddin to switch named
        /// semaphores off.
        /// </summary>
        public static bool BuildCondition => hasFirstOrThirdAssembly.Value;
    }

    /// <summary>
    /// The static readonly colors are created in field order when the class is first touched. An
    /// exception thrown by any initializer here surfaces as a TypeInitializationException on every
    /// later access to the class.
    /// </summary>
    public class AddinLayout
    {
        public static readonly RgbColor currentFilter = RgbColor.FromHex(SymbolList.QuoteDirectory(55996), 1f);
        public static readonly RgbColor logMap = RgbColor.FromHex(SymbolList.QuoteDirectory(56009), 1f);
        public static readonly RgbColor idToken = RgbColor.FromHex(SymbolList.QuoteDirectory(56022), 1f);
        public static readonly RgbColor lastTimer = RgbColor.FromHex(SymbolList.QuoteDirectory(56035), 1f);
        public static readonly RgbColor namesHeader = RgbColor.FromHex(SymbolList.QuoteDirectory(56048), 1f);
        public static readonly RgbColor variableHandle = RgbColor.FromHex(SymbolList.QuoteDirectory(56061), 1f);
        public static readonly RgbColor previousWindow = RgbColor.FromHex(SymbolList.QuoteDirectory(56074), 1f);
        public static readonly RgbColor fontMap = RgbColor.FromHex(SymbolList.QuoteDirectory(56087), 1f);
        public static readonly RgbColor previousFilter = RgbColor.FromHex(SymbolList.QuoteDirectory(56100), 1f);
        public static readonly RgbColor managerList = RgbColor.FromHex(SymbolList.QuoteDirectory(56113), 1f);
        /// <summary>
        /// Float overload with channels in the 0 to 1 range, so 1,0,0 is full red and 0,0,1 is full
        /// blue, each with 0.8 as the fourth component.
        /// </summary>
        public static readonly RgbColor parentSession = RgbColor.FromRgb(1f, 0f, 0f, 0.8f);
        public static readonly RgbColor wrapperCollection = RgbColor.FromRgb(0f, 0f, 1f, 0.8f);
        public static readonly RgbColor fontSet = RgbColor.FromRgb(0.2f, 0.2f, 0.2f, 0.8f);
        public static readonly RgbColor valuesAvailable = RgbColor.FromHex(SymbolList.QuoteDirectory(56126), 1f);
        public static readonly RgbColor userDataID = RgbColor.FromHex(SymbolList.QuoteDirectory(56139), 1f);
        /// <summary>
        /// With saturation 0 the hue has no effect and the result is a grey whose channels all
        /// equal the value, here 0.96, a near-white.
        /// </summary>
        public static readonly RgbColor captionAvailable = RgbColor.FromHsv(0f, 0f, 0.96f, 1f);

        /// <summary>
        /// Byte overload with 0 to 255 per channel, so the fourth value, 180, is about 0.71 of full
        /// scale.
        /// </summary>
        public static readonly RgbColor currentTimer = RgbColor.FromRgb((byte) 28, (byte) 58, (byte) 14,
            (byte) 180);

        public static readonly RgbColor currentManager = RgbColor.Black;
        public static readonly RgbColor pathID = RgbColor.FromRgb((byte) 112, (byte) 112, (byte) 117, (byte) 255);
        public static readonly RgbColor namesCache = RgbColor.FromHex(SymbolList.QuoteDirectory(56152), 1f);
        public static readonly RgbColor rootSession = RgbColor.FromRgb((byte) 110, (byte) 0, (byte) 1, (byte) 255);
        public static readonly RgbColor managerToken = RgbColor.FromHsv(0f, 0f, 0.03f, 0.08f);
        public static readonly RgbColor generatorLength = RgbColor.FromHsv(0f, 0f, 0.03f, 0.21f);
        public static readonly RgbColor parentContainer = RgbColor.FromHsv(0f, 0f, 0.7f, 0.6f);
        public static readonly RgbColor containerEnabled = RgbColor.LightGray;
        public static readonly RgbColor optionsPosition = RgbColor.FromHsv(0f, 0f, 0.1f, 1f);
        /// <summary>
        /// currentWrapper, firstNames, lockMap, currentUri and childWindow share the same 0.25
        /// grey. They are separate fields, so changing one leaves the others as they are.
        /// </summary>
        public static readonly RgbColor currentWrapper = RgbColor.FromHsv(0f, 0f, 0.25f, 1f);
        public static readonly RgbColor firstNames = RgbColor.FromHsv(0f, 0f, 0.25f, 1f);
        public static readonly RgbColor lockMap = RgbColor.FromHsv(0f, 0f, 0.25f, 1f);
        public static readonly RgbColor currentUri = RgbColor.FromHsv(0f, 0f, 0.25f, 1f);
        public static readonly RgbColor childWindow = RgbColor.FromHsv(0f, 0f, 0.25f, 1f);
        public static readonly RgbColor fontCollection = RgbColor.FromRgb((byte) 195, (byte) 0, (byte) 0, (byte) 255);
        public static readonly RgbColor previousPath = RgbColor.FromRgb((byte) 195, (byte) 0, (byte) 0, (byte) 255);
        public static readonly RgbColor messageAvailable = RgbColor.FromHsv(0f, 0f, 0.35f, 1f);
        public static readonly RgbColor variableAvailable = RgbColor.FromHsv(0f, 0f, 0.65f, 1f);
        /// <summary>
        /// Unlike the other hex-based entries, this one passes 0.3 instead of 1 as the second
        /// argument.
        /// </summary>
        public static readonly RgbColor activeNames = RgbColor.FromHex(SymbolList.QuoteDirectory(1754), 0.3f);
        public static readonly RgbColor addressDisposed = RgbColor.FromHex(SymbolList.QuoteDirectory(56165), 1f);
        public static readonly RgbColor windowDisposed = RgbColor.FromHex(SymbolList.QuoteDirectory(56178), 1f);
        public static readonly RgbColor reasonMap = RgbColor.FromHex(SymbolList.QuoteDirectory(56191), 1f);
        public static readonly RgbColor uriCount = RgbColor.FromRgb((byte) 254, (byte) 210, (byte) 206, (byte) 255);
        public static readonly RgbColor cancelMap = RgbColor.FromRgb((byte) 255, (byte) 236, (byte) 207, (byte) 255);
        public static readonly RgbColor rootVersion = RgbColor.FromRgb((byte) 224, (byte) 240, (byte) 215, (byte) 255);
        public static readonly RgbColor variableDisposed = RgbColor.FromRgb((byte) 255, (byte) 185, (byte) 185, (byte) 255);
    }
}
