/*
 * Lets the base session handle Get, then overwrites the current metric with one fixed address,
 * port and host name and three fixed, back-to-back timings. Every run of this session therefore
 * reports the same values.
 */
namespace MivoRia.Agent.Monitor.Plugins.MqttTestMonitor
{
    using MivoRia.Agent.Monitor.Domain.DataTypes;
    using MivoRia.Agent.Domain.ValueTypes.Time;
    using System;
    using System.Net;

    internal class LoopBackTestSession : TestSessionBase
    {
        #region Fields

        private static readonly IPAddress HostAddress;

        private const ushort HostAddressPort = 1883;
        private const string HostName = "mivoria.loopback.test";

        private static readonly TimeFrame DnsTiming;

        private static readonly TimeFrame ConnectTiming;

        private static readonly TimeFrame PublishTiming;

        #endregion Fields

        #region Constructors

        static LoopBackTestSession()
        {
            HostAddress = new IPAddress(0);
            var offset = 1;
            DnsTiming = MakeTimeFrame(offset++);
            ConnectTiming = MakeTimeFrame(offset++);
            PublishTiming = MakeTimeFrame(offset++);
        }

        /// <summary>
        /// Makes a frame one unit long that ends at v. With v = 1 it runs 0 to 1, so offsets 1, 2
        /// and 3 give DNS 0–1, connect 1–2 and publish 2–3, three adjacent frames.
        /// </summary>
        private static TimeFrame MakeTimeFrame(int v) { return new TimeFrame(new Timestamp(v - 1), new Timestamp(v)); }

        public LoopBackTestSession(MonitorContext context) : base(context)
        {
        }

        #endregion Constructors

        #region Methods

        public override void Get(Uri url)
        {
            // The fixed values are assigned after base.Get, so they replace whatever the base call
            // put in these metric fields.
            base.Get(url);

            var timestamp = CurrentTimestamp;
            var mm = CurrentMetric;

            mm.Address = HostAddress;
            mm.Port = HostAddressPort;
            mm.HostName = HostName;

            mm.DnsTiming = DnsTiming;
            mm.ConnectTime = ConnectTiming;
            mm.PublishTime = PublishTiming;
        }

        #endregion Methods
    }
}
