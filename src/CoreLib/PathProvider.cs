/*
 * Defines an exception type that passes a message and optional inner exception to Exception.
 */
namespace CoreLib {
	using System;
	
	public class PathProvider : Exception {
		public PathProvider(string currentFilter) : base(currentFilter) {}

		public PathProvider(string currentFilter, Exception logMap) : base(currentFilter, logMap) {}
	}
}
