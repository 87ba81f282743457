/*
 * Runs a WiFi test through the monitor's test director and flattens the outcome into the back end
 * WifiData object. RunWifi builds capabilities from the test and a canonical cp-wifi URI from its
 * URL, dispatches the test through the shared container singleton, then converts the first monitor
 * result's first step into WifiData one field at a time. Each metric is copied only when its key
 * is present, and error strings are mapped to back end codes through a lookup table. Any exception
 * on this path yields a WifiData whose only set field is ErrorCode 255.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.DataTypes.Wifi;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ITestResults = MivoRia.Agent.Monitor.Domain.Entities.ITestResults;
using SyntheticNodeTest = MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest;
using WifiData = MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.WifiData;

namespace MivoRia.Hawk.Synthetic.Library
{
	public static class TemporaryWifiImpl
	{
		/// <summary>
		/// Convenience overload for callers that need only the converted data; the raw monitor
		/// results are discarded.
		/// </summary>
		public static WifiData RunWifi( Logger log, SyntheticNodeTest test )
		{
			ITestResults resultsObj;

			return RunWifi( log, test, out resultsObj );
		}

		/// <summary>
		/// resultsObj is assigned after the try block, so if dispatch succeeds but conversion
		/// throws, the caller still receives the raw results alongside a WifiData carrying
		/// ErrorCode 255.
		/// </summary>
		public static WifiData RunWifi( Logger log, SyntheticNodeTest test, out ITestResults resultsObj )
		{
			WifiData results = null;
			ITestResults localResultsObj = null;

			try
			{
				ITestMonitorCapabilities capabilities = LegacyTestSettingsToMonitorCapabilities( test );
				Uri canonicalUrl = TestUrlToMonitorCanonicalUrl( test.Url );

				localResultsObj = TemporaryManualContainerSingleton.Instance.TestDirector.
					TemporaryDirectDispatchTest( canonicalUrl, capabilities );

				results = ConvertMonitorTestResultsToLegacyDataObject( localResultsObj, log );
			}
			catch ( Exception exc )
			{
				if ( log != null ) log.Exception( exc );
				results = new WifiData();
				// This exception path sets 255 directly rather than going through the error lookup
				// table.
				results.ErrorCode = 255;
			}

			resultsObj = localResultsObj;
			return results;
		}

		#region private

		/// A lookup table to convert the internal error enumeration to the WiFi back end error enum
		static readonly IReadOnlyDictionary<string, AvailableWifiErrorCode> TemporaryWifiErrorsTable = new Dictionary<string, AvailableWifiErrorCode>()
		{
			{ "cp-wifi.results.error.unknown-host-platform", AvailableWifiErrorCode.WifiAdaptationNotPresent },
			{ "cp-wifi.results.error.wifi-adaptor-not-present", AvailableWifiErrorCode.WifiEnabled },
			{ "cp-wifi.results.error.wifi-not-connected", AvailableWifiErrorCode.WifiConnected },
			{ "cp-wifi.results.error.wifi-metric-not-found", AvailableWifiErrorCode.WifiMetricNotFound },
			{ "cp-wifi.internal.failure.metric-null", AvailableWifiErrorCode.WifiMetricNotFound },
			{ "cp-wifi.internal.failure.metric-value-parse-error", AvailableWifiErrorCode.WifiMetricNotFound },
			{ "cp-wifi.internal.failure.metric-value-invalid", AvailableWifiErrorCode.WifiMetricNotFound },
			{ "cp-wifi.results.error.wifi-metric-link-quality-not-found", AvailableWifiErrorCode.WifiMetricNotFound },
			{ "cp-wifi.results.error.wifi-metric-macadddress-not-found", AvailableWifiErrorCode.WifiMetricNotFound },
			{ "cp-wifi.results.error.wifi-metric-signal-strength-not-found", AvailableWifiErrorCode.WifiMetricNotFound },
			{ "cp-wifi.results.error.wifi-metric-ssid-not-found", AvailableWifiErrorCode.WifiMetricNotFound },
			{ "common.results.error.unknown-internal-failure", AvailableWifiErrorCode.Unknown },
			{ "cp-wifi.results.error.unknown-internal-failure", AvailableWifiErrorCode.UnknownInternalFailure }
		};

		/// <summary>
		/// Reads only the first monitor result, its first step and that step's first metric; an
		/// empty sequence at any level makes First() throw, which RunWifi catches. Step timing
		/// comes from the step's OtherData, while every WiFi value comes from the metric data.
		/// </summary>
		static WifiData ConvertMonitorTestResultsToLegacyDataObject( ITestResults results, Logger log )
		{
			var retData = new WifiData();

			var sparseStepData = results.MonitorResults.First().StepResults.First().OtherData;

			// We will use the metrics.wifi section which seems ready and available now and not the raw data.
			var wifiMetricData = results.MonitorResults.First().StepResults.First().Metrics.First().MetricData;

			// The only thing in the common waterfall section that we need right now is the total wifi step time
			{
				// SpanMSec is filled only when the step time frame exists and is valid; otherwise
				// it keeps its default.
				TimeFrame timingObj = TimeFrame.Invalid;
				if ( GetResultData( sparseStepData, "common.results.metrics.timeframe.step", out timingObj ) )
				{
					if ( !timingObj.IsInvalid )
					{
						ITimingProvider timingProvider = TemporaryManualContainerSingleton.Instance.TimingProvider;
						retData.SpanMSec = NormalizeTiming( timingObj, timingProvider );
					}
				}
			}

			#region wifi data parse

			{
				Channel channel;
				// Each block below follows one pattern: GetResultData casts the stored object
				// straight to the local's type, so a value stored under a different type throws
				// and aborts the whole conversion, while a missing key just leaves that field
				// unset.
				if ( GetResultData( wifiMetricData, "cp-wifi.results.channel", out channel ) )
					retData.Channel = (byte)channel;
			}

			{
				Seconds connectDuration;
				if ( GetResultData( wifiMetricData, "cp-wifi.results.connect-duration.sec", out connectDuration ) )
				{
					retData.ConnectionDuration = (int)( long )connectDuration;
				}
			}

			{
				IPAddress ip4 = null;
				if ( GetResultData( wifiMetricData, "cp-wifi.results.ipv4.address", out ip4 ) )
					retData.Ip4Address = ip4;
				// The same local is reused for the IPv6 lookup; when that key is absent,
				// Ip6Address is simply not assigned.
				if ( GetResultData( wifiMetricData, "cp-wifi.results.ipv6.address", out ip4 ) )
					retData.Ip6Address = ip4;
			}

			{
				MacAddress macAddress;
				if ( GetResultData( wifiMetricData, "cp-wifi.results.mac", out macAddress ) )
					retData.MacAddress = macAddress.ToString();
			}

			{
				Mode mode;
				AvailableWifiModeType backEndMode;
				// Modes are matched by name: the case-sensitive Enum.TryParse must find a back end
				// member spelled like the monitor value's text, or Mode stays unset.
				if ( GetResultData( wifiMetricData, "cp-wifi.results.mode", out mode ) &&
					Enum.TryParse( mode.ToString(), out backEndMode ) )
					retData.Mode = backEndMode;
			}

			{
				ReceivedBytes receivedBytes;
				if ( GetResultData( wifiMetricData, "cp-wifi.results.received-bytes", out receivedBytes ) )
				{
					// ulong max can't fit into an int
					var receivedBytesInt32 = ( ( ulong )receivedBytes > ( ulong )Int32.MaxValue ) ? -1 : ( int )( ulong )receivedBytes;
					// For example, 3,000,000,000 bytes becomes -1, while 2,147,483,647 is kept as
					// is, so -1 marks an out-of-range count.
					retData.ReceivedBytes = receivedBytesInt32;
				}
			}

			{
				ReceiveRate receiveRate;
				if ( GetResultData( wifiMetricData, "cp-wifi.results.max.receive-rate", out receiveRate ) )
					retData.MaxReceiveRate = ( float )receiveRate;
			}

			{
				Rssi rssi;
				if ( GetResultData( wifiMetricData, "cp-wifi.results.rssi", out rssi ) )
					retData.Rssi = ( ushort )rssi;
			}

			{
				RssiMax rssiMax;
				if ( GetResultData( wifiMetricData, "cp-wifi.results.max-rssi", out rssiMax ) )
					retData.RssiMax = ( ushort )rssiMax;
			}

			{
				SecurityType securityType;
				AvailableWifiSecurityType backEndSecurityType;
				if ( GetResultData( wifiMetricData, "cp-wifi.results.security-type", out securityType ) )
					if ( Enum.TryParse( securityType.ToString().Replace( " ", "" ), out backEndSecurityType ) )
						retData.SecurityType = backEndSecurityType;
			}

			{
				SignalQuality signalQuality;
				if ( GetResultData( wifiMetricData, "cp-wifi.results.signal-quality", out signalQuality ) )
					retData.SignalQuality = (float)(int)signalQuality;
			}

			{
				SignalStrength signalStrength;
				if ( GetResultData( wifiMetricData, "cp-wifi.results.signal-strength", out signalStrength ) )
					retData.SignalStrength = (int)signalStrength;
			}

			{
				Ssid ssid;
				if ( GetResultData( wifiMetricData, "cp-wifi.results.ssid", out ssid ) )
					retData.Ssid = ssid.ToString();
			}

			{
				TransmitRate transmitRate;
				if ( GetResultData( wifiMetricData, "cp-wifi.results.max.transmit-rate", out transmitRate ) )
					retData.MaxTransmitRate = ( float )transmitRate;
			}

			{
				TransmittedBytes transmittedBytes;
				if ( GetResultData( wifiMetricData, "cp-wifi.results.transmitted-bytes", out transmittedBytes ) )
				{
					// ulong max can't fit into an int
					var transmitBytesInt32 = ( ( ulong )transmittedBytes > ( ulong )Int32.MaxValue ) ? -1 : ( int )( ulong )transmittedBytes;
					// Same overflow rule as received bytes: counts above Int32.MaxValue are
					// reported as -1.
					retData.TransmittedBytes = transmitBytesInt32;
				}
			}

			#endregion

			// Set error code
			{
				var errorCode = "";
				// A waterfall error code takes precedence; the status-code list is consulted only
				// when it is absent, and if neither key exists ErrorCode keeps its default. Any
				// string missing from the table becomes Unknown.
				if ( GetResultData( wifiMetricData, "common.results.waterfall.error-code", out errorCode ) )
				{
					AvailableWifiErrorCode backEndErrorCode;
					if ( !TemporaryWifiErrorsTable.TryGetValue( errorCode, out backEndErrorCode ) )
						backEndErrorCode = AvailableWifiErrorCode.Unknown;
					retData.ErrorCode = ( int )backEndErrorCode;
				}
				else
				{
					var errors = new List<string>();
					if ( GetResultData( wifiMetricData, "cp-wifi.results.status-codes", out errors ) )
					{
						// Only the first status code is mapped; an unlisted code or an empty list
						// falls back to Unknown.
						AvailableWifiErrorCode backEndErrorCode;
						// The count check stops errors[0] from throwing on an empty list.
						if ( errors.Count == 0 || !TemporaryWifiErrorsTable.TryGetValue( errors[0], out backEndErrorCode ) )
							backEndErrorCode = AvailableWifiErrorCode.Unknown;
						retData.ErrorCode = ( int )backEndErrorCode;
					}
				}
			}

			return retData;
		}

		/// <summary>
		/// Converts the step time frame into a time metric through the provider, then hands it to
		/// the seconds-based overload.
		/// </summary>
		static int NormalizeTiming( TimeFrame timing, ITimingProvider timingProvider )
		{
			return NormalizeTiming( timingProvider.ToTimeMetric( timing ) );
		}

		static int NormalizeTiming( TimeMetric metric )
		{
			// Takes the metric in seconds and lets the shared waterfall helper turn it into whole
			// milliseconds.
			return MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetTimingMSec( metric.ToSeconds().Value );
		}

		/// <summary>
		/// Returns false and default(T) on a missing key; a present value of another type throws on
		/// the cast instead of returning false.
		/// </summary>
		public static bool GetResultData<T>( IReadOnlyDictionary<string, object> dictionary, string key, out T value )
		{
			object tmp = null;
			bool success = dictionary.TryGetValue( key, out tmp );
			value = success ? ( T )tmp : default(T);
			return success;
		}

		static ITestMonitorCapabilities LegacyTestSettingsToMonitorCapabilities( SyntheticNodeTest test )
		{
			// Capabilities are built entirely from the test's settings; see
			// WifiMonitorCapabilities.
			return new WifiMonitorCapabilities( test );
		}
		static Uri TestUrlToMonitorCanonicalUrl( String urlStr )
		{
			if ( string.IsNullOrEmpty( urlStr ) )
			{
				urlStr = "cp-wifi://localhost";
			}

			var preferredScheme = "cp-wifi";

			// A scheme is taken only from an absolute, well-formed URI whose "://" is past the
			// first character; any exception while checking leaves the cp-wifi default.
			try
			{
				Uri uri = null;

				if ( urlStr.IndexOf( "://" ) > 0 &&
					Uri.TryCreate( urlStr, UriKind.Absolute, out uri ) &&
					uri.IsWellFormedOriginalString() &&
					!string.IsNullOrEmpty( uri.Scheme ) )
				{
					preferredScheme = uri.Scheme;
				}
			}
			catch { }

			if ( string.Compare( preferredScheme, "cp-wifi", StringComparison.InvariantCultureIgnoreCase ) != 0 )
			{
				preferredScheme = "cp-wifi";
			}

			var parseableAddress = urlStr;
			System.Net.IPAddress parsedIp;
			int tcpPort = 0;
			// The address is passed by ref, so on failure the original text is restored and later
			// used whole as the host.
			if ( UrlUtility.TryParse( ref parseableAddress, out parsedIp, ref tcpPort ) )
			{
				// Keep it
			}
			else
			{
				parseableAddress = urlStr;
			}

			var builder = new UriBuilder();
			builder.Scheme = preferredScheme;
			// A parsed IP is written in its canonical text form; otherwise the possibly rewritten
			// address string becomes the host.
			builder.Host = ( parsedIp != null ) ? parsedIp.ToString() : parseableAddress;
			if ( tcpPort > 0 )
				builder.Port = tcpPort;

			// A host that UriBuilder cannot form into a Uri raises an exception here, which
			// RunWifi turns into ErrorCode 255.
			return builder.Uri;
		}

		/// <summary>
		/// Extends the base settings derived from the test with the flag for ignoring SSL errors,
		/// taken from the test's DoIgnoreSslErrors value.
		/// </summary>
		class WifiMonitorCapabilities : TestMonitorCapabilities
		{
			public WifiMonitorCapabilities( SyntheticNodeTest test )
				: base( test )
			{
				Set( "common.test.flag.ignore-ssl-errors", test.DoIgnoreSslErrors );
			}
		}

		#endregion
	}
}
