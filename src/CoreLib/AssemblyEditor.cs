/*
 * Void callback type taking two strings, summaryUniqueID then newName. Both are strings, so the
 * compiler cannot catch swapped arguments.
 */
namespace CoreLib
{
    public delegate void AssemblyEditor(string summaryUniqueID, string newName);
}
