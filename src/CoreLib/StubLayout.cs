/*
 * Void callback type for IHostHasAlertChangedArgs handlers.
 */
namespace CoreLib
{
    public delegate void StubLayout(Seldevel.Controller.IHostHasAlertChangedArgs args);
}
