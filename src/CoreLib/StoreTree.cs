/*
 * Packet generator that runs the system ping command once for each request instead of using
 * sockets. SendPackets builds a command line from a template, starts the process and reads its
 * standard output. It parses that output into a reply address, a latency or a timeout on the
 * request, then raises OnPacketResponse. Requests in one call are handled one after another. Start
 * and Stop only set a flag and cancel a token, and SendPackets reads neither.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Threading;
using Seldevel.PacketGenerator;

namespace CoreLib
{
    public class StoreTree : IPacketGenerator
    {
        #region Private
        /// <summary>
        /// SendPackets splits at the first space, so the first word must stay the executable after
        /// substitution.
        /// </summary>
        private const string PingCommandTemplate = "ping -n -c 1 -t {hop} -W {timeout} {target}";

        private readonly CancellationTokenSource cancelToken = new CancellationTokenSource();
        private CancellationToken cancellationToken;
        private bool running = false;

        private decimal packetsSent;

        private Action _threadPrioritySetter;

        private string BuildPingCommand(string template, IPAddress target, TimeSpan timeout, ushort hop, int packetSize)
        {
            // Timeout is rounded to whole seconds with Math.Round's round-to-even rule: 1.5 s
            // gives 2, 2.5 s gives 2 and 0.4 s gives 0.
            return template.Replace(Constants.TimeoutReplaceString, Math.Round(timeout.TotalSeconds).ToString())
                .Replace(Constants.HopReplaceString, hop.ToString())
                .Replace(Constants.IPReplaceString, target.ToString())
                .Replace(Constants.PacketSizeReplaceString, packetSize.ToString());
        }

        /// <summary>
        /// The two markers are tested in order, so output containing both takes the first branch. A
        /// Split with too few pieces throws, and SendPackets then reports the error without raising
        /// OnPacketResponse for that request.
        /// </summary>
        private void ParsePingResponse(PacketInformation request, string response)
        {
            if (response.Contains(Constants.PingResolveStringForFail))
            {
                // The address is the second piece after splitting on the marker and '('. At most
                // three pieces are kept, so any later text stays in the third.
                var strAddress = response.Split(new[] { Constants.PingResolveStringForSuccess, "(" }, 3, System.StringSplitOptions.RemoveEmptyEntries)[1];
                var address = IPAddress.Parse(strAddress);
                request.SetDidReplyNow();
                request.SetReplyAddress(address);
            }
            else if (response.Contains(Constants.PingLatencyStringForSuccess))
            {
                // Latency is the text between the latency marker and the ms marker; the target
                // itself is recorded as the reply address.
                var strLatency = response.Split(new [] {Constants.PingLatencyStringForSuccess, Constants.PingLatencyMsString}, 3, System.StringSplitOptions.RemoveEmptyEntries)[1];
                // float.Parse uses the invariant culture, so a decimal point parses under any
                // locale.
                var latency = float.Parse(strLatency, CultureInfo.InvariantCulture);
                request.SetLatency(latency);
                request.SetReplyAddress(request.TargetAddress);
            }
            else
            {
                request.SetDidTimeout();
            }
        }
        #endregion

        public decimal PacketsSent
        {
            get { return packetsSent; }
            set { packetsSent = value; }
        }

        public Action ThreadPrioritySetter
        {
            get { return _threadPrioritySetter; }
            set { _threadPrioritySetter = value; }
        }

        /// <summary>
        /// Always false, since requests are never queued here.
        /// </summary>
        public bool IsOverScheduled
        {
            get { return false; }
        }

        public event ViewDesigner ContextException;

        public event EventHandler<PacketInformation> OnPacketResponse;

        public void Stop()
        {
            if (!running)
                return;

            running = false;
            cancelToken.Cancel();
        }

        public void Start()
        {
            running = true;
            cancellationToken = cancelToken.Token;
        }

        public void EnsureStarted()
        {
            if (!running)
                Start();
        }

        #pragma warning disable CS0168
        #pragma warning disable CS0219
        /// <summary>
        /// As async void, it returns to the caller at the first await with no task to wait on. Each
        /// request's failure is caught, so the remaining requests still run.
        /// </summary>
        public async void SendPackets(params PacketInformation[] packetRequests)
        {
            foreach (var packet in packetRequests)
            {
                try
                {
                    var allArgs = BuildPingCommand(PingCommandTemplate, packet.TargetAddress, packet.Timeout, packet.Hop, packet.PacketSize)
                        .Split(new[] {' '}, 2);
                    var cmd  = allArgs[0];
                    var args = allArgs[1];
                    var proc = new Process
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName               = cmd,
                            Arguments              = args,
                            RedirectStandardOutput = true,
                            RedirectStandardError  = true,
                            UseShellExecute        = false,
                        },
                    };
                    packet.SetSentNow();
                    var success = proc.Start();
                    // ReadToEndAsync completes only when the process closes its output, so parsing
                    // sees the complete text.
                    var output  = await proc.StandardOutput.ReadToEndAsync();
                    proc.Kill();
                    ParsePingResponse(packet, output);
                    OnPacketResponse?.Invoke(this, packet);
                }
                catch (Exception e)
                {
                    // Nothing is raised if no handler is attached.
                    ContextException?.Invoke(e, ConnectionAttribute.currentFilter);
                }
            }
        }
        #pragma warning restore CS0219
        #pragma warning restore CS0168
    }
}
