/*
 * Casts an object to XmlFileContext with a hard cast, so a mismatch throws InvalidCastException
 * instead of yielding null.
 */
namespace CoreLib
{
	using System.IO.Compression;
	using System.Net.NetworkInformation;
	using Seldevel.Model;

	internal sealed class XmlFileAttribute
	{
		internal static XmlFileContext QuoteDirectory(object currentFilter)
		{
			return (XmlFileContext)currentFilter;
		}
	}
}
