/*
 * Turns workspace text into an object graph. ConditionList.QuoteDirectory cleans and wraps the
 * text and parses it once as XML. It deserializes that document into targets and summaries, then
 * reads a nested list of attribute values from the same document to set each item's IsVisible
 * flag. GroupScope, BitmapToken, EditorType and SymbolSite are XML-serializable records whose
 * attributes map onto same-named properties. IsVisible is overwritten by the parser after
 * deserialization, so any stored value is replaced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace CoreLib
{
    [XmlRoot("Workspace")]
    public class ConditionList
    {
        public static ConditionList QuoteDirectory(string currentFilter)
        {
            var xs = new XmlSerializer(typeof(ConditionList));
            // Strips every occurrence of a fixed marker before wrapping; a null input throws here.
            string cm = currentFilter.Replace(SymbolList.QuoteDirectory(4457), "");
            XDocument doc;
            // DTDs are parsed so entity declarations expand, but with no resolver nothing external
            // is fetched, and expansion is capped at ten million characters.
            var readerSettings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Parse,
                XmlResolver = null,
                MaxCharactersFromEntities = 10000000,
                IgnoreWhitespace = true
            };
            // The cleaned text is inserted into a format template, so the template supplies the
            // surrounding markup.
            using (var reader = XmlReader.Create(new StringReader(string.Format(SymbolList.QuoteDirectory(4534), cm)), readerSettings))
            {
                doc = XDocument.Load(reader);
            }
            // Deserializes from the already parsed tree rather than re-reading the string, so the
            // same tree also serves the element lookups below.
            ConditionList wk = (ConditionList)xs.Deserialize(doc.CreateReader());
            // Targets with a null or empty TargetName are dropped, so nothing later sees them.
            wk.Targets.RemoveAll(t => string.IsNullOrEmpty(t.TargetName));
            var sHolder = doc.Element(ProcessScope.QuoteDirectory(SymbolList.QuoteDirectory(4587)))?.Element(ProcessScope.QuoteDirectory(SymbolList.QuoteDirectory(4606)));
            // A missing nested element aborts the whole load instead of returning a partial
            // workspace.
            if (sHolder == null)
            {
                throw new AssistantHelper();
            }

            // Walks five element levels down and keeps elements whose attribute passes
            // ProjectResolver.QuoteDirectory against a fixed string. It then collects a second
            // attribute's non-empty values, so two matching leaves with values "a" and "" give
            // {"a"}. An empty chain yields an empty array.
            var hideElems = doc.Element(ProcessScope.QuoteDirectory(SymbolList.QuoteDirectory(4587)))?.Element(ProcessScope.QuoteDirectory(SymbolList.QuoteDirectory(4606)))?.Elements(ProcessScope.QuoteDirectory(SymbolList.QuoteDirectory(4623))).Elements(ProcessScope.QuoteDirectory(SymbolList.QuoteDirectory(4632))).Elements(ProcessScope.QuoteDirectory(SymbolList.QuoteDirectory(4632))).Where(t => ProjectResolver.QuoteDirectory(t.Attribute(ProcessScope.QuoteDirectory(SymbolList.QuoteDirectory(76217)))?.Value, SymbolList.QuoteDirectory(42845))).Select(t => t.Attribute(ProcessScope.QuoteDirectory(SymbolList.QuoteDirectory(76232)))?.Value).Where(h => !string.IsNullOrEmpty(h)).ToArray() ?? new string[0];
            // Every target's flag is reset: true only when its UniqueID appears in the collected
            // values, false otherwise.
            foreach (SymbolSite target in wk.Targets)
            {
                target.IsVisible = hideElems.Contains(target.UniqueID);
            }

            // Summaries follow the same rule as targets.
            foreach (GroupScope sum in wk.Summaries)
            {
                sum.IsVisible = hideElems.Contains(sum.UniqueID);
            }
            return wk;
        }

        [XmlArrayItem("Target")]
        [XmlArray("Targets")]
        public List<SymbolSite> Targets { get; set; }
        [XmlArrayItem("Summary")]
        [XmlArray("Summaries")]
        public List<GroupScope> Summaries { get; set; }
    }

    public class GroupScope
    {
        [XmlAttribute("TimeGraphTime")]
        public int TimeGraphTime { get; set; }
        [XmlAttribute("SummaryCaption")]
        public string SummaryCaption { get; set; }
        [XmlAttribute("AllTargets")]
        public int AllTargets { get; set; }
        [XmlAttribute("UniqueID")]
        public string UniqueID { get; set; }
        public bool IsVisible { get; set; }
        [XmlArray("TimeGraphs")]
        [XmlArrayItem("TimeGraph")]
        public List<BitmapToken> TimeGraphs { get; set; }
        [XmlArrayItem("Target")]
        [XmlArray("Targets")]
        public List<EditorType> Targets { get; set; }
    }

    public class BitmapToken
    {
        [XmlAttribute("HostID")]
        public string HostID { get; set; }
        [XmlAttribute("IPAddress")]
        public string IPAddress { get; set; }
        [XmlAttribute("Visible")]
        public int Visible { get; set; }
    }

    public class EditorType
    {
        [XmlAttribute("TargetID")]
        public string TargetID { get; set; }
        [XmlAttribute("HostID")]
        public string HostID { get; set; }
        [XmlAttribute("IP")]
        public string IP { get; set; }
    }

    public class SymbolSite
    {
        [XmlAttribute("TargetName")]
        public string TargetName { get; set; }
        [XmlAttribute("IP")]
        public string IP { get; set; }
        [XmlAttribute("DNS")]
        public string Dns { get; set; }
        [XmlAttribute("TraceCount")]
        public int TraceCount { get; set; }
        [XmlAttribute("FocusPeriod")]
        public string FocusPeriod { get; set; }
        [XmlAttribute("TraceInterval")]
        public int TraceInterval { get; set; }
        [XmlAttribute("UniqueSaveName")]
        public string UniqueSaveName { get; set; }
        [XmlAttribute("Config")]
        public string Config { get; set; }
        [XmlAttribute("UniqueID")]
        public string UniqueID { get; set; }
        public bool IsVisible { get; set; }
        [XmlAttribute("TargetPaused")]
        public bool TargetPaused { get; set; }
        [XmlAttribute("WorkspaceDataFile")]
        public string WorkspaceDataFile { get; set; }
        [XmlAttribute("TargetSpecificAlerts")]
        public string TargetSpecificAlerts { get; set; }
        [XmlArrayItem("TimeGraph")]
        [XmlArray("TimeGraphs")]
        public List<BitmapToken> TimeGraphs { get; set; }
        /// <summary>
        /// Maps UniqueID through Utils.FormSetDirectoryTable.ViewOutline and returns the result's
        /// string form.
        /// </summary>
        public string QuoteDirectory()
        {
            return Utils.FormSetDirectoryTable.ViewOutline(UniqueID).ToString();
        }
    }
}
