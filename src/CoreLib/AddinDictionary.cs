/*
 * Delegate type that maps a DeploymentHelper sender and a DockingPaneHelper row to a returned
 * string.
 */
namespace CoreLib
{
    public delegate string AddinDictionary(DeploymentHelper sender, DockingPaneHelper row);
}
