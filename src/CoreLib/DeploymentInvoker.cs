/*
 * Void callback type for ISessionPersistenceUpdateArgs handlers.
 */
using Seldevel.Persistence;

namespace CoreLib
{
    public delegate void DeploymentInvoker(ISessionPersistenceUpdateArgs args);
}
