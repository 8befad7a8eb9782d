/*
 * Internal exception type with the three standard constructors; it passes the message and inner
 * exception to Exception and adds no data.
 */
using System;

namespace Seldevel.Settings
{
    internal class SettingsNotFoundException : Exception
    {
        public SettingsNotFoundException() : base() { }
        public SettingsNotFoundException(string message) : base(message) { }
        public SettingsNotFoundException(string message, Exception inner) : base(message, inner) { }
    }
}
