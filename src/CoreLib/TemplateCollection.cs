/*
 * Void callback type for IHostNameResolutionArgs handlers.
 */
using Seldevel.Model;
namespace CoreLib
{
    public delegate void TemplateCollection(IHostNameResolutionArgs args);
}
