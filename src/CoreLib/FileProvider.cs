using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace CoreLib
{
    /// <summary>
    /// Renders a page template. Literal text and &lt;% code %&gt; blocks (&lt;%= expr %&gt; writes
    /// the value) are gathered into one script by QuoteDirectory; the script runs in currentFilter
    /// with the caller's named arguments, and what it writes through Response is the page.
    /// </summary>
    public class FileProvider
    {
        public DialogScope currentFilter;
        public VectorDictionary QuoteDirectory = new VectorDictionary();

        public FileProvider(bool debug)
        {
            currentFilter = new DialogScope(null, null, debug);
        }

        /// <summary>
        /// The object the script writes the page through: Write(value) adds a value, Load(index)
        /// adds one of the template's literal pieces.
        /// </summary>
        public class ResponseWriter
        {
            private VectorDictionary page;

            public ResponseWriter(VectorDictionary page)
            {
                this.page = page;
            }

            public void Write(object value)
            {
                page.PublishAssembly(Convert.ToString(value, CultureInfo.InvariantCulture));
            }

            public void Load(int index)
            {
                page.AllocateDirectory(index);
            }
        }

        /// <summary>
        /// An unclosed block runs to the end of the text. With debugging on, the loader is told the
        /// script that was run (its outline event).
        /// </summary>
        public string ClearAssistant(string url, string text, Dictionary<string, object> args, RegistryInfo loader)
        {
            int pos = 0;
            while (pos < text.Length)
            {
                int open = text.IndexOf("<%", pos, StringComparison.Ordinal);
                if (open < 0)
                {
                    open = text.Length;
                }
                QuoteDirectory.ChangeDomain(text.Substring(pos, open - pos));
                if (open == text.Length)
                {
                    break;
                }
                int close = text.IndexOf("%>", open + 2, StringComparison.Ordinal);
                if (close < 0)
                {
                    close = text.Length;
                }
                QuoteDirectory.ClearAssistant(text.Substring(open + 2, close - open - 2).Trim());
                pos = close + 2;
            }

            // Literal pieces appear in the script as Load directives and written values as
            // delimited Response.Write calls; both become plain statements.
            string script = Regex.Replace(QuoteDirectory.TestDeployment(), "<%@ Load=\"(\\d+)\" %>", "Response.Load($1);");
            script = script.Replace("<%", "").Replace("%>", "");

            foreach (KeyValuePair<string, object> arg in args)
            {
                currentFilter.SetValue(arg.Key, arg.Value);
            }
            currentFilter.SetValue("Response", new ResponseWriter(QuoteDirectory));
            currentFilter.EngineName = url;

            if (currentFilter.DebugEnabled)
            {
                loader?.QuoteDirectory(url, QuoteDirectory.Scopes, script);
            }

            currentFilter.Run(script);

            return QuoteDirectory.BuildCondition();
        }
    }
}
