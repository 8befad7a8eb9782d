/*
 * Void callback type for ISentinelConnectionChangedArgs handlers.
 */
namespace CoreLib
{
    public delegate void OutlineLayout(Seldevel.Controller.ISentinelConnectionChangedArgs args);
}
