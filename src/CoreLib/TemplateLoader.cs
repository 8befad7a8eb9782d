/*
 * Void callback type with no parameters, the same shape as a plain Action.
 */
namespace CoreLib
{
    public delegate void TemplateLoader();
}
