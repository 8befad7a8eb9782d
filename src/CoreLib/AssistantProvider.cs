using NGraphics;
using About = Utils.VectorProvider;

namespace CoreLib {
    public static class AssistantProvider {
        /// <summary>
        /// Builds a colour from the four stored components, passed in the order RegisterForm,
        /// FindConfig, LoadVector, DisconnectImage.
        /// </summary>
        public static Color QuoteDirectory(this AssemblyTable currentFilter) {
            return new Color(
                currentFilter.RegisterForm,
                currentFilter.FindConfig,
                currentFilter.LoadVector,
                currentFilter.DisconnectImage);
        }
    }
}
