/*
 * Static forward-only enumerator over SendEmail.TemplateVariableNode items, null until assigned.
 */
using System.Collections.Generic;
using Seldevel.Alerts.Actions;
using Seldevel.Alerts;

namespace CoreLib
{
    sealed class PartitionQueue
    {
        internal static IEnumerator<SendEmail.TemplateVariableNode> currentFilter;
    }
}
