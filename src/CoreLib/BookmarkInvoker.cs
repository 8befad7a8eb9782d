/*
 * Void callback type taking a SymbolEditor host and a 64-bit update number.
 */
namespace CoreLib
{
    public delegate void BookmarkInvoker(SymbolEditor host, long updateNumber);
}
