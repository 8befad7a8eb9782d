/*
 * Fixed-message exception the UI freeze watchdog hands to its error handler.
 */
using System;

namespace Seldevel.ExceptionManagement
{
    public class UIFrozenException : Exception
    {
        public UIFrozenException() : base("Интерфейс не отвечает.") { }
    }
}
