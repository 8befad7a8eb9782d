/*
 * Plain data holder: four settable properties, with no logic or validation, and a constructor that
 * leaves each at its default.
 */
using System.Net.NetworkInformation;

namespace CoreLib
{
    public class TemplateStream
    {
        public TemplateStream()
        {
        }

        public ProjectHelper NewTimeGraphVM { get; set; }

        public string CollectorID { get; set; }

        public int HostID { get; set; }

        public bool TimegraphAdded { get; set; }
    }
}
