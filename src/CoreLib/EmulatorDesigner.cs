using System;

namespace CoreLib
{
    public static class EmulatorDesigner
    {
        /// <summary>
        /// Checks if the current exception or inner exceptions is the argument type
        /// </summary>
        /// <typeparam name="T">The type to test for</typeparam>
        /// <param name="exception">The exception to test</param>
        /// <returns>True if the exception or an inner exception is of the type, false otherwise</returns>
        public static bool QuoteDirectory<T>(this System.Exception exception)
            where T : System.Exception
        {
            if (exception is T)
                return true;

            // Walks the chain of wrapped exceptions recursively until a match is found or the
            // chain ends.
            if (FileStack.QuoteDirectory(exception) != null)
                return FileStack.QuoteDirectory(exception).QuoteDirectory<T>();

            return false;
        }
    }
}
