/*
 * Casts an object to DeploymentInvoker, throwing InvalidCastException when it holds another type.
 */
namespace CoreLib
{
	internal sealed class StreamScope
	{
		internal static DeploymentInvoker QuoteDirectory(object currentFilter)
		{
			return (DeploymentInvoker)currentFilter;
		}
	}
}
