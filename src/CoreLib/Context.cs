using System;

namespace CoreLib
{
    /// <summary>
    /// Holds one helper that views a combined delegate as DeviceStream.
    /// </summary>
    internal sealed class Context
    {
        internal static DeviceStream QuoteDirectory(Delegate currentFilter)
        {
            // Delegate.Combine and Delegate.Remove return Delegate; null stays null.
            return (DeviceStream)currentFilter;
        }
    }
}
