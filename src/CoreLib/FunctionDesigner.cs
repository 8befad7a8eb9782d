/*
 * Void callback type for IRouteChangeEventArgs handlers.
 */
namespace CoreLib
{
    public delegate void FunctionDesigner(Seldevel.Model.IRouteChangeEventArgs args);
}
