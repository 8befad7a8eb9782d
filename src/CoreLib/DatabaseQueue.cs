/*
 * Keeps one MailKit SmtpClient in an internal static field, null until assigned.
 */
using MailKit.Net.Smtp;
using Seldevel.Alerts;

namespace CoreLib
{
    sealed class DatabaseQueue
    {
        internal static SmtpClient currentFilter;
    }
}
