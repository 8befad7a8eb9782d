/*
 * Groups the client-side service handles for one server connection: the ping server, licensing,
 * alerts, transport and screen service. Instances come only from the async Create, because the
 * column definitions must wait for the ping server's stat definitions. The column definitions
 * depend on the license mode and are rebuilt whenever the outline options change. A Disconnected
 * transport state is passed on to subscribers of ForcefullyDisconnected.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Seldevel.Alerts;
using Seldevel.Licensing;

using Remoting;
using System.ComponentModel;
using Seldevel.Providers;
using Seldevel.Model;
using ScreenService;
using CoreLib;

namespace Seldevel.Controller
{
    public class ServerConnection
    {
        /// <summary>
        /// Private so that setup always goes through Create; a null transport means no disconnect
        /// notification is ever raised.
        /// </summary>
        private ServerConnection(IClientTransport transport)
        {
            if (transport != null)
                transport.ConnectionChangedEvent += new ConnectionChangedHandler(Transport_ConnectionChangedEvent);
        }

        async Task SetPingServer(IPingServer pingServer)
        {
            this.PingServer = pingServer;

            // Defaults to StatU, which is what remains when no ping server is given; in that case
            // the column definitions also stay unset.
            this.AllStatDefs = ConnectionLayout.StatU;

            if (this.PingServer != null)
            {
                // ConfigureAwait(false) lets the rest of setup run without returning to the
                // caller's context.
                IHostStatDef[] allStats = await PingServer.GetAllHostStatDefs().ConfigureAwait(false);

                await PingServer.IsMagnetoEnabledAsync();

                this.AllStatDefs = new ConnectionLayout(allStats);

                // Reads License, which needs LicenseService, so Create has to assign that service
                // before this runs.
                TargetColumnDefs = OutlineStack.AllocateDirectory(PrecisionConverter.TARGETCOLUMNS, License.EffectiveMode, ConnectionLayout.StatU);
                TargetColumnDefs.StatDefs = this.AllStatDefs;
                SummaryColumnDefs = OutlineStack.AllocateDirectory(PrecisionConverter.SUMMARYCOLUMNS, License.EffectiveMode, ConnectionLayout.StatU);
                SummaryColumnDefs.StatDefs = this.AllStatDefs;
                // Keeps the column definitions in step with option changes for as long as this
                // connection exists.
                OutlineStack.OptionsChanged += () =>
                {
                    this.ResetColumnDefs();
                };

                allStats = null;
            }
        }
        /// <summary>
        /// Repeats the construction done in SetPingServer, reusing the current AllStatDefs.
        /// </summary>
        private void ResetColumnDefs()
        {
            this.TargetColumnDefs = OutlineStack.AllocateDirectory(PrecisionConverter.TARGETCOLUMNS, License.EffectiveMode, ConnectionLayout.StatU);
            this.TargetColumnDefs.StatDefs = this.AllStatDefs;
            this.SummaryColumnDefs = OutlineStack.AllocateDirectory(PrecisionConverter.SUMMARYCOLUMNS, License.EffectiveMode, ConnectionLayout.StatU);
            this.SummaryColumnDefs.StatDefs = this.AllStatDefs;
        }


        public IPingServer PingServer { get; private set; }

        public ILicenseService LicenseService { get; private set; }

        public IAlertSystem AlertSystem { get; private set; }

        public IClientTransport Transport { get; private set; }

        public IScreenService ScreenService { get; private set; }

        private Action forcefullyDisconnected;
        /// <summary>
        /// Delegates are immutable, so add and remove build a new combined delegate and swap it in
        /// with compare-exchange, retrying until no other thread has changed the field in between.
        /// </summary>
        public event Action ForcefullyDisconnected
        {
            add
            {
                Action wasValue;
                Action newValue;
                do
                {
                    wasValue = this.forcefullyDisconnected;
                    newValue = (Action)MulticastDelegate.Combine(wasValue, value);
                } while (Interlocked.CompareExchange<Action>(ref this.forcefullyDisconnected, newValue, wasValue) != wasValue);
            }
            remove
            {
                Action wasValue;
                Action newValue;
                do
                {
                    wasValue = this.forcefullyDisconnected;
                    newValue = (Action)MulticastDelegate.Remove(wasValue, value);
                } while (Interlocked.CompareExchange<Action>(ref this.forcefullyDisconnected, newValue, wasValue) != wasValue);
            }
        }

        public ConnectionLayout AllStatDefs { get; private set; }

        public TreeNodeConverter TargetColumnDefs;
        public TreeNodeConverter SummaryColumnDefs;

        /// <summary>
        /// Calls GetCurrent on every access rather than caching the license.
        /// </summary>
        public ILicense License { get { return this.LicenseService.GetCurrent(); } }


        #region SetupStuff

        // AsyncCreate
        public static async Task<ServerConnection> Create(IClientTransport transport, IPingServer pingServer, ILicenseService licenseService, IAlertSystem alertSystem, IScreenService screenService)
        {
            ServerConnection result = new ServerConnection(transport);

            result.LicenseService = licenseService;
            await result.SetPingServer(pingServer).ConfigureAwait(false);
            result.AlertSystem = alertSystem;

            result.Transport = transport;
            result.ScreenService = screenService;

            return result;
        }
        #endregion

        /// <summary>
        /// Any state other than Disconnected is ignored.
        /// </summary>
        private void Transport_ConnectionChangedEvent(IClientTransport transport, ConnectionState state)
        {
            if (state == ConnectionState.Disconnected)
                if (this.forcefullyDisconnected != null)
                    this.forcefullyDisconnected();
        }

    }
}
