/*
 * Declares a callback that receives an IHost and an int named hop, returning nothing.
 */
namespace CoreLib
{
	using Seldevel.Model;

	public delegate void ActionInvoker(IHost host, int hop);
}
