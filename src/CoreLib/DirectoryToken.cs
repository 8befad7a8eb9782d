/*
 * Converts between text in a sectioned key/value format and a dictionary of sections, each mapping
 * keys to values. Parsing walks the lines, switches the current section on header lines and adds
 * key/value lines to that section. Pairs that appear before any header go into the section with
 * the empty name. Serialising appends each section's name line followed by its key/value lines,
 * using helpers from other classes.
 */
using System.Collections.Generic;

namespace CoreLib
{
    public class DirectoryToken
    {
        public static Dictionary<string, Dictionary<string, string>> QuoteDirectory(string text)
        {
            // The first element is set to '\n', and the array is then passed to Split as its
            // separator set.
            char[] c = ControlCollection.QuoteDirectory(1);
            c[0] = '\n';
            // The empty-named section exists from the start so that pairs before the first header
            // have a section to go into.
            var sections = new Dictionary<string, Dictionary<string, string>>() { [""] = new Dictionary<string, string>() };
            // Windows line endings are normalised to '\n' before lines are split on '\n'.
            var data = text.Replace("\r\n", "\n").Split(c);

            var section = "";
            // Lines that match neither test, such as blank lines, are skipped.
            foreach (var line in data)
            {
                // A header is a line that starts and ends with the two SymbolList markers.
                // Substring(1, Length - 2) drops exactly one character from each end to get the
                // section name.
                if (line.StartsWith(SymbolList.QuoteDirectory(55912)) && line.EndsWith(SymbolList.QuoteDirectory(36442)))
                {
                    section = line.Substring(1, line.Length - 2);
                    // A repeated header reuses the existing section, so its later pairs merge into
                    // that section.
                    if (!sections.ContainsKey(section)) sections[section] = new Dictionary<string, string>();
                }
                else if (line.Contains(SymbolList.QuoteDirectory(5300)))
                {
                    // Splits at the first '=' only, so the value keeps any further '='. A
                    // duplicate key in one section throws.
                    var parts = line.Split(new[] { '=' }, 2);
                    var key = parts[0];
                    var value = parts[1];
                    sections[section].Add(key, value);
                }
            }

            return sections;
        }

        public static string AllocateDirectory(Dictionary<string, Dictionary<string, string>> config)
        {
            var text = "";
            foreach (var section in config)
            {
                // Each section opens with the accumulated text, the section key and a SymbolList
                // suffix, combined by ConfigEventArgs. The empty-named section is written too.
                text = ConfigEventArgs.QuoteDirectory(text, section.Key, SymbolList.QuoteDirectory(311));

                foreach (var kv in section.Value)
                {
                    text = QueueFactory.QuoteDirectory(new[] { text, kv.Key, SymbolList.QuoteDirectory(5300), kv.Value, SymbolList.QuoteDirectory(311) });
                }
            }
            return text;
        }
    }
}
