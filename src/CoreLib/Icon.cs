/*
 * Void callback type for INextTraceStartedEventArgs handlers.
 */
namespace CoreLib
{
    public delegate void Icon(Seldevel.Model.INextTraceStartedEventArgs args);
}
