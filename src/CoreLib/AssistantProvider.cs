using NGraphics;

namespace CoreLib {
    public static class AssistantProvider {
        /// <summary>
        /// Builds a colour from the red, green, blue and alpha fractions.
        /// </summary>
        public static Color QuoteDirectory(this RgbColor currentFilter) {
            return new Color(
                currentFilter.RedFraction,
                currentFilter.GreenFraction,
                currentFilter.BlueFraction,
                currentFilter.AlphaFraction);
        }
    }
}
