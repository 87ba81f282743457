using System;

namespace MivoRia.Agent.Monitor.Domain.DataKeys;

/// <summary>
/// Type suffix <para />
/// Note: Type suffixes, used in Api results (e.g. my.key.boolean) are to 
/// provide some minimal validation, increase general visiblility of data types,
/// ease documentation. It is a best-effort device and is not meant to be 
/// configured or modified by devs.
/// </summary>
public static class TypeSuffix {

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value boolean representation would match
	/// </summary>
	public const string Boolean = "boolean";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `channel` representation would match
	/// </summary>
	public const string Channel = "channel";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `connection-id` representation would match
	/// </summary>
	public const string ConnectionId = @"connection-id";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `DateTime` representation would match
	/// </summary>
	public const string DateTime = "datetime";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `encoded-data` representation would match
	/// </summary>
	public const string EncodedData = $"encoded-data";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `Encoded Data filepath` representation would match
	/// </summary>
	public const string EncodedDataFilepath = "encoded-data-filepath";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `epoch-seconds` representation would match
	/// </summary>
	public const string EpochSeconds = $@"epoch-seconds";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `Filepath` representation would match
	/// </summary>
	public const string Filepath = "filepath";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `Float` representation would match
	/// </summary>
	public const string Float = "float";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `HexEncodedData` representation would match
	/// </summary>
	public const string HexEncodedData = $"hex-encoded";

	/// <summary>
	/// Value type pattern. <para />
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `http-method` representation would match
	/// </summary>
	public const string HttpMethod = $"http-method";

	/// <summary>
	/// Value type pattern. <para />
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `http-status-code` representation would match
	/// </summary>
	public const string HttpStatusCode = $"http-status-code";

	/// <summary>
	/// Value type pattern.<para />
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `http-version` representation would match
	/// </summary>
	public const string HttpVersion = $"http-version";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `port` representation would match
	/// </summary>
	public const string InternetPort = $"port";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `address` representation would match
	/// </summary>
	public const string IpAddress = $"address";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `link-quality` representation would match
	/// </summary>
	public const string LinkQuality = $"link-quality";

	/// <summary>
	/// Value type pattern.<para />
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `list-filepaths` representation would match
	/// </summary>
	public const string ListFilepaths = "list-filepaths";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `list-numeric` representation would match
	/// </summary>
	public const string ListNumeric = "list-numeric";

	/// <summary>
	/// Value type pattern.<para />
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `list-string` representation would match
	/// </summary>
	public const string ListString = "list-string";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `mac` representation would match
	/// </summary>
	public const string MacAddress = $"mac";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `max-rssi` representation would match
	/// </summary>
	public const string MaxRssi = $"max-rssi";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `ms` representation would match
	/// </summary>
	public const string Milliseconds = $"ms";

	/// <summary>
	/// Value type pattern.<para />
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `number` representation would match
	/// </summary>
	public const string Number = "number";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `received-bytes` representation would match
	/// </summary>
	public const string ReceivedBytes = $"received-bytes";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `receive-rate` representation would match
	/// </summary>
	public const string ReceiveRate = $"receive-rate";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `rssi` representation would match
	/// </summary>
	public const string Rssi = "rssi";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `sec` representation would match
	/// </summary>
	public const string Seconds = $"sec";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `security-type` representation would match
	/// </summary>
	public const string SecurityType = $"security-type";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `signal-quality` representation would match
	/// </summary>
	public const string SignalQuality = $"signal-quality";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `signal-strength` representation would match
	/// </summary>
	public const string SignalStrength = $"signal-strength";
	
	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `ssid` representation would match
	/// </summary>
	public const string Ssid = $"ssid";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `string-filepath` representation would match
	/// </summary>
	public const string StringFilepath = "string-filepath";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `transmit-rate` representation would match
	/// </summary>
	public const string TransmitRate = $"transmit-rate";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `transmitted-bytes` representation would match
	/// </summary>
	public const string TransmittedBytes = $"transmitted-bytes";

	/// <summary>
	/// Value type pattern.<para />
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `url` representation would match
	/// </summary>
	public const string Uri = @"url";

	/// <summary>
	/// Value type pattern.<para/>
	/// For example, values where key = 'key.for.my.valid.value' 
	///		the value `mode` representation would match
	/// </summary>
	public const string WifiMode = $"mode";
	}
