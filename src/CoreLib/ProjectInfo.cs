/*
 * Void callback type receiving a file path string.
 */
namespace CoreLib
{
    public delegate void ProjectInfo(string filePath);
}
