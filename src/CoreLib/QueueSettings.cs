/*
 * Holds one MailKit ITransferProgress in a static field, null until assigned.
 */
using MailKit.Security;
using MailKit;
using MailKit.Net.Smtp;

namespace CoreLib
{
    sealed class QueueSettings
    {
        internal static ITransferProgress currentFilter;
    }
}
