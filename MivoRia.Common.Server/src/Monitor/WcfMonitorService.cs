/*
 * Configures and creates client proxies for a WCF monitor service reached over basic HTTP, and
 * decides whether a caller's IP address may make monitoring requests. Every setting lives in a
 * static field that starts at its limit default. The OnSetValue handlers registered in
 * AddParameters overwrite those fields, so GetHostAddress and CreateServiceProxy use whatever
 * values were last set. The address check consults the allow-any flag first, then the replaceable
 * dynamic list, then the static list.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Net;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Restricted;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace MivoRia.Common.Server.Monitor
{
	public class WcfMonitorService : IMonitorService
	{
		public const string ClassName = "WcfMonitorService";
		private const string ParameterAllowAnyIpAddress = "MonitorServiceAllowAnyIpAddress";
		private const bool ParameterAllowAnyIpAddressDefault = true;
		private const string ParameterAllowAnyIpAddressDescription = "If set, it'll allow any IP-Address to make monitoring requests.";
        private const string ParameterPort = "MonitorServicePort";
        private const string ParameterPortDescription = "Specifies the port upon which to listen for the monitor service.";
        private readonly static ConfigParameterIntegerLimits ParameterPortLimits = new ConfigParameterIntegerLimits(50100, 1024, 65535);
        private const string ParameterReaderQuotasMaxArrayLength = "MonitorServiceReaderQuotasMaxArrayLength";
        private const string ParameterReaderQuotasMaxArrayLengthDescription = "Specifies the reader-quotas' max-array-length (in bytes) when reading WCFMonitorService request data.";
        /// <summary>
        /// The maximum here is 2048 &lt;&lt; 15, which is 67,108,864 bytes.
        /// </summary>
        private readonly static ConfigParameterIntegerLimits ParameterReaderQuotasMaxArrayLengthLimits = new ConfigParameterIntegerLimits(131072, 2048, 2048 << 15);
        private const string ParameterMaxReceivedMessageSize = "MonitorServiceMaxReceivedMessageSize";
        private const string ParameterMaxReceivedMessageSizeDescription = "Specifies the MaxReceivedMessageSize for the monitor service.";
        /// <summary>
        /// The maximum here is 65536 &lt;&lt; 8, which is 16,777,216 bytes.
        /// </summary>
        private readonly static ConfigParameterIntegerLimits ParameterMaxReceivedMessageSizeLimits = new ConfigParameterIntegerLimits(1048576, 65536, 65536 << 8);
		private const string ParameterRestrictedIpAddressesStatic = "MonitorServiceRestrictedIpAddressesStatic";
		private const string ParameterRestrictedIpAddressesStaticDescription = "Specifies the comma-delimited set of static restricted IP-Addresses (with optional CIDR notation) that are permitted to make monitoring web requests.  This works in conjunction with dynamic restricted IP-Addresses, whereby if the client's IP-address matches either the static or dynamic restricted IP-Addresses, then the monitoring web requests are accepted.";

		#region Public static methods

		/// <summary>
		/// Registers both groups of parameters, the same as calling with isHost true and
		/// isWebApplication false.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters)
		{
			AddParameters(parameters, true, false);
		}

		public static void AddParameters(ConfigParameterContainer parameters, bool isHost)
		{
			AddParameters(parameters, isHost, false);
		}

		/// <summary>
		/// Host registration adds the address-control parameters, and non-web-application
		/// registration adds the port and message-size parameters. A web application host therefore
		/// gets only the first group, and a non-host web application gets neither.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters, bool isHost, bool isWebApplication)
		{
			ConfigParameter param = null;

			if (isHost)
			{
				param = new ConfigParameter(ParameterRestrictedIpAddressesStatic, ParameterRestrictedIpAddressesStaticDescription, (string[])null);
				param.OnSetValue += param_OnSetValueRestrictedIPAddressesStatic;
				parameters.Add(param);

				param = new ConfigParameter(ParameterAllowAnyIpAddress, ParameterAllowAnyIpAddressDescription, true);
				// Stores the flag in static state, so it applies to every later
				// IsRestrictedIpAddress call in the process.
				param.OnSetValue += (sender, e) => _allowAnyIpAddress = ((ConfigParameter)sender).ValueBool;
				parameters.Add(param);
			}

			if (!isWebApplication)
			{
				param = new ConfigParameter(ParameterMaxReceivedMessageSize, ParameterMaxReceivedMessageSizeDescription, ParameterMaxReceivedMessageSizeLimits);
				param.OnSetValue += (sender, e) => _maxReceivedMessageSize = ((ConfigParameter)sender).ValueInt;
				parameters.Add(param);

				param = new ConfigParameter(ParameterPort, ParameterPortDescription, ParameterPortLimits);
				param.OnSetValue += (sender, e) => _port = ((ConfigParameter)sender).ValueInt;
				parameters.Add(param);

				param = new ConfigParameter(ParameterReaderQuotasMaxArrayLength, ParameterReaderQuotasMaxArrayLengthDescription, ParameterReaderQuotasMaxArrayLengthLimits);
				param.OnSetValue += (sender, e) => _readerQuotasMaxArrayLength = ((ConfigParameter)sender).ValueInt;
				parameters.Add(param);
			}
		}

		public static string GetHostAddress(string machineName)
		{
			return String.Format(
						CultureInfo.InvariantCulture,
						"http://{0}:{1}/monitorservice",
						machineName,
						_port);
		}

		public static IMonitorService CreateServiceProxy(string machineName)
		{
			var serviceEndpoint = new BasicHttpBinding();
			// With buffered transfer, WCF requires MaxBufferSize to equal MaxReceivedMessageSize,
			// so both take the same configured value.
			serviceEndpoint.MaxBufferSize = _maxReceivedMessageSize;
			serviceEndpoint.MaxReceivedMessageSize = _maxReceivedMessageSize;
			serviceEndpoint.ReaderQuotas.MaxArrayLength = _readerQuotasMaxArrayLength;
			serviceEndpoint.TransferMode = TransferMode.Buffered;

			var hostAddress = GetHostAddress(machineName);
			// A new factory is built on every call, so changed settings take effect for the next
			// proxy created.
			var serviceHost = new ChannelFactory<IMonitorService>(serviceEndpoint, new EndpointAddress(hostAddress));

			var service = serviceHost.CreateChannel();

			Log?.Info("WcfMonitorService.CreateServiceProxy ({0})", hostAddress);

			return service;
		}

		/// <summary>
		/// Replaces the dynamic list reference under the lock. The list object is shared, not
		/// copied, so later changes the caller makes to it are seen by IsRestrictedIpAddress.
		/// </summary>
		public static void SetRestrictedIPData(IList<RestrictedIPData> listRestrictedIPData)
		{
			lock (_lockRestrictedIPData)
				_listRestrictedIPData = listRestrictedIPData;
		}

        #endregion
		#region Properties

		public static IList<RestrictedIPData> ListRestrictedIPData
		{
			get
			{
				lock (_lockRestrictedIPData)
					return _listRestrictedIPData;
			}
		}

		/// <summary>
		/// Falls back to LoggerSingleton.Log while no logger is assigned; assigning null restores
		/// that fallback.
		/// </summary>
		public static ILogger Log
		{
			get
			{
				var log = _log ?? LoggerSingleton.Log;

				return log;
			}
			set
			{
				_log = value;
			}
		}

		#endregion
		#region Private methods

		private static void param_OnSetValueRestrictedIPAddressesStatic(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Returns true for every address while the allow-any flag is set, which is its default.
		/// Otherwise the dynamic list is tried first. The static list is tried only when that fails
		/// and the static list has entries, and a match in either list accepts the address.
		/// </summary>
		public static bool IsRestrictedIpAddress(string address)
		{
			if (_allowAnyIpAddress)
				return true;

			var list = ListRestrictedIPData;
			var isMatch =
				RestrictedIPUtility.IsMatchDomainOrIPAddress(address, list, true);

			if (!isMatch && 0 < _listRestrictedIPDataStatic.Count)
				isMatch = RestrictedIPUtility.IsMatchDomainOrIPAddress(address, _listRestrictedIPDataStatic, true);

			return isMatch;
		}

        #endregion
        #region IMonitorService methods

        public Stream QueryMonitor(string name, string parameters)
		{
			Stream stream = null;

			return stream;
		}

		public void UnrecognizedMessageHandler(Message msg)
		{
			// Records the message at warning level through the Log property, so the fallback
			// logger is used when none is assigned.
			Log?.Warn("WcfMonitorService.UnrecognizedMessageHandler - {0}", msg);
		}

		#endregion
		#region Private members

		private static IList<RestrictedIPData> _listRestrictedIPData;
		private static ILogger _log;
		private static bool _allowAnyIpAddress = ParameterAllowAnyIpAddressDefault;
		private static int _port = ParameterPortLimits.DefaultInt;

		private static int _readerQuotasMaxArrayLength = ParameterReaderQuotasMaxArrayLengthLimits.DefaultInt;

		private static int _maxReceivedMessageSize = ParameterMaxReceivedMessageSizeLimits.DefaultInt;
		/// <summary>
		/// Guards reads and writes of the _listRestrictedIPData reference.
		/// </summary>
		private static object _lockRestrictedIPData = new object();
		private static object _lockService = new object();
		private static List<RestrictedIPData> _listRestrictedIPDataStatic = new List<RestrictedIPData>();

		#endregion
	}
}
