/*
 * Client-side implementation of the alert-system interface that forwards its calls to a remote
 * endpoint through the Remotable base. Each data method passes the member name from GetMemberName,
 * plus its arguments, to DoRemoteFunction and returns the typed result. The two events attach and
 * detach handlers by event name through SubscribeEvent and UnsubscribeEvent. Two properties cannot
 * be read on this side and throw instead.
 */
using System;
using System.Collections.Generic;
using Remoting;
using Seldevel.Alerts;
using Seldevel.Alerts.ResponseActions;
using Seldevel.Model;
using Seldevel.Settings.Server;
using Utils;
using MessagePack.Formatters;
using Seldevel.Alerts.Conditions;

namespace CoreLib
{
    public class IconContext : Remotable,
        IAlertSystem
    {
        public IconContext(string currentFilter, IClientTransport logMap)
            : base(currentFilter, logMap)
        {
        }

        // Events

        public event QueueDictionary ClientAlertActionFired
        {
            // Handlers are tracked by the base under this event's name, and remove passes the same
            // name so that the handler can be detached again.
            add => SubscribeEvent(value,
                nameof(ClientAlertActionFired));
            remove => UnsubscribeEvent(value,
                nameof(ClientAlertActionFired));
        }

        public event FormSettings ClientAlertActionTested
        {
            add => SubscribeEvent(value,
                nameof(ClientAlertActionTested));
            remove => UnsubscribeEvent(value,
                nameof(ClientAlertActionTested));
        }


        /// <summary>
        /// Reading either of these properties on this client throws InvalidOperationException.
        /// </summary>
        public EmailSettings EmailSettings => throw new InvalidOperationException();

        public ConditionStateTrigger[] ConditionStateTriggers => throw new InvalidOperationException();

        /// <summary>
        /// Ignores the type ID and returns the name of EmailAlertAction for any input, without
        /// making a remote call.
        /// </summary>
        public string GetAlertActionName(string alertActionTypeID) => nameof(EmailAlertAction);

        public IEnumerable<AlertLogEntry> GetAlertLogEntries()
            => DoRemoteFunction<IEnumerable<AlertLogEntry>>(GetMemberName(nameof(GetAlertLogEntries)));

        public IEnumerable<ISessionAlertConfig> GetAllAlertConfigsForSession(string sessionID)
            => DoRemoteFunction<IEnumerable<ISessionAlertConfig>>(GetMemberName(nameof(GetAllAlertConfigsForSession)), sessionID);

        public void AddHostToAlert(int alertID, string sessionID, int hostID) => DoRemoteFunction(GetMemberName(nameof(AddHostToAlert)), alertID, sessionID, hostID);

        public string AddMaskToAlert(int alertID, int maskID, string mask) => DoRemoteFunction<string>(GetMemberName(nameof(AddMaskToAlert)), alertID, maskID, mask);

        public void SaveAlertConfigs(IEnumerable<AlertComponentConfigBundle> configBundles) => DoRemoteFunction(GetMemberName(nameof(SaveAlertConfigs)), configBundles);

        public int GetAlertConfigCount() => DoRemoteFunction<int>(GetMemberName(nameof(GetAlertConfigCount)));
    }
}
