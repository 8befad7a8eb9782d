/*
 * Void callback type for IConfigurationChangedArgs handlers.
 */
namespace CoreLib
{
    public delegate void MemoryEventArgs(Seldevel.Controller.IConfigurationChangedArgs args);
}
