/*
 * Simulated IMAP test session: after the base Get runs, it fills the current metric with a fixed
 * host name, address, port and one timing per phase. The timings are built once in the static
 * constructor and shared by every instance.
 */
using System;
using System.Net;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.ImapTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Monitor.Sdk.Enums;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
    internal class LoopBackTestSession : TestSessionBase
    {
        static readonly IPAddress HostAddress = new IPAddress(0);
        static ushort HostAddressPort = 993;

        const string HostName = "mivoria.loopback.test";

        static readonly TimeFrame DnsTiming;
        static readonly TimeFrame ConnectTiming;
        static readonly TimeFrame WaitTiming;
        static readonly TimeFrame AuthenticationTiming;
        static readonly TimeFrame SearchTiming;
        static readonly TimeFrame ListTiming;
        static readonly TimeFrame FetchTiming;
        static readonly TimeFrame LogoutTiming;

        /// <summary>
        /// Each call takes the next tick, so the phases get back-to-back one-tick frames in this
        /// order: DnsTiming 0 to 1, ConnectTiming 1 to 2, and so on up to LogoutTiming 7 to 8.
        /// Reordering these lines changes which phase gets which frame.
        /// </summary>
        static LoopBackTestSession()
        {
            int tick = 1;
            DnsTiming            = MakeTimeFrame(tick++);
            ConnectTiming        = MakeTimeFrame(tick++);
            WaitTiming           = MakeTimeFrame(tick++);
            AuthenticationTiming = MakeTimeFrame(tick++);
            SearchTiming         = MakeTimeFrame(tick++);
            ListTiming           = MakeTimeFrame(tick++);
            FetchTiming          = MakeTimeFrame(tick++);
            LogoutTiming         = MakeTimeFrame(tick++);
        }

        /// <summary>
        /// Builds the frame from tick - 1 to tick; for example, tick 3 gives 2 to 3.
        /// </summary>
        static TimeFrame MakeTimeFrame(int tick)
        {
            return new TimeFrame(new Timestamp(tick - 1), new Timestamp(tick));
        }

        public LoopBackTestSession(IMonitorContext context, ILoggerServicesFactory loggerServicesFactory)
            : base(context, loggerServicesFactory)
        {
        }

        public override void Get(Uri url)
        {
            base.Get(url);

            // Add simulated metrics results
            var metrics = (ImapMetrics)CurrentMetric;
            metrics.Address  = HostAddress;
            metrics.Port     = HostAddressPort;
            metrics.HostName = HostName;

            metrics.DnsTiming            = DnsTiming;
            metrics.ConnectTiming        = ConnectTiming;
            metrics.AuthenticationTiming = AuthenticationTiming;
            metrics.WaitTiming           = WaitTiming;
            metrics.SearchTiming         = SearchTiming;
            metrics.ListTiming           = ListTiming;
            metrics.FetchTiming          = FetchTiming;
            metrics.LogoutTiming         = LogoutTiming;
        }
    }
}
