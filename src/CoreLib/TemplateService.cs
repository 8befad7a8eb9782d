/*
 * Keeps one ActionQueue, the type ServerType's SaveMethod and DisconnectImage return, in a static
 * field.
 */
using Seldevel.Controller;
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    sealed class TemplateService
    {
        internal static ActionQueue currentFilter;
    }
}
