/*
 * Transfer-marked ISquad implementation. Deletable and the two description checks are computed on
 * each read, not stored.
 */
using Remoting;
using System.Text.RegularExpressions;
using CoreLib;

namespace Seldevel.Persistence
{
    [ConstructClass(ConstructType.Transfer)]
    public class Squad : ISquad
    {
        /// <summary>
        /// Matches "Initiated " followed by digits shaped as a date and time; the '.' accepts any
        /// character between date and time.
        /// </summary>
        private static readonly Regex _defaultDescriptionRegex = new Regex(@"^Initiated \d\d\d\d-\d\d-\d\d.\d\d:\d\d:\d\d");
        public Squad () { }

        public int DbID { get; set; }
        public System.Guid Guid { get; set; }
        public System.DateTime CreatedTimestamp { get; set; }
        public string Description { get; set; }

        public bool IsCurrentlyRunning { get; set; }
        public bool Deletable => !IsCurrentlyRunning; // deletable if not running

        public bool IsNewlyCreated { get; set; }

        public bool HasDefaultDescription
        {
            get
            {
                // Every regex match also starts with "Initiated ", so the result equals the
                // StartsWith test alone. A null Description throws.
                if (_defaultDescriptionRegex.IsMatch(Description))
                    return true;
                return Description.StartsWith("Initiated ");
            }
        }

        public bool IsSentinelSquad => ProjectResolver.QuoteDirectory(Description, "%");
    }
}
