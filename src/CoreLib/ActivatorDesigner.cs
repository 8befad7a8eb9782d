/*
 * Declares a callback that receives one ISessionDynamicDnsModeChangedEventArgs argument and
 * returns nothing.
 */
namespace CoreLib
{
	using Seldevel.Controller;

	public delegate void ActivatorDesigner(ISessionDynamicDnsModeChangedEventArgs args);

}
