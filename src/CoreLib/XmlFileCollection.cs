/*
 * Plain holder of three public fields with no behavior of its own.
 */
using Utils;

namespace CoreLib {
	public class XmlFileCollection {
		public string currentFilter;
		public SymbolEditor oy;
		public bool oz;
	}
}
