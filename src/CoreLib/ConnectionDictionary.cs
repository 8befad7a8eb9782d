/*
 * Void callback type receiving an ExceptionBundle; MenuItemFactory has the same signature.
 */
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    public delegate void ConnectionDictionary(ExceptionBundle exBundle);
}
