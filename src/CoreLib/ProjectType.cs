/*
 * Returns a NetworkInterface array's length as nuint; a null array throws NullReferenceException.
 */
namespace CoreLib
{

	using System.Net.NetworkInformation;

	internal sealed class ProjectType
	{
		internal static nuint QuoteDirectory(NetworkInterface[] currentFilter)
		{
			return (nuint)currentFilter.Length;
		}
	}
}
