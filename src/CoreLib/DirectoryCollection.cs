/*
 * Void callback type for IMagnetoConnectionChangedArgs handlers.
 */
using Seldevel.Controller;

namespace CoreLib
{
    public delegate void DirectoryCollection(IMagnetoConnectionChangedArgs args);
}
