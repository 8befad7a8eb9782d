using System;
using System.Collections.Generic;
using System.IO;

namespace Utils
{
    /// <summary>Parses "key=value" lines (split at the first '='); lines without '=' are skipped.</summary>
    public static class AssemblyServiceDirectoryTable
    {
        public static Dictionary<string, string> QuoteDirectory(string currentFilter)
        {
            var pairs = new Dictionary<string, string>();
            foreach (var line in currentFilter.Split('\n'))
            {
                var pair = line.TrimEnd('\r').Split(new[] { '=' }, 2);
                if (pair.Length == 2)
                    pairs[pair[0]] = pair[1];
            }
            return pairs;
        }
    }

    /// <summary>A byte count as text in the largest fitting unit, e.g. 1536 with 1 decimal gives "1.5 KB".</summary>
    public static class BuilderDesignerDirectoryTable
    {
        public static string QuoteDirectory(long currentFilter, int logMap, string idToken)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = currentFilter;
            int unit = 0;
            while (Math.Abs(size) >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return Math.Round(size, logMap).ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + units[unit] + idToken;
        }
    }

    public static class DeploymentEventArgsDirectoryTable
    {
        /// <summary>Calls the action for each item in order.</summary>
        public static void AllocateDirectory<T>(T[] currentFilter, Action<T> logMap)
        {
            foreach (var item in currentFilter)
                logMap(item);
        }
    }

    public static class XmlFileStreamDirectoryTable
    {
        /// <summary>A map filled from parallel key and value arrays.</summary>
        public class VectorResolverDirectoryTable<TKey, TValue> : Dictionary<TKey, TValue>
        {
            public VectorResolverDirectoryTable(TKey[] keys, TValue[] values)
            {
                for (int i = 0; i < keys.Length; i++)
                    Add(keys[i], values[i]);
            }
        }
    }

    public static class ConfigCollectionDirectoryTable
    {
        /// <summary>The whole text of a file.</summary>
        public static string QuoteDirectory(string currentFilter) => File.ReadAllText(currentFilter);
    }

    public static class ControlTokenDirectoryTable
    {
        /// <summary>Rounds to the given number of decimals (to even on a tie).</summary>
        public static double QuoteDirectory(double currentFilter, int logMap) => Math.Round(currentFilter, logMap);
    }

    public static class PageFactoryDirectoryTable
    {
        /// <summary>An organisation name without surrounding white space; null gives "".</summary>
        public static string QuoteDirectory(string currentFilter) => (currentFilter ?? string.Empty).Trim();
    }

    public static class FormSetDirectoryTable
    {
        /// <summary>Reads a GUID in any of its text forms; ToString gives the canonical form.</summary>
        public static Guid ViewOutline(string currentFilter) => Guid.Parse(currentFilter);
    }

    public static class LatencyHelper
    {
        /// <summary>True for the timeout code -1 (a lost reply); other negative codes are not errors.</summary>
        public static bool IsError(float currentFilter) => currentFilter == -1f;
    }
}
