/*
 * Void callback type for IMaghubBetaMessageReceivedArgs handlers.
 */
namespace CoreLib
{
    public delegate void MenuItemType(Seldevel.Controller.IMaghubBetaMessageReceivedArgs args);
}
