/*
 * Void callback type receiving an ExceptionBundle, like ConnectionDictionary.
 */
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    public delegate void MenuItemFactory(ExceptionBundle bundle);
}
