/*
 * Holds a public static flag and a message method taking a format string and arguments; the method
 * returns without acting on them.
 */
namespace CoreLib
{
    public static class DatabaseStack
    {
        public static bool currentFilter;
        public static void QuoteDirectory(string message, params object[] args)
        {
        }

        static DatabaseStack()
        {
        }
    }
}
