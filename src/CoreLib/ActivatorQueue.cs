/*
 * Holds one XmlFileSite in a static field, at its type's default until assigned.
 */
namespace CoreLib
{

	using System.Net.NetworkInformation;

	internal sealed class ActivatorQueue
	{
		internal static XmlFileSite currentFilter;
	}

}
