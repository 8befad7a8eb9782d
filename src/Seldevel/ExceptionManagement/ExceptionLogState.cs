/*
 * Holds the persisted log state: kept bundles and per-hash occurrence records, both starting
 * empty.
 */
using System.Collections.Generic;

namespace Seldevel.ExceptionManagement
{
	public class ExceptionLogState
	{
		public List<ExceptionBundle> Bundles { get; set; } = new List<ExceptionBundle>();
		public List<ExceptionOccurrence> Occurrences { get; set; } = new List<ExceptionOccurrence>();
	}
}
