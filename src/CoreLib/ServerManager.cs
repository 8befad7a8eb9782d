/*
 * Void callback type for IMagnetoClientConnectionChangedArgs handlers.
 */
using Seldevel.Controller;

namespace CoreLib
{
    public delegate void ServerManager(IMagnetoClientConnectionChangedArgs args);
}
