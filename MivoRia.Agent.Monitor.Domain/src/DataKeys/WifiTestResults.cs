namespace MivoRia.Agent.Monitor.Domain.DataKeys;
using static TypeSuffix;
/// <summary>
/// WiFi test result keys.
/// </summary>
public static class WifiTestResults {

	/// <summary>
	/// Several keys add the bare TypeSuffix with no dot, e.g. "cp-wifi.results.channel", while
	/// others insert a name and a dot, e.g. "cp-wifi.results.connect-duration.sec".
	/// </summary>
	internal const string ResultsPrefix = "cp-wifi.results.";

	/// <summary>
	/// Channel the wifi is currently connected to.
	/// </summary>
	public const string ResultsChannel = ResultsPrefix + Channel;

	/// <summary>
	/// Time it takes for the machine to connect to the network.
	/// </summary>
	public const string ResultsConnectDuration = ResultsPrefix + "connect-duration" + "." + Seconds;

	/// <summary>
	/// Time it takes for to the execute the command in milliseconds.
	/// </summary>
	public const string ResultsDuration = ResultsPrefix + "duration" + "." + Milliseconds;

	/// <summary>
	/// The value error code from a process that was spawned.
	/// </summary>
	public const string ResultsErrorCode = "common.results.error-code";

	/// <summary>
	/// Ipv4 Address.
	/// </summary>
	public const string ResultsIpv4Address = ResultsPrefix +
		"ipv4" + "." + IpAddress;

	/// <summary>
	/// Ipv6 Address.
	/// </summary>
	public const string ResultsIpv6Address = ResultsPrefix +
		"ipv6" + "." + IpAddress;

	/// <summary>
	/// Link Quality value.
	/// </summary>
	public const string ResultsLinkQuality = ResultsPrefix + LinkQuality;

	/// <summary>
	/// The Mac Address.
	/// </summary>
	public const string ResultsMacAddress = ResultsPrefix + MacAddress;

	/// <summary>
	/// Maximum Receive Rate Value.
	/// </summary>
	public const string ResultsMaxReceiveRate = ResultsPrefix + "max" + "." + ReceiveRate;

	/// <summary>
	/// Maximum RSSI.
	/// </summary>
	public const string ResultsMaxRssi = ResultsPrefix + MaxRssi;

	/// <summary>
	/// Maximum Transmit Rate Value.
	/// </summary>
	public const string ResultsMaxTransmitRate = ResultsPrefix + "max" + "." + TransmitRate;

	/// <summary>
	/// Mode Type the wifi is currently.
	/// </summary>
	public const string ResultsMode = ResultsPrefix + WifiMode;

	/// <summary>
	/// Amount of Bytes that have been received.
	/// </summary>
	public const string ResultsReceivedBytes = ResultsPrefix + ReceivedBytes;

	/// <summary>
	/// Value of the RSSI.
	/// </summary>
	public const string ResultsRssi = ResultsPrefix + Rssi;

	/// <summary>
	/// Security Type of the wifi.
	/// </summary>
	public const string ResultsSecurityType = ResultsPrefix + SecurityType;

	/// <summary>
	/// Signal quality of the wifi.
	/// </summary>
	public const string ResultsSignalQuality = ResultsPrefix + SignalQuality;
	
	/// <summary>
	/// Signal strength of the wifi.
	/// </summary>
	public const string ResultsSignalStrength = ResultsPrefix + SignalStrength;

	/// <summary>
	/// SSid the the wifi is currently connect to.
	/// </summary>
	public const string ResultsSsid = ResultsPrefix + Ssid;

	/// <summary>
	/// Bit flag access to the status codes.
	/// </summary>
	public const string ResultsStatusCodes = ResultsPrefix + "status-codes";
	
	/// <summary>
	/// Amount of bytes that have been transmitted.
	/// </summary>
	public const string ResultsTransmittedBytes = ResultsPrefix + TransmittedBytes;
}
