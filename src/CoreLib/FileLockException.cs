/*
 * Exception carrying only a message; SettingsFile throws it when its wait for the file semaphore
 * times out.
 */
using System;

namespace CoreLib
{
    public class FileLockException : Exception
    {
        public FileLockException(string message) : base(message) { }
    }
}
