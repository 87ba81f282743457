/*
 * Holds the host, port, size, error and per-phase timing results of one IMAP test and turns them
 * into a dictionary keyed by result names. Empty strings, a zero message size and invalid time
 * frames are left out. Port is always included.
 */
using System;
using System.Collections.Generic;
using System.Net;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
	class ImapMetrics : IMetricItem
	{
		/// <summary>
		/// Filled on the first read of MetricData and cached, so property changes made after that
		/// first read are not reflected.
		/// </summary>
		Dictionary<string, object> _results;

		public IPAddress Address { get; set; }
		public TimeFrame DnsTiming { get; set; }
		public string ErrorCode { get; set; }
		public string HostName { get; set; }
		public ushort Port { get; set; }
		public TimeFrame ConnectTiming { get; set; }
		public TimeFrame WaitTiming { get; set; }
		public TimeFrame AuthenticationTiming { get; set; }
		public TimeFrame LogoutTiming { get; set; }

		public int MessageSize { get; set; }
		public string ResponseText { get; set; }
		public TimeFrame SendTiming { get; set; }
		public TimeFrame SearchTiming { get; set; }
		public TimeFrame ListTiming { get; set; }
		public TimeFrame FetchTiming { get; set; }

		public IReadOnlyDictionary<string, object> MetricData
		{
			get
			{
				if (_results == null)
				{
					_results = new Dictionary<string, object>();
					if (!String.IsNullOrEmpty(HostName)) { _results["common.results.host.name"] = HostName; }
					if (Address != null) { _results["common.results.host.address"] = Address; }
					// Added unconditionally, so a port of 0 is still reported.
					_results["common.results.host.address.port"] = Port;

					// A message size of 0 is treated as absent and omitted.
					if (MessageSize != 0) { _results["cp-imap.results.message-size"] = MessageSize; }
					if (!String.IsNullOrEmpty(ErrorCode)) { _results["cp-imap.results.error-code"] = ErrorCode; }

					if (!DnsTiming.IsInvalid) { _results["common.results.metrics.timeframe.dns"] = DnsTiming; }
					if (!ConnectTiming.IsInvalid) { _results["cp-imap.results.connect-time"] = ConnectTiming; }
					if (!WaitTiming.IsInvalid) { _results["cp-imap.results.waiting-time"] = WaitTiming; }
					if (!AuthenticationTiming.IsInvalid) { _results["cp-imap.results.authentication-time"] = AuthenticationTiming; }
					if (!SendTiming.IsInvalid) { _results["cp-imap.results.send-time"] = SendTiming; }
					// These three timings are skipped by equality with TimeFrame.Invalid, while
					// the others use IsInvalid.
					if (SearchTiming != TimeFrame.Invalid) { _results["cp-imap.results.search-time"] = SearchTiming; }
					if (FetchTiming != TimeFrame.Invalid) { _results["cp-imap.results.fetch-time"] = FetchTiming; }
					if (ListTiming != TimeFrame.Invalid) { _results["cp-imap.results.list-time"] = ListTiming; }
					if (!LogoutTiming.IsInvalid) { _results["cp-imap.results.log-out-time"] = LogoutTiming; }
					if (!String.IsNullOrEmpty(ResponseText)) { _results["cp-imap.results.response-text"] = ResponseText; }
				}
				return _results;
			}
		}
	}
}
