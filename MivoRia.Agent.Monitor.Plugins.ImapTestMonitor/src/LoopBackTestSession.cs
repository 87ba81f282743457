/*
 * Test session that fills the current metric with a fixed host name, address, port and synthetic
 * timings, so results can be produced without any network traffic. SendTiming, message size, error
 * code and response text are not set here; they keep whatever the base Get left in them.
 */
using System;
using System.Net;
using System.Threading;
using MivoRia.Agent.Domain.ValueTypes.Time;

using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Plugins.ImapTestMonitor.FactoryInterfaces;


namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
	class LoopBackTestSession : TestSessionBase
	{
		/// <summary>
		/// An IPAddress built from 0 is 0.0.0.0.
		/// </summary>
		static readonly IPAddress HostAddress = new IPAddress(0);
		static ushort HostAddressPort = 993;
		const string HostName = "mivoria.loopback.test";

		static readonly TimeFrame DnsTiming = MakeTimeFrame(1);
		static readonly TimeFrame ConnectTiming = MakeTimeFrame(2);
		static readonly TimeFrame WaitTiming = MakeTimeFrame(3);
		static readonly TimeFrame AuthenticationTiming = MakeTimeFrame(4);
		static readonly TimeFrame SearchTiming = MakeTimeFrame(5);
		static readonly TimeFrame ListTiming = MakeTimeFrame(6);
		static readonly TimeFrame FetchTiming = MakeTimeFrame(7);
		static readonly TimeFrame LogoutTiming = MakeTimeFrame(8);

		/// <summary>
		/// Builds a one-unit frame ending at v; for example, v = 3 gives Timestamp(2) to
		/// Timestamp(3), so the eight fixed timings follow one another without gaps.
		/// </summary>
		static TimeFrame MakeTimeFrame(int v)
		{
			return new TimeFrame(new Timestamp(v - 1), new Timestamp(v));
		}

		public LoopBackTestSession(IMonitorContext context, ILoggerServicesFactory loggerServicesFactory) : base(context, loggerServicesFactory)
		{
		}

		public override void Get(Uri url)
		{
			base.Get(url);
			// The cast throws InvalidCastException if the base session's CurrentMetric is not an
			// ImapMetrics.
			ImapMetrics metrics = (ImapMetrics)CurrentMetric;
			metrics.Address = HostAddress;
			metrics.Port = HostAddressPort;
			metrics.HostName = HostName;
			metrics.DnsTiming = DnsTiming;
			metrics.ConnectTiming = ConnectTiming;
			metrics.AuthenticationTiming = AuthenticationTiming;
			metrics.WaitTiming = WaitTiming;
			metrics.SearchTiming = SearchTiming;
			metrics.ListTiming = ListTiming;
			metrics.FetchTiming = FetchTiming;
			metrics.LogoutTiming = LogoutTiming;
		}
	}
}
