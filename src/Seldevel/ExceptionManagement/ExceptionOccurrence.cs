/*
 * Pairs an exception hash with the timestamps of each occurrence merged under it.
 */
using System;
using System.Collections.Generic;

namespace Seldevel.ExceptionManagement
{
	public class ExceptionOccurrence
	{
		public string ExceptionHash { get; set; }
		public List<DateTime> OccurrenceTimestamps { get; set; } = new List<DateTime>();
	}
}
