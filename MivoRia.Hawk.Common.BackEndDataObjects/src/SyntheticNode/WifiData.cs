/*
 * Holds one Wi-Fi measurement (error code, MAC address, SSID, signal, rates, addresses, mode, byte
 * counts, security, RSSI) and converts it to and from binary, JSON, delimited text, HTML monitor
 * rows and random test data. The Version inherited from the base class picks the layout: version 1
 * flattens nullable values to defaults, version 2 and later keep null markers, and binary version
 * 3 adds RSSI and RSSI max. Binary Write and Read must visit fields in exactly the same order.
 * Aggregate merges and sums several records, and Average then divides the summed fields by a
 * count. A static switch registered by AddParameters is exposed as FilterUnknownErrors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared;
using MivoRia.Common.Shared.SafeRegex;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	[DataContract]
	[Serializable]
	[CPDataContract(45)]
	public class WifiData : BaseVersionedData, ICloneable, IDiagnosticData, IEquatable<WifiData>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize, ITextWriter
	{
		/// <summary>
		/// Highest layout version. Write, Read and Equals branch on Version &gt; 1 and Version &gt;
		/// 2, ValidateVersion checks against this value, and RandomizeVersion produces it.
		/// </summary>
		public const byte CurrentVersionValue = 3;
		public const string ClassName = "WifiData";
		/// <summary>
		/// Keys for the RandomizeParameter instances below. Randomize passes the caller's
		/// parameters dictionary to RandomizeUtility together with each of those instances.
		/// </summary>
		public const string RandomizeVersionKey = "WifiData.Version";
		public const string RandomizeConnectionDurationKey = "WifiData.ConnectionDuration";
		public const string RandomizeMacAddressKey = "WifiData.MacAddress";
		public const string RandomizeMaxReceiveRateKey = "WifiData.MaxReceiveRate";
		public const string RandomizeMaxTransmitRateKey = "WifiData.MaxTransmitRate";
		public const string RandomizeSignalStrengthKey = "WifiData.SignalStrength";
		public const string RandomizeSignalQualityKey = "WifiData.SignalQuality";
		public const string RandomizeRssiMaxKey = "WifiData.RSSIMax";
		public const string RandomizeHasRssiMaxKey = "WifiData.HasRSSIMax";
		public const string RandomizeSsidKey = "WifiData.SSID";
		public const string RandomizeChannelKey = "WifiData.Channel";
		public const string RandomizeHasFrequencyKey = "WifiData.HasFrequency";
		public const string RandomizeFrequencyKey = "WifiData.Frequency";
		public const string RandomizeIp4AddressKey = "WifiData.IP4Address";
		public const string RandomizeIp6AddressKey = "WifiData.IP6Address";
		public const string RandomizeModeKey = "WifiData.Mode";
		public const string RandomizeReceivedBytesKey = "WifiData.ReceivedBytes";
		public const string RandomizeTransmittedBytesKey = "WifiData.TransmittedBytes";
		public const string RandomizeSecurityTypeKey = "WifiData.SecurityType";
		public const string RandomizeErrorCodeKey = "WifiData.ErrorCode";

		/// <summary>
		/// Name and description of the boolean configuration parameter that AddParameters
		/// registers. Its default is true.
		/// </summary>
		private static readonly string ParameterFilterUnknownErrors = "WifiDataFilterUnknownErrors";
		private static readonly string ParameterFilterUnknownErrorsDescription = "If set to true, it'll prevent storing 'WifiData' data where the error code is 'Unknown'.";
		private const bool ParameterFilterUnknownErrorsDefault = true;
		/// <summary>
		/// Static, so one value is shared by every instance. Both the AddParameters callback and
		/// the FilterUnknownErrors setter write it.
		/// </summary>
		private static bool _filterUnknownErrors = ParameterFilterUnknownErrorsDefault;

		/// <summary>
		/// Fixed at CurrentVersionValue, so randomized records use the newest layout unless the
		/// parameters say otherwise.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeConnectionDuration = new RandomizeParameter(RandomizeConnectionDurationKey, 1, 5 * 1000);
		/// <summary>
		/// Drawn six times per record, once for each byte of the hex MAC string built in Randomize.
		/// </summary>
		private static readonly RandomizeParameter RandomizeMacAddress = new RandomizeParameter(RandomizeMacAddressKey, 0, 255);
		private static readonly RandomizeParameter RandomizeMaxReceieveRate = new RandomizeParameter(RandomizeMaxReceiveRateKey, 0, 1000);
		private static readonly RandomizeParameter RandomizeMaxTransmitRate = new RandomizeParameter(RandomizeMaxTransmitRateKey, 0, 1000);
		/// <summary>
		/// Signal strength is drawn from a negative range, down to -200.
		/// </summary>
		private static readonly RandomizeParameter RandomizeSignalStrength = new RandomizeParameter(RandomizeSignalStrengthKey, -200, 0);
		private static readonly RandomizeParameter RandomizeSignalQuality = new RandomizeParameter(RandomizeSignalQualityKey, 0, 100);
		private static readonly RandomizeParameter RandomizeRssiMax = new RandomizeParameter(RandomizeRssiMaxKey, 0, 255);
		private static readonly BooleanRandomizeParameter RandomizeHasRssiMax = new BooleanRandomizeParameter(RandomizeHasRssiMaxKey);
		/// <summary>
		/// SSIDs of 10 to 20 characters, which stays under SsidMaxLength.
		/// </summary>
		private static readonly RandomizeParameter RandomizeSsid = new EnglishStringRandomizeParameter(RandomizeSsidKey, 10, 20);
		private static readonly RandomizeParameter RandomizeChannel = new RandomizeParameter(RandomizeChannelKey, 1, 255);
		private static readonly RandomizeParameter RandomizeHasFrequency = new RandomizeParameter(RandomizeHasFrequencyKey, 0, 0, 1, 1, 1);
		private static readonly RandomizeParameter RandomizeFrequency = new RandomizeParameter(RandomizeFrequencyKey, 1, 100);
		/// <summary>
		/// The null candidate makes IPAddress.TryParse fail, which leaves the address null. This
		/// lets random records also cover the "no address" case.
		/// </summary>
		private static readonly RandomizeParameter RandomizeIp4Address = new RandomizeParameter(RandomizeIp4AddressKey, null, "192.168.1.1", "11.22.33.44", "20.30.40.50", "99.88.77.66", "55.44.33.22");
		private static readonly RandomizeParameter RandomizeIp6Address = new RandomizeParameter(RandomizeIp6AddressKey, null, "2001:db8:12:1:3c5e:7354:0:5db1", "43:5::1:3e:75:0:4c");
		private static readonly RandomizeParameter RandomizeMode = new RandomizeParameter(RandomizeModeKey, 1, 2);
		private static readonly RandomizeParameter RandomizeSecurityType = new RandomizeParameter(RandomizeSecurityTypeKey, 0, 5);
		private static readonly RandomizeParameter RandomizeReceivedBytes = new RandomizeParameter(RandomizeReceivedBytesKey, 0, 10000);
		private static readonly RandomizeParameter RandomizeTransmittedBytes = new RandomizeParameter(RandomizeTransmittedBytesKey, 0, 10000);
		/// <summary>
		/// AvailableWifiErrorCode.Unknown is among the candidates, so random records can exercise
		/// IsErrorUnknown.
		/// </summary>
		private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, 0, 0, 0, 0, 0, 0, 1, 2, 3, 4, 5, (int)AvailableWifiErrorCode.Unknown);

		/// <summary>
		/// Short key names stored in JSON. Changing one breaks reading of JSON that was already
		/// written. "RSSI" is also reused as a monitor column header.
		/// </summary>
		private const string JsonKeyConnectionDuration = "CD";
		private const string JsonKeyMacAddress = "MA";
		private const string JsonKeyMaxReceiveRate = "MRR";
		private const string JsonKeyMaxTransmitRate = "MTR";
		private const string JsonKeySignalStrength = "SS";
		private const string JsonKeySignalQuality = "SQ";
		private const string JsonKeyRssi = "RSSI";
		private const string JsonKeyRssiMax = "RSSIM";
		private const string JsonKeySsid = "SID";
		private const string JsonKeyChannel = "CH";
		private const string JsonKeyErrorCode = "EC";
		private const string JsonKeyFrequency = "FQ";
		private const string JsonKeyIp4Address = "IP4";
		private const string JsonKeyIp6Address = "IP6";
		private const string JsonKeyMode = "MD";
		private const string JsonKeyReceivedBytes = "RB";
		private const string JsonKeyTransmittedBytes = "TB";
		private const string JsonKeySecurityType = "ST";

		/// <summary>
		/// Each byte key equals the CPMember index on the matching property (for example Channel 1,
		/// ErrorCode 3, TransmittedBytes 18).
		/// </summary>
		private const byte ByteKeyChannel = 1;
		private const byte ByteKeyConnectionDuration = 2;
		private const byte ByteKeyErrorCode = 3;
		private const byte ByteKeyFrequency = 4;
		private const byte ByteKeyIp4Address = 5;
		private const byte ByteKeyIp6Address = 6;
		private const byte ByteKeyMacAddress = 7;
		private const byte ByteKeyMaxReceiveRate = 8;
		private const byte ByteKeyMaxTransmitRate = 9;
		private const byte ByteKeyMode = 10;
		private const byte ByteKeyReceivedBytes = 11;
		private const byte ByteKeySignalStrength = 12;
		private const byte ByteKeySignalQuality = 13;
		private const byte ByteKeyRssi = 14;
		private const byte ByteKeyRssiMax = 15;
		private const byte ByteKeySecurityType = 16;
		private const byte ByteKeySsid = 17;
		private const byte ByteKeyTransmittedBytes = 18;

		/// <summary>
		/// Used both as the CPMember Max for Ssid and as the limit that ConfigParameter.SetMember
		/// applies in the Ssid setter.
		/// </summary>
		private const int SsidMaxLength = 32;

		/// <summary>
		/// When either side of Equals has this flag set, the base comparison, the float fields and
		/// RSSI are not compared. The JSON dictionary Read resets it to false, and the copy
		/// constructor leaves the copy at false.
		/// </summary>
		private bool _isReadFromXml;
		private int? _connectionDuration;
		private string _macAddress;
		private float? _maxReceiveRate;
		private float? _maxTransmitRate;
		private int? _signalStrength;
		private float? _signalQuality;
		private ushort? _rssi;
		private ushort? _rssiMax;
		private string _ssid;
		private byte? _channel;
		private float? _frequency;
		private IPAddress _ip4Address;
		private IPAddress _ip6Address;
		private AvailableWifiModeType? _mode;
		private int? _receivedBytes;
		private int? _transmittedBytes;
		private AvailableWifiSecurityType? _securityType;
		/// <summary>
		/// Plain int, never null. Clear and the JSON reader fall back to None or 0. Several
		/// properties cast it through byte before converting it to AvailableWifiErrorCode.
		/// </summary>
		private int _errorCode;

		public static bool FilterUnknownErrors
		{
			get { return _filterUnknownErrors; }
			set { _filterUnknownErrors = value; }
		}

		public bool IsReadFromXml
		{
			get { return _isReadFromXml; }
			set { _isReadFromXml = value; }
		}

		public bool HasConnectionFailure
		{
			// The byte cast keeps only the low 8 bits. For example, 257 becomes 1 before the enum
			// comparison.
			get { return IsErrorConnection((AvailableWifiErrorCode)(byte)_errorCode); }
		}

		public bool HasContentFailure
		{
			get { return IsErrorContent((AvailableWifiErrorCode)(byte)_errorCode); }
		}

		public bool HasSystemLimitFailure
		{
			get { return IsErrorSystemLimit((AvailableWifiErrorCode)(byte)_errorCode); }
		}

		/// <summary>
		/// Computes RSSI as a percentage of RSSI max. For example, RSSI 40 and RSSI max 80 give (40
		/// / 80.0) * 100 = 50. It returns null when either value is missing or RSSI max is 0, which
		/// also avoids a division by zero.
		/// </summary>
		public float? LinkQuality
		{
			get
			{
				if (_rssi.HasValue && _rssiMax.HasValue)
				{
					float rssiMaxDelta = _rssiMax.Value;
					if (rssiMaxDelta > 0)
					{
						return (_rssi/rssiMaxDelta)*100;
					}
				}

				return null;
			}
		}

		[DataMember]
		[CPMember(2, JsonKey = JsonKeyConnectionDuration)]
		public int? ConnectionDuration
		{
			get { return _connectionDuration; }
			set { _connectionDuration = value; }
		}

		[DataMember]
		[CPMember(7, JsonKey = JsonKeyMacAddress, Max = 12)]
		public string MacAddress
		{
			get { return _macAddress; }
			// The setter normalizes through MacAddressUtility. The copy constructor and the JSON
			// Read go through it, but the binary Read and Aggregate write the field directly.
			set { _macAddress = MacAddressUtility.NormalizeMacAddress(value); }
		}

		[DataMember]
		[CPMember(8, JsonKey = JsonKeyMaxReceiveRate)]
		public float? MaxReceiveRate
		{
			get { return _maxReceiveRate; }
			set { _maxReceiveRate = value; }
		}

		[DataMember]
		[CPMember(9, JsonKey = JsonKeyMaxTransmitRate)]
		public float? MaxTransmitRate
		{
			get { return _maxTransmitRate; }
			set { _maxTransmitRate = value; }
		}

		[DataMember]
		[CPMember(12, JsonKey = JsonKeySignalStrength)]
		public int? SignalStrength
		{
			get { return _signalStrength; }
			set { _signalStrength = value; }
		}

		[DataMember]
		[CPMember(13, JsonKey = JsonKeySignalQuality)]
		public float? SignalQuality
		{
			get { return _signalQuality; }
			set { _signalQuality = value; }
		}

		[DataMember]
		[CPMember(14, JsonKey = JsonKeyRssi)]
		public ushort? Rssi
		{
			get { return _rssi; }
			set { _rssi = value; }
		}

		[DataMember]
		[CPMember(15, JsonKey = JsonKeyRssiMax)]
		public ushort? RssiMax
		{
			get { return _rssiMax; }
			set { _rssiMax = value; }
		}

		[DataMember]
		[CPMember(17, JsonKey = JsonKeySsid, Max = SsidMaxLength)]
		public string Ssid
		{
			get { return _ssid; }
			// The setter hands the value to ConfigParameter.SetMember with the 32-character limit.
			// The binary Read fills _ssid directly and does not go through this path.
			set { ConfigParameter.SetMember(ref _ssid, value, SsidMaxLength, RandomizeSsidKey, ConfigParameter.SetMemberOptions.None); }
		}

		[DataMember]
		[CPMember(1, JsonKey = JsonKeyChannel)]
		public byte? Channel
		{
			get { return _channel; }
			set { _channel = value; }
		}

		[DataMember]
		[CPMember(4, JsonKey = JsonKeyFrequency)]
		public float? Frequency
		{
			get { return _frequency; }
			set { _frequency = value; }
		}

		[DataMember]
		[CPMember(5, JsonKey = JsonKeyIp4Address)]
		public IPAddress Ip4Address
		{
			get { return _ip4Address; }
			set { _ip4Address = value; }
		}

		[DataMember]
		public byte[] Ip4AddressBytes
		{
			get { return Ip4Address == null ? (byte[])null : Ip4Address.GetAddressBytes(); }
			set { }
		}

		[DataMember]
		[CPMember(6, JsonKey = JsonKeyIp6Address)]
		public IPAddress Ip6Address
		{
			get { return _ip6Address; }
			set { _ip6Address = value; }
		}

		[DataMember]
		public byte[] Ip6AddressBytes
		{
			// Same as Ip4AddressBytes. Assignments are ignored and the getter reflects Ip6Address.
			get { return Ip6Address == null ? (byte[])null : Ip6Address.GetAddressBytes(); }
			set { }
		}

		public bool IsErrorUnknown
		{
			// Compares the full int, unlike the Has*Failure properties, which cast through byte
			// first.
			get { return _errorCode == (int)AvailableWifiErrorCode.Unknown; }
		}

		[DataMember]
		[CPMember(10, JsonKey = JsonKeyMode)]
		public AvailableWifiModeType? Mode
		{
			get { return _mode; }
			set { _mode = value; }
		}

		[DataMember]
		[CPMember(11, JsonKey = JsonKeyReceivedBytes)]
		public int? ReceivedBytes
		{
			get { return _receivedBytes; }
			set { _receivedBytes = value; }
		}

		[DataMember]
		[CPMember(18, JsonKey = JsonKeyTransmittedBytes)]
		public int? TransmittedBytes
		{
			get { return _transmittedBytes; }
			set { _transmittedBytes = value; }
		}

		[DataMember]
		[CPMember(16, JsonKey = JsonKeySecurityType)]
		public AvailableWifiSecurityType? SecurityType
		{
			get { return _securityType; }
			set { _securityType = value; }
		}

		[DataMember]
		[CPMember(3, JsonKey = JsonKeyErrorCode, TypeOverride = typeof(AvailableWifiErrorCode))]
		public int ErrorCode
		{
			get { return _errorCode; }
			set { _errorCode = value; }
		}

		public bool HasError
		{
			// Any value other than None counts as an error. Randomize uses this to skip filling
			// the measurement fields.
			get { return _errorCode != (int)AvailableWifiErrorCode.None; }
		}

		public int SpanMSec
		{
			// Always reports 0, and the setter ignores its value.
			get { return 0; }
			set { }
		}

		public override byte CurrentVersion
		{
			get { return CurrentVersionValue; }
		}

		public WifiData()
		{
		}

		/// <summary>
		/// Copies every measurement field. MAC address and SSID are copied through their setters,
		/// so they are normalized and length-limited again. IPAddress references are shared with
		/// the source, not duplicated. Version and _isReadFromXml are not copied here.
		/// </summary>
		public WifiData(WifiData copyFrom)
		{
			_connectionDuration = copyFrom._connectionDuration;
			MacAddress = copyFrom._macAddress;
			_maxReceiveRate = copyFrom._maxReceiveRate;
			_maxTransmitRate = copyFrom._maxTransmitRate;
			_signalStrength = copyFrom._signalStrength;
			_signalQuality = copyFrom._signalQuality;
			_rssi = copyFrom._rssi;
			_rssiMax = copyFrom._rssiMax;
			Ssid = copyFrom.Ssid;
			_channel = copyFrom._channel;
			_frequency = copyFrom._frequency;
			_ip4Address = copyFrom._ip4Address;
			_ip6Address = copyFrom._ip6Address;
			_mode = copyFrom._mode;
			_receivedBytes = copyFrom._receivedBytes;
			_transmittedBytes = copyFrom._transmittedBytes;
			_securityType = copyFrom._securityType;
			_errorCode = copyFrom._errorCode;
		}

		public static void AddParameters(ConfigParameterContainer parameters)
		{
			// The callback writes the static field, so one configuration value applies to all
			// instances.
			parameters.Add(new BoolConfigParameter(ParameterFilterUnknownErrors, ParameterFilterUnknownErrorsDescription, ParameterFilterUnknownErrorsDefault, x => _filterUnknownErrors = x));
		}

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// Applies the base class's version parameters first, then this class's own version
			// key.
			parameters = BaseSyntheticNodeRawData.GetVersionParameters(version, parameters);
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		public static string GetCsvHeader()
		{
			// Nineteen columns in the same order that Write(TextFile) emits its fields. Keep the
			// two in step.
			return "error-code,mac-address,ssid,connection-duration,max-receive-rate,max-transmit-rate,signal-strength,signal-quality,rssi,rssi-max,link-quality,channel,frequency,ip4,ip6,mode,received-bytes,transmitted-bytes,security";
		}

		public static bool IsErrorConnection(AvailableWifiErrorCode error)
		{
			return AvailableWifiErrorCode.ConnectionFailed == error;
		}

		public static bool IsErrorContent(AvailableWifiErrorCode error)
		{
			return AvailableWifiErrorCode.ContentMismatch == error;
		}

		public static bool IsErrorSystemLimit(AvailableWifiErrorCode error)
		{
			return AvailableWifiErrorCode.SystemLimitFailed == error;
		}

		public override string ToString()
		{
			var builder = new StringBuilder();
			// Formats with the invariant culture. Null nullable values print as empty text. Note
			// that this output uses "rssi_max" while the CSV header uses "rssi-max".
			builder.AppendFormat(CultureInfo.InvariantCulture, "error-code={0}", _errorCode);
			builder.AppendFormat(CultureInfo.InvariantCulture, ", mac-address={0}", _macAddress ?? string.Empty);
			builder.AppendFormat(CultureInfo.InvariantCulture, ", ssid={0}", _ssid ?? string.Empty);
			builder.AppendFormat(CultureInfo.InvariantCulture, ", connection-duration={0}", _connectionDuration.HasValue ? BaseWaterfallMetric.GetTimingString(_connectionDuration.Value) : string.Empty);
			builder.AppendFormat(CultureInfo.InvariantCulture, ", max-receive-rate={0}", _maxReceiveRate);
			builder.AppendFormat(CultureInfo.InvariantCulture, ", max-transmit-rate={0}", _maxTransmitRate);
			builder.AppendFormat(CultureInfo.InvariantCulture, ", signal-strength={0}", _signalStrength);
			builder.AppendFormat(CultureInfo.InvariantCulture, ", signal-quality={0}", _signalQuality);
			builder.AppendFormat(CultureInfo.InvariantCulture, ", rssi={0}", _rssi);
			builder.AppendFormat(CultureInfo.InvariantCulture, ", rssi_max={0}", _rssiMax);
			builder.AppendFormat(CultureInfo.InvariantCulture, ", link-quality={0}", LinkQuality);
			builder.AppendFormat(CultureInfo.InvariantCulture, ", channel={0}", _channel);
			builder.AppendFormat(CultureInfo.InvariantCulture, ", frequency={0}", _frequency.ToString() ?? string.Empty);
			builder.AppendFormat(CultureInfo.InvariantCulture, ", ip4={0}", _ip4Address == null ? string.Empty : _ip4Address.ToString());
			builder.AppendFormat(CultureInfo.InvariantCulture, ", ip6={0}", _ip6Address == null ? string.Empty : _ip6Address.ToString());
			builder.AppendFormat(CultureInfo.InvariantCulture, ", mode={0}", _mode);
			builder.AppendFormat(CultureInfo.InvariantCulture, ", received-bytes={0}", _receivedBytes);
			builder.AppendFormat(CultureInfo.InvariantCulture, ", transmitted-bytes={0}", _transmittedBytes);
			builder.AppendFormat(CultureInfo.InvariantCulture, ", security={0}", _securityType);
			return builder.ToString();
		}

		public object Clone()
		{
			return new WifiData(this);
		}

		public override void Write(BinaryWriter writer)
		{
			// The base record is written first, and its Version decides the layout of everything
			// that follows. Read consumes the same sequence.
			base.Write(writer);
			byte version = Version;
			if (version > 1)
			{
				writer.WriteNullable(_connectionDuration);
			}
			else
			{
				// Version 1 has no null markers. Missing values are written as 0, so a later Read
				// returns 0 instead of null.
				writer.Write(_connectionDuration.GetValueOrDefault());
			}
			// The MAC address and SSID are written as length-prefixed strings in every version.
			writer.WriteVarString1(_macAddress);
			if (version > 1)
			{
				writer.WriteNullable(_maxReceiveRate);
				writer.WriteNullable(_maxTransmitRate);
				writer.WriteNullable(_signalQuality);
				writer.WriteNullable(_signalStrength);
			}
			else
			{
				writer.Write(_maxReceiveRate.GetValueOrDefault());
				writer.Write(_maxTransmitRate.GetValueOrDefault());
				writer.Write(_signalQuality.GetValueOrDefault());
				writer.Write(_signalStrength.GetValueOrDefault());
			}
			writer.WriteVarString1(_ssid);
			writer.Write(_errorCode);
			if (version > 1)
			{
				writer.WriteNullable(_channel);
			}
			else
			{
				writer.Write(_channel.GetValueOrDefault());
			}
			// Frequency is written as nullable in every version, so it needs no version branch.
			writer.WriteNullable(_frequency);
			// A presence flag comes before each address. Read only parses an address when the flag
			// is true.
			writer.Write(_ip4Address != null);
			if (_ip4Address != null)
			{
				writer.WriteIPAddress(_ip4Address);
			}
			writer.Write(_ip6Address != null);
			if (_ip6Address != null)
			{
				writer.WriteIPAddress(_ip6Address);
			}
			if (version > 1)
			{
				// Mode and security type are stored as single bytes, so enum values above 255
				// would be truncated.
				writer.WriteNullable(_mode.HasValue ? (byte?)(int)_mode.Value : null);
				writer.WriteNullable(_receivedBytes);
				writer.WriteNullable(_securityType.HasValue ? (byte?)(int)_securityType.Value : null);
				writer.WriteNullable(_transmittedBytes);
			}
			else
			{
				writer.Write(_mode.HasValue ? (byte)_mode : (byte)0);
				writer.Write(_receivedBytes.GetValueOrDefault());
				writer.Write(_securityType.HasValue ? (byte)_securityType : (byte)0);
				writer.Write(_transmittedBytes.GetValueOrDefault());
			}
			// RSSI fields exist in the binary layout only from version 3.
			if (version > 2)
			{
				writer.WriteNullable(_rssi);
				writer.WriteNullable(_rssiMax);
			}
			// End-of-record marker. ReadEndOfRecord in Read expects it after the last field.
			writer.WriteEndOfRecord();
		}

		public override void Read(BinaryReader reader)
		{
			// Reads the base record first, which sets the Version used by the branches below.
			base.Read(reader);
			byte version = Version;
			if (version > 1)
			{
				BinaryFileUtility.ReadNullable(reader, out _connectionDuration);
			}
			else
			{
				// Version 1 always yields a value, so a null written as 0 comes back as 0, not
				// null.
				_connectionDuration = reader.ReadInt32();
			}
			reader.ReadVarString1(ref _macAddress);
			if (version > 1)
			{
				reader.ReadNullable(out _maxReceiveRate);
				reader.ReadNullable(out _maxTransmitRate);
				reader.ReadNullable(out _signalQuality);
				reader.ReadNullable(out _signalStrength);
			}
			else
			{
				_maxReceiveRate = reader.ReadSingle();
				_maxTransmitRate = reader.ReadSingle();
				_signalQuality = reader.ReadSingle();
				_signalStrength = reader.ReadInt32();
			}
			reader.ReadVarString1(ref _ssid);
			_errorCode = reader.ReadInt32();
			if (version > 1)
			{
				reader.ReadNullable(out _channel);
			}
			else
			{
				_channel = reader.ReadByte();
			}
			reader.ReadNullable(out _frequency);
			// When a presence flag is false, the address field is not assigned and keeps whatever
			// it already held.
			if (reader.ReadBoolean())
			{
				reader.ReadIPAddress(ref _ip4Address);
			}
			if (reader.ReadBoolean())
			{
				reader.ReadIPAddress(ref _ip6Address);
			}
			if (version > 1)
			{
				byte? mode;
				reader.ReadNullable(out mode);
				_mode = mode.HasValue ? (AvailableWifiModeType?)mode.Value : null;
				reader.ReadNullable(out _receivedBytes);
				byte? securityType;
				reader.ReadNullable(out securityType);
				_securityType = securityType.HasValue ? (AvailableWifiSecurityType?)securityType.Value : null;
				reader.ReadNullable(out _transmittedBytes);
			}
			else
			{
				// Version 1 stores 0 for a missing mode or security type. Reading casts that back
				// to a non-null enum value 0.
				_mode = (AvailableWifiModeType?)reader.ReadByte();
				_receivedBytes = reader.ReadInt32();
				_securityType = (AvailableWifiSecurityType?)reader.ReadByte();
				_transmittedBytes = reader.ReadInt32();
			}
			// For version 2 and earlier, RSSI fields are left untouched. An object reused for
			// reading keeps its old values.
			if (version > 2)
			{
				reader.ReadNullable(out _rssi);
				reader.ReadNullable(out _rssiMax);
			}
			// Fails if the marker is missing, which catches a mismatch between the layout and the
			// data.
			reader.ReadEndOfRecord();
		}

		/// <summary>
		/// Creates a dictionary, wraps it in the returned JsonObject, and then fills it through the
		/// dictionary Write.
		/// </summary>
		public void Write(out JsonObject writer)
		{
			var objects = new Dictionary<string, JsonObject>();
			writer = new JsonObject(objects);
			Write(objects);
		}

		public void Read(JsonObject reader)
		{
			// Validates the object before its DictionaryObject is read as the field dictionary.
			reader.ValidateDictionary();
			Read(reader.DictionaryObject);
		}

		public override void Write(IDictionary<string, JsonObject> writer)
		{
			// Base entries are written into the same dictionary first, then this record's entries.
			base.Write(writer);
			var serialization = new JsonSerializationBuilder(writer);
			byte version = Version;
			// From version 2, JSON keeps null values and includes RSSI and RSSI max. The binary
			// layout only adds these from version 3.
			if (version > 1)
			{
				serialization
					.AddEntry(JsonKeyConnectionDuration, _connectionDuration)
					.AddEntry(JsonKeyMaxReceiveRate, _maxReceiveRate)
					.AddEntry(JsonKeyMaxTransmitRate, _maxTransmitRate)
					.AddEntry(JsonKeySignalQuality, _signalQuality)
					.AddEntry(JsonKeySignalStrength, _signalStrength)
					.AddEntry(JsonKeyChannel, _channel)
					.AddEntry(JsonKeyMode, _mode.HasValue ? (byte)_mode : default(byte?))
					.AddEntry(JsonKeyReceivedBytes, _receivedBytes)
					.AddEntry(JsonKeySecurityType, _securityType.HasValue ? (byte)_securityType : default(byte?))
					.AddEntry(JsonKeyTransmittedBytes, _transmittedBytes)
					.AddEntry(JsonKeyRssi, _rssi)
					.AddEntry(JsonKeyRssiMax, _rssiMax);
			}
			else
			{
				// Version 1 JSON writes default values instead of nulls and has no RSSI entries.
				serialization
					.AddEntry(JsonKeyConnectionDuration, _connectionDuration.GetValueOrDefault())
					.AddEntry(JsonKeyMaxReceiveRate, _maxReceiveRate.GetValueOrDefault())
					.AddEntry(JsonKeyMaxTransmitRate, _maxTransmitRate.GetValueOrDefault())
					.AddEntry(JsonKeySignalQuality, _signalQuality.GetValueOrDefault())
					.AddEntry(JsonKeySignalStrength, _signalStrength.GetValueOrDefault())
					.AddEntry(JsonKeyChannel, _channel.GetValueOrDefault())
					.AddEntry(JsonKeyMode, _mode.HasValue ? (byte)_mode : default(byte))
					.AddEntry(JsonKeyReceivedBytes, _receivedBytes)
					.AddEntry(JsonKeySecurityType, _securityType.HasValue ? (byte)_securityType : default(byte))
					.AddEntry(JsonKeyTransmittedBytes, _transmittedBytes.GetValueOrDefault());
			}
			// These entries are written the same way in every version.
			serialization
				.AddEntry(JsonKeyMacAddress, _macAddress)
				.AddEntry(JsonKeySsid, _ssid)
				.AddEntry(JsonKeyErrorCode, _errorCode)
				.AddEntry(JsonKeyFrequency, _frequency)
				.AddEntry(JsonKeyIp4Address, _ip4Address)
				.AddEntry(JsonKeyIp6Address, _ip6Address);
		}

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			base.Read(reader);
			byte version = Version;
			// Data read from JSON is never treated as read-from-XML, so Equals compares all fields
			// again.
			IsReadFromXml = false;
			var deserializer = new JsonDeserializer(reader);
			if (version > 1)
			{
				// Nullable getters leave a field null when its key is absent.
				_connectionDuration = deserializer.GetIntNullable(JsonKeyConnectionDuration);
				_maxReceiveRate = deserializer.GetFloatNullable(JsonKeyMaxReceiveRate);
				_maxTransmitRate = deserializer.GetFloatNullable(JsonKeyMaxTransmitRate);
				_signalQuality = deserializer.GetFloatNullable(JsonKeySignalQuality);
				_signalStrength = deserializer.GetIntNullable(JsonKeySignalStrength);
				_channel = deserializer.GetByteNullable(JsonKeyChannel);
				var mode = deserializer.GetByteNullable(JsonKeyMode);
				_mode = mode.HasValue ? (AvailableWifiModeType?)((byte)mode) : null;
				_receivedBytes = deserializer.GetIntNullable(JsonKeyReceivedBytes);
				var securityType = deserializer.GetByteNullable(JsonKeySecurityType);
				_securityType = securityType.HasValue ? (AvailableWifiSecurityType?)((byte)securityType) : null;
				_transmittedBytes = deserializer.GetIntNullable(JsonKeyTransmittedBytes);
				_rssi = deserializer.GetUShortNullable(JsonKeyRssi);
				_rssiMax = deserializer.GetUShortNullable(JsonKeyRssiMax);
			}
			else
			{
				// Version 1 readers fall back to 0, so every numeric field ends up with a value,
				// including mode and security type, which become enum value 0.
				_connectionDuration = deserializer.GetInt(JsonKeyConnectionDuration, 0);
				_maxReceiveRate = deserializer.GetFloat(JsonKeyMaxReceiveRate, 0F);
				_maxTransmitRate = deserializer.GetFloat(JsonKeyMaxTransmitRate, 0F);
				_signalQuality = deserializer.GetFloat(JsonKeySignalQuality, 0F);
				_signalStrength = deserializer.GetInt(JsonKeySignalStrength, 0);
				_channel = deserializer.GetByte(JsonKeyChannel, 0);
				_mode = (AvailableWifiModeType?)deserializer.GetByte(JsonKeyMode, 0);
				_receivedBytes = deserializer.GetInt(JsonKeyReceivedBytes, 0);
				_securityType = (AvailableWifiSecurityType?)deserializer.GetByte(JsonKeySecurityType, 0);
				_transmittedBytes = deserializer.GetInt(JsonKeyTransmittedBytes, 0);
			}
			// MAC address and SSID go through their setters, so they are normalized and
			// length-limited.
			MacAddress = deserializer.GetString(JsonKeyMacAddress);
			Ssid = deserializer.GetString(JsonKeySsid);
			// A missing error code reads as 0.
			_errorCode = deserializer.GetInt(JsonKeyErrorCode, 0);
			_frequency = deserializer.GetFloatNullable(JsonKeyFrequency);
			_ip4Address = deserializer.GetIPAddress(JsonKeyIp4Address);
			_ip6Address = deserializer.GetIPAddress(JsonKeyIp6Address);
		}

		public void Write(TextFile writer)
		{
			// Emits the 19 fields in GetCsvHeader order. Null nullable values become empty fields
			// through Nullable.ToString. Numbers are formatted with the current culture, and mode
			// and security type with their enum names.
			writer.WriteNextField(_errorCode.ToString());
			writer.WriteNextField(_macAddress ?? string.Empty);
			writer.WriteNextField(_ssid ?? string.Empty);
			writer.WriteNextField(_connectionDuration.ToString());
			writer.WriteNextField(_maxReceiveRate.ToString());
			writer.WriteNextField(_maxTransmitRate.ToString());
			writer.WriteNextField(_signalStrength.ToString());
			writer.WriteNextField(_signalQuality.ToString());
			writer.WriteNextField(_rssi.ToString());
			writer.WriteNextField(_rssiMax.ToString());
			writer.WriteNextField(LinkQuality.ToString());
			writer.WriteNextField(_channel.ToString());
			writer.WriteNextField(_frequency.ToString() ?? string.Empty);
			writer.WriteNextField(_ip4Address == null ? string.Empty : _ip4Address.ToString());
			writer.WriteNextField(_ip6Address == null ? string.Empty : _ip6Address.ToString());
			writer.WriteNextField(_mode.ToString());
			writer.WriteNextField(_receivedBytes.ToString());
			writer.WriteNextField(_transmittedBytes.ToString());
			writer.WriteNextField(_securityType.ToString());
		}

		/// <summary>
		/// Opens a table and header row, adds the error-code column, then the columns from
		/// GetMonitorHeaderAdditional. The table is not closed here.
		/// </summary>
		public override string GetMonitorHeader(MonitorFormat format)
		{
			var builder = new HtmlWriter();
			builder
				.Table()
				.Tr()
				.Th("Error<br/>Code")
				.Append(GetMonitorHeaderAdditional(format))
				.TrEnd();
			return builder.ToString();
		}

		public string GetMonitorHeaderAdditional(MonitorFormat format)
		{
			var builder = new HtmlWriter();
			// These 18 headers match, in order, the cells from GetMonitorContentAdditional. Keep
			// them aligned.
			builder
				.Th("Mac<br/>Address")
				.Th("SSID")
				.Th("Connection<br/>Duration")
				.Th("Max<br/>Receive<br/>Rate")
				.Th("Max<br/>Transmit<br/>Rate")
				.Th("Signal<br/>Quality")
				.Th("Signal<br/>Strength")
				.Th(JsonKeyRssi)
				.Th("RSSI-Max")
				.Th("Link<br/>Quality<br/>(RSSI/RSSI-Max)")
				.Th("Channel")
				.Th("Frequency")
				.Th("Ip4<br/>Address")
				.Th("Ip6<br/>Address")
				.Th("Mode")
				.Th("Received<br/>Bytes")
				.Th("Transmitted<br/>Bytes")
				.Th("Security");
			return builder.ToString();
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			var builder = new HtmlWriter();
			builder
				.Tr()
				.Td(HasError ? ((AvailableWifiErrorCode)(byte)_errorCode).ToString() : "&nbsp;")
				.Append(GetMonitorContentAdditional(format))
				.TrEnd();
			return builder.ToString();
		}

		public string GetMonitorContentAdditional(MonitorFormat format)
		{
			var builder = new HtmlWriter();
			// Only the MAC address and SSID, the free-text fields, are HTML-encoded. Null
			// addresses and strings become non-breaking spaces.
			builder
				.Td(_macAddress == null ? "&nbsp;" : WebUtility.HtmlEncode(_macAddress))
				.Td(_ssid == null ? "&nbsp;" : WebUtility.HtmlEncode(_ssid))
				.Td(_connectionDuration.HasValue ? BaseWaterfallMetric.GetTimingString(_connectionDuration.Value, false) ?? "&nbsp;" : "&nbsp;", "right")
				.Td(_maxReceiveRate, "right")
				.Td(_maxTransmitRate, "right")
				.Td(_signalQuality, "right")
				.Td(_signalStrength, "right")
				.Td(_rssi, "right")
				.Td(_rssiMax, "right")
				.Td(LinkQuality, "right")
				.Td(_channel, "right")
				.Td(_frequency.HasValue ? _frequency.Value.ToString() : "&nbsp;", "right")
				.Td(_ip4Address == null ? "&nbsp;" : _ip4Address.ToString(), "right")
				.Td(_ip6Address == null ? "&nbsp;" : _ip6Address.ToString(), "right")
				.Td(_mode, "right")
				.Td(_receivedBytes, "right")
				.Td(_transmittedBytes, "right")
				.Td(_securityType, "right");
			return builder.ToString();
		}

		public bool Equals(WifiData other)
		{
			// other must not be null, because it is dereferenced here. When either record was read
			// from XML, the base comparison, the rates, the signal quality, the frequency and RSSI
			// are all ignored.
			var readXml = _isReadFromXml || other._isReadFromXml;
			// IP addresses are compared by their string forms, and enums as byte values.
			var result = (readXml || base.Equals(other))
				&& _errorCode.Equals(other._errorCode)
				&& ObjectUtility.Equals(_macAddress, other._macAddress)
				&& ObjectUtility.Equals(_ssid, other._ssid)
				&& ObjectUtility.Equals(_connectionDuration, other._connectionDuration)
				&& ObjectUtility.Equals(_signalStrength, other._signalStrength)
				&& ObjectUtility.Equals(_channel, other._channel)
				&& string.Equals(_ip4Address?.ToString(), other._ip4Address?.ToString())
				&& string.Equals(_ip6Address?.ToString(), other._ip6Address?.ToString())
				&& ObjectUtility.Equals((byte?)_mode, (byte?)other._mode)
				&& ObjectUtility.Equals(_receivedBytes, other._receivedBytes)
				&& ObjectUtility.Equals((byte?)_securityType, (byte?)other._securityType)
				&& ObjectUtility.Equals(_transmittedBytes, other._transmittedBytes)
				&& (readXml || (ObjectUtility.Equals(_maxReceiveRate, other._maxReceiveRate)
					&& ObjectUtility.Equals(_maxTransmitRate, other._maxTransmitRate)
					&& ObjectUtility.Equals(_signalQuality, other._signalQuality)
					&& ObjectUtility.Equals(_frequency, other._frequency)));
			// RSSI is compared only when this record's own Version is above 2, regardless of the
			// other record's version.
			if (result && Version > 2)
			{
				result = readXml || (ObjectUtility.Equals(_rssi, other._rssi)
					&& ObjectUtility.Equals(_rssiMax, other._rssiMax));
			}
			return result;
		}

		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Clear runs first, so every field not drawn below stays null.
			Clear();
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_errorCode = RandomizeUtility.RandomInt(parameters, RandomizeErrorCode);
			// From version 2, an error record keeps only its error code, with all measurement
			// fields null. Version 1 records always get full data.
			if (Version > 1 && HasError)
			{
				return;
			}
			// Six random bytes formatted as two hex digits each give a 12-character string such as
			// "0A1B2C3D4E5F". This matches the MacAddress Max of 12, and the setter then
			// normalizes it.
			MacAddress = string.Format(CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}", RandomizeUtility.RandomByte(parameters, RandomizeMacAddress), RandomizeUtility.RandomByte(parameters, RandomizeMacAddress), RandomizeUtility.RandomByte(parameters, RandomizeMacAddress), RandomizeUtility.RandomByte(parameters, RandomizeMacAddress), RandomizeUtility.RandomByte(parameters, RandomizeMacAddress), RandomizeUtility.RandomByte(parameters, RandomizeMacAddress));
			Ssid = RandomizeUtility.RandomString(parameters, RandomizeSsid);
			_connectionDuration = RandomizeUtility.RandomInt(parameters, RandomizeConnectionDuration);
			// Rates are rounded to one decimal place.
			_maxReceiveRate = (float)Math.Round(RandomizeUtility.RandomFloat(parameters, RandomizeMaxReceieveRate), 1);
			_maxTransmitRate = (float)Math.Round(RandomizeUtility.RandomFloat(parameters, RandomizeMaxTransmitRate), 1);
			_signalQuality = RandomizeUtility.RandomFloat(parameters, RandomizeSignalQuality);
			_signalStrength = RandomizeUtility.RandomInt(parameters, RandomizeSignalStrength);
			_channel = RandomizeUtility.RandomByte(parameters, RandomizeChannel);
			if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasFrequency))
			{
				_frequency = (float)Math.Round(RandomizeUtility.RandomFloat(parameters, RandomizeFrequency), 1);
			}
			// A null candidate makes TryParse fail and sets the out field to null.
			IPAddress.TryParse(RandomizeUtility.RandomString(parameters, RandomizeIp4Address), out _ip4Address);
			IPAddress.TryParse(RandomizeUtility.RandomString(parameters, RandomizeIp6Address), out _ip6Address);
			_mode = (AvailableWifiModeType)RandomizeUtility.RandomByte(parameters, RandomizeMode);
			_receivedBytes = RandomizeUtility.RandomInt(parameters, RandomizeReceivedBytes);
			_securityType = (AvailableWifiSecurityType)RandomizeUtility.RandomByte(parameters, RandomizeSecurityType);
			_transmittedBytes = RandomizeUtility.RandomInt(parameters, RandomizeTransmittedBytes);
			// RSSI is generated only for version 3 and above, on a random boolean drawn without
			// the parameters dictionary. RSSI is then drawn in a range from 0 to RSSI max, which
			// keeps LinkQuality meaningful.
			if (Version > 2 && RandomizeHasRssiMax.RandomBoolean())
			{
				_rssiMax = (ushort)RandomizeUtility.RandomByte(parameters, RandomizeRssiMax);
				if (_rssiMax > 0)
				{
					_rssi = (ushort)RandomizeUtility.RandomByte(parameters, new RandomizeParameter("WifiData.RSSI", 0, _rssiMax.Value));
				}
				else
				{
					_rssi = 0;
				}
			}
		}

		/// <summary>
		/// Resets error code to None and all other measurement fields to null. Version and
		/// _isReadFromXml are not changed.
		/// </summary>
		public void Clear()
		{
			_errorCode = (int)AvailableWifiErrorCode.None;
			_macAddress = null;
			_ssid = null;
			_connectionDuration = null;
			_maxReceiveRate = null;
			_maxTransmitRate = null;
			_signalQuality = null;
			_signalStrength = null;
			_rssi = null;
			_rssiMax = null;
			_channel = null;
			_frequency = null;
			_ip4Address = null;
			_ip6Address = null;
			_mode = null;
			_receivedBytes = null;
			_securityType = null;
			_transmittedBytes = null;
		}

		public override void ValidateVersion()
		{
			base.ValidateVersion();
			// Rejects versions newer than CurrentVersionValue after the base class has validated
			// its own version.
			BinaryFileUtility.ValidateVersion(this, "Version", Version, CurrentVersionValue);
		}

		static readonly Regex NonHex = new Regex("[^a-fA-F0-9]+");

		/// <summary>
		/// Merges another record into this one. Error code takes the maximum. MAC address, SSID,
		/// addresses, mode and security type keep the first non-null value, and channel the first
		/// non-zero one. Numeric fields are summed whenever the incoming value exists: 30 plus null
		/// stays 30, and null plus 20 gives 20. Call Average afterwards to turn the sums into
		/// means.
		/// </summary>
		public void Aggregate(WifiData wifi)
		{
			_errorCode = Math.Max(_errorCode, wifi._errorCode);
			_macAddress = _macAddress ?? wifi._macAddress;
			_ssid = _ssid ?? wifi._ssid;
			if (wifi._connectionDuration.HasValue)
			{
				_connectionDuration = _connectionDuration.GetValueOrDefault() + wifi._connectionDuration.GetValueOrDefault();
			}
			if (wifi._maxReceiveRate.HasValue)
			{
				_maxReceiveRate = _maxReceiveRate.GetValueOrDefault() + wifi._maxReceiveRate.GetValueOrDefault();
			}
			if (wifi._maxTransmitRate.HasValue)
			{
				_maxTransmitRate = _maxTransmitRate.GetValueOrDefault() + wifi._maxTransmitRate.GetValueOrDefault();
			}
			if (wifi._signalQuality.HasValue)
			{
				_signalQuality = _signalQuality.GetValueOrDefault() + wifi._signalQuality.GetValueOrDefault();
			}
			if (wifi._signalStrength.HasValue)
			{
				_signalStrength = _signalStrength.GetValueOrDefault() + wifi._signalStrength.GetValueOrDefault();
			}
			if (wifi._rssi.HasValue)
			{
				// The cast to ushort keeps only the low 16 bits. Sums above 65535 wrap unless the
				// code runs in a checked context.
				_rssi = (ushort)(_rssi.GetValueOrDefault() + wifi._rssi.GetValueOrDefault());
			}
			if (wifi._rssiMax.HasValue)
			{
				_rssiMax = (ushort)(_rssiMax.GetValueOrDefault() + wifi._rssiMax.GetValueOrDefault());
			}
			if (wifi._frequency.HasValue)
			{
				_frequency = _frequency.GetValueOrDefault() + wifi._frequency.GetValueOrDefault();
			}
			_channel = !_channel.HasValue || _channel.Value == 0 ? wifi._channel : _channel;
			_ip4Address = _ip4Address ?? wifi._ip4Address;
			_ip6Address = _ip6Address ?? wifi._ip6Address;
			_mode = _mode ?? wifi._mode;
			if (wifi._receivedBytes.HasValue)
			{
				_receivedBytes = _receivedBytes.GetValueOrDefault() + wifi._receivedBytes.GetValueOrDefault();
			}
			_securityType = _securityType ?? wifi._securityType;
			if (wifi._transmittedBytes.HasValue)
			{
				_transmittedBytes = _transmittedBytes.GetValueOrDefault() + wifi._transmittedBytes.GetValueOrDefault();
			}
		}

		/// <summary>
		/// Divides the fields summed by Aggregate by countSum. Received and transmitted bytes,
		/// channel and error code are not divided, so they remain totals or first values. countSum
		/// must be positive. Zero makes the ushort divisions throw.
		/// </summary>
		public void Average(int countSum)
		{
			if (_connectionDuration.HasValue)
			{
				// Rounds with Math.Round's default to-even rule. For example, 5 / 2 = 2.5 becomes
				// 2, and 7 / 2 = 3.5 becomes 4.
				_connectionDuration = (int)Math.Round((double)_connectionDuration.Value/countSum);
			}
			if (_maxReceiveRate.HasValue)
			{
				_maxReceiveRate = _maxReceiveRate.GetValueOrDefault()/countSum;
			}
			if (_maxTransmitRate.HasValue)
			{
				_maxTransmitRate = _maxTransmitRate.GetValueOrDefault()/countSum;
			}
			if (_signalQuality.HasValue)
			{
				_signalQuality = _signalQuality.GetValueOrDefault()/countSum;
			}
			if (_signalStrength.HasValue)
			{
				_signalStrength = (int)Math.Round((double)_signalStrength.Value/countSum);
			}
			if (_rssi.HasValue)
			{
				// Integer division truncates: 7 / 2 gives 3. countSum is cast to ushort, so values
				// above 65535 wrap.
				_rssi = (ushort?)(_rssi.GetValueOrDefault()/(ushort)countSum);
			}
			if (_rssiMax.HasValue)
			{
				_rssiMax = (ushort?)(_rssiMax.GetValueOrDefault()/(ushort)countSum);
			}
			if (_frequency.HasValue)
			{
				_frequency = _frequency.GetValueOrDefault()/countSum;
			}
		}
	}
}
