/*
 * Void callback type for IMaghubProtocolConfiguredArgs handlers.
 */
namespace CoreLib
{
    public delegate void SymbolLayout(Seldevel.Controller.IMaghubProtocolConfiguredArgs args);
}
