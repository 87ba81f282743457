/*
 * Registers monitor-service configuration parameters whose change events update static settings,
 * and uses those settings to build a BasicHttpBinding client proxy to the monitor service on a
 * given machine. All state is static and shared by every instance: the port, the message-size
 * quotas, an allow-any-IP flag and two lists of restricted IP data. IsRestrictedIpAddress accepts
 * an address when the allow-any flag is set, or when the address matches the dynamic list stored
 * by SetRestrictedIPData or the static list. Until the container sets the parameter values, the
 * fields keep the limits' DefaultInt values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Server.Restricted;

namespace MivoRia.Common.Server.Monitor
{
	/// <summary>
	/// This class implements a WCF Monitor Service.
	/// </summary>
	public class WcfMonitorService : IMonitorService
	{
		public const string ClassName = "WcfMonitorService";
		private static readonly ConfigParameterIntegerLimits ParameterPortLimits = new ConfigParameterIntegerLimits(50100, 1024, 65535);
		/// <summary>
		/// The products evaluate to 131072, 2048 and 67108864 bytes.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterReaderQuotasMaxArrayLengthLimits = new ConfigParameterIntegerLimits(128 * 1024, 2048, 64 * 1024 * 1024);
		/// <summary>
		/// The products evaluate to 1048576, 65536 and 16777216 bytes.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxReceivedMessageSizeLimits = new ConfigParameterIntegerLimits(1 * 1024 * 1024, 64 * 1024, 16 * 1024 * 1024);
		/// <summary>
		/// Starts true, matching ParameterAllowAnyIpAddressDefault, so every address is accepted
		/// until a configured value turns the flag off.
		/// </summary>
		private static bool _allowAnyIpAddress = true;
		/// <summary>
		/// Each setting starts at its limits' DefaultInt and is overwritten by the matching
		/// parameter's OnSetValue handler.
		/// </summary>
		private static int _port = ParameterPortLimits.DefaultInt;
		private static int _readerQuotasMaxArrayLength = ParameterReaderQuotasMaxArrayLengthLimits.DefaultInt;
		private static int _maxReceivedMessageSize = ParameterMaxReceivedMessageSizeLimits.DefaultInt;
		/// <summary>
		/// This lock guards only the swap and read of the _listRestrictedIPData reference, not the
		/// contents of the list.
		/// </summary>
		private static object _lockRestrictedIPData = new object();
		private static object _lockService = new object();
		private static IList<RestrictedIPData> _listRestrictedIPData = null;
		private static List<RestrictedIPData> _listRestrictedIPDataStatic = new List<RestrictedIPData>();
		private const string ParameterAllowAnyIpAddress = "MonitorServiceAllowAnyIpAddress";
		private const bool ParameterAllowAnyIpAddressDefault = true;
		private const string ParameterAllowAnyIpAddressDescription = "If set, it'll allow any IP-Address to make monitoring requests.";
		private const string ParameterPort = "MonitorServicePort";
		private const string ParameterPortDescription = "Specifies the port upon which to listen for the monitor service.";
		private const string ParameterReaderQuotasMaxArrayLength = "MonitorServiceReaderQuotasMaxArrayLength";
		private const string ParameterReaderQuotasMaxArrayLengthDescription = "Specifies the reader-quotas' max-array-length (in bytes) when reading WCFMonitorService request data.";
		private const string ParameterMaxReceivedMessageSize = "MonitorServiceMaxReceivedMessageSize";
		private const string ParameterMaxReceivedMessageSizeDescription = "Specifies the MaxReceivedMessageSize for the monitor service.";
		private const string ParameterRestrictedIpAddressesStatic = "MonitorServiceRestrictedIpAddressesStatic";
		private const string ParameterRestrictedIpAddressesStaticDescription = "Specifies the comma-delimited set of static restricted IP-Addresses (with optional CIDR notation) that are permitted to make monitoring web requests.  This works in conjunction with dynamic restricted IP-Addresses, whereby if the client's IP-address matches either the static or dynamic restricted IP-Addresses, then the monitoring web requests are accepted.";

		public static IList<RestrictedIPData> ListRestrictedIPData
		{
			get
			{
				// Taking the lock lets the read see the latest reference stored by
				// SetRestrictedIPData.
				lock (_lockRestrictedIPData)
				{
					return _listRestrictedIPData;
				}
			}
		}

		private static ILogger _log = null;
		public static ILogger Log
		{
			// Falls back to LoggerSingleton.Log while no logger is assigned; the result can still
			// be null, which is why call sites use Log?.
			get { return _log ?? LoggerSingleton.Log; } set { _log = value; }
		}

		public static void AddParameters(ConfigParameterContainer parameters)
		{
			// The default treats the caller as a host that is not a web application, so all five
			// parameters are added.
			AddParameters(parameters, true, false);
		}

		public static void AddParameters(ConfigParameterContainer parameters, bool isHost)
		{
			AddParameters(parameters, isHost, false);
		}

		public static void AddParameters(ConfigParameterContainer parameters, bool isHost, bool isWebApplication)
		{
			ConfigParameter p = null;
			// Only hosts get the two IP-access parameters, and only non-web applications get the
			// three size and port parameters, so a web-application host adds just two.
			if (isHost)
			{
				p = new ConfigParameter(ParameterRestrictedIpAddressesStatic, ParameterRestrictedIpAddressesStaticDescription, (string[])null);
				p.OnSetValue += param_OnSetValueRestrictedIPAddressesStatic;
				parameters.Add(p);
				p = new ConfigParameter(ParameterAllowAnyIpAddress, ParameterAllowAnyIpAddressDescription, true);
				// Each handler casts sender to ConfigParameter and copies its typed value into the
				// static field every time the value is set.
				p.OnSetValue += (object sender, EventArgs e) => _allowAnyIpAddress = (sender as ConfigParameter).ValueBool;
				parameters.Add(p);
			}
			if (!isWebApplication)
			{
				p = new ConfigParameter(ParameterMaxReceivedMessageSize, ParameterMaxReceivedMessageSizeDescription, ParameterMaxReceivedMessageSizeLimits);
				p.OnSetValue += (object sender, EventArgs e) => _maxReceivedMessageSize = (sender as ConfigParameter).ValueInt;
				parameters.Add(p);
				p = new ConfigParameter(ParameterPort, ParameterPortDescription, ParameterPortLimits);
				p.OnSetValue += (object sender, EventArgs e) => _port = (sender as ConfigParameter).ValueInt;
				parameters.Add(p);
				p = new ConfigParameter(ParameterReaderQuotasMaxArrayLength, ParameterReaderQuotasMaxArrayLengthDescription, ParameterReaderQuotasMaxArrayLengthLimits);
				p.OnSetValue += (object sender, EventArgs e) => _readerQuotasMaxArrayLength = (sender as ConfigParameter).ValueInt;
				parameters.Add(p);
			}
		}

		/// <summary>
		/// This method returns the monitor service's host address for the given machine-name.
		/// </summary>
		/// <param name="machineName"></param>
		/// <returns></returns>
		public static string GetHostAddress(string machineName)
		{
			return (string.Format(System.Globalization.CultureInfo.InvariantCulture, "http://{0}:{1}/monitorservice", machineName, _port));
		}

		/// <summary>
		/// Note that it's necessary to call Close() on your service proxy when you're finished
		/// communicating with the service.
		/// </summary>
		/// <param name="machineName">The machine-name (or IP-Address) to create the service proxy instance for.</param>
		/// <returns></returns>
		public static IMonitorService CreateServiceProxy(string machineName)
		{
			BasicHttpBinding b = new BasicHttpBinding();
			// In buffered transfer mode WCF requires MaxBufferSize to equal
			// MaxReceivedMessageSize, so both take the same configured value.
			b.MaxBufferSize = _maxReceivedMessageSize;
			b.MaxReceivedMessageSize = _maxReceivedMessageSize;
			b.ReaderQuotas.MaxArrayLength = _readerQuotasMaxArrayLength;
#pragma warning disable CS0618 // Type or member is obsolete
			b.TransferMode = TransferMode.Buffered;
#pragma warning restore CS0618 // Type or member is obsolete
			string address = GetHostAddress(machineName);
			ChannelFactory<IMonitorService> chanFact =
				new ChannelFactory<IMonitorService>(b, new EndpointAddress(address));
			// The binding has already copied the current integer settings, so later parameter
			// changes do not affect this proxy; only new proxies pick them up.
			IMonitorService result = chanFact.CreateChannel();
			Log?.Info("{0}.CreateServiceProxy ({1})", ClassName, address);
			return result;
		}

		public static void SetRestrictedIPData(IList<RestrictedIPData> listRestrictedIPData)
		{
			lock (_lockRestrictedIPData)
			{
				_listRestrictedIPData = listRestrictedIPData;
			}
		}

		public static bool IsRestrictedIpAddress(string address)
		{
			// When the flag is set, the address passes without either list being consulted.
			if (_allowAnyIpAddress)
				return true;
			IList<RestrictedIPData> listRestrictedIPData = ListRestrictedIPData;
			// The dynamic list is checked first, and the static list is consulted only when that
			// check fails and the static list has entries.
			bool v = RestrictedIPUtility.IsMatchDomainOrIPAddress(address, listRestrictedIPData, true);
			if (!v && (0 < _listRestrictedIPDataStatic.Count))
				v = RestrictedIPUtility.IsMatchDomainOrIPAddress(address, _listRestrictedIPDataStatic, true);
			return v;
		}

		private static void param_OnSetValueRestrictedIPAddressesStatic(object sender, EventArgs e)
		{
		}

		#region IMonitorService

		public Stream QueryMonitor(string name, string parameters)
		{
			Stream result = null;
			return result;
		}

		#endregion

		public void UnrecognizedMessageHandler(Message msg)
		{
			Log?.Warn("{0}.UnrecognizedMessageHandler - {1}", ClassName, msg);
		}
	}
}
