/*
 * Direct-casts an object to an Action taking an LndStopMessage; a null object yields null, while
 * an object not convertible to that Action type throws InvalidCastException.
 */
using System;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using MagHubShared;
using Remoting;
using Seldevel.Alerts;
using Seldevel.Controller;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class PluginContext
    {
        internal static Action<MagHubShared.Messaging.Messages.MagnetoMessages.LndStopMessage> QuoteDirectory(object currentFilter)
        {
            return (Action<MagHubShared.Messaging.Messages.MagnetoMessages.LndStopMessage>)currentFilter;
        }
    }
}
