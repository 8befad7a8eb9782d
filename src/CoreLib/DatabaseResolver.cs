/*
 * Static sequence of SmtpAttachment items, null until assigned. If the sequence is lazy, each
 * enumeration runs its source again.
 */
using Jint.Parser;
using System.Collections.Generic;
using Seldevel.Alerts;
using Seldevel.Alerts.Actions;

namespace CoreLib
{
    sealed class DatabaseResolver
    {
        internal static IEnumerable<SmtpAttachment> currentFilter;
    }
}
