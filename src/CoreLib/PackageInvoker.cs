/*
 * Classifies and formats float measurements in which certain exact negative values act as markers.
 * The predicates compare a value with those markers or test it for negativity, and the tolerant
 * equality treats two NaNs as equal. The two formatters check markers, negative values and NaN in
 * a fixed order before formatting an ordinary number. The TimeSpan overload converts the duration
 * to whole milliseconds first.
 */
namespace CoreLib
{
    using global::System;
    using global::System.Globalization;

    public static class PackageInvoker
    {
        /// <summary>
        /// This int constant has the same numeric value as aqn.
        /// </summary>
        public const int currentFilter = -4194304;
        /// <summary>
        /// The markers are 1 apart, which a float represents exactly at this magnitude, so the
        /// exact == tests below can tell them apart.
        /// </summary>
        public static readonly float aqn = -4.194304E+06f;
        public static readonly float logMap = -4.194303E+06f;
        public static readonly float idToken = -4.194302E+06f;
        public static readonly float lastTimer = -4.194301E+06f;
        public static readonly float namesHeader = -4.1943E+06f;

        /// <summary>
        /// Two NaNs count as equal, and a single NaN never equals anything. Otherwise values match
        /// if identical, which also covers equal infinities whose difference is NaN, or if they
        /// differ by less than epsilon. For example, 1.0 and 1.05 with epsilon 0.1 match.
        /// </summary>
        public static bool QuoteDirectory(float first, float second, float epsilon)
        {
            return (float.IsNaN(first) && float.IsNaN(second))
                || (!float.IsNaN(first) && !float.IsNaN(second)
                && (first == second || Math.Abs(first - second) < epsilon));
        }

        public static bool AllocateDirectory(float value)
        {
            return value == PackageInvoker.aqn;
        }

        /// <summary>
        /// True for either of two markers, aqn or logMap.
        /// </summary>
        public static bool PublishAssembly(float value)
        {
            return PackageInvoker.AllocateDirectory(value) || PackageInvoker.TestDeployment(value);
        }

        public static bool DisposeAddin(float value)
        {
            return value == PackageInvoker.namesHeader;
        }

        /// <summary>
        /// True for any negative value, and every marker is negative.
        /// </summary>
        public static bool ViewOutline(float value)
        {
            return value < 0f;
        }

        public static bool BuildCondition(float value)
        {
            return value == PackageInvoker.idToken;
        }

        public static bool TestDeployment(float value)
        {
            return value == PackageInvoker.logMap;
        }

        public static string RebuildConfig(float value, int decimals = 2, string suffix = " ms", IFormatProvider provider = null)
        {
            if (provider == null)
            {
                // Numbers are formatted with CurrentUICulture by default, not CurrentCulture.
                provider = CultureInfo.CurrentUICulture;
            }
            // Order matters: aqn is negative too, so it must be tested before ViewOutline or it
            // would take the negative-value branch.
            if (PackageInvoker.AllocateDirectory(value))
            {
                return SymbolList.QuoteDirectory(5220);
            }
            if (PackageInvoker.ViewOutline(value))
            {
                return SymbolList.QuoteDirectory(55915);
            }
            if (PackageInvoker.TestDeployment(value) || float.IsNaN(value) || value < 0f)
            {
                return SymbolList.QuoteDirectory(55922);
            }
            // DeploymentService builds the format string from a SymbolList template, the decimals
            // count and another lookup. That format is applied to value using provider, and
            // MemoryResolver then combines the result with suffix.
            return MemoryResolver.QuoteDirectory(string.Format(provider, DeploymentService.QuoteDirectory(SymbolList.QuoteDirectory(55925), decimals, SymbolList.QuoteDirectory(3525)), new object[] { value }), suffix);
        }

        public static string ChangeDomain(float value)
        {
            if (PackageInvoker.AllocateDirectory(value))
            {
                return string.Empty;
            }
            if (PackageInvoker.ViewOutline(value))
            {
                return SymbolList.QuoteDirectory(55915);
            }
            if (PackageInvoker.TestDeployment(value) || float.IsNaN(value) || value < 0f)
            {
                return SymbolList.QuoteDirectory(55922);
            }
            // Math.Round uses round-half-to-even on the value promoted to double, so 2.5 gives 2
            // and 3.5 gives 4. The result is formatted with the current culture.
            return string.Format(SymbolList.QuoteDirectory(55934), Math.Round(value));
        }

        public static string RebuildConfig(TimeSpan duration)
        {
            // Ticks / 10000 is integer division, so the duration is cut to whole milliseconds
            // before formatting; 15999 ticks becomes 1. A negative duration becomes a negative
            // value and goes through the marker and negative checks.
            return PackageInvoker.RebuildConfig((float)(duration.Ticks / 10000L), 2, SymbolList.QuoteDirectory(1744), DatabaseSettings.currentFilter);
        }
    }
}
