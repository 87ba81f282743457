/*
 * Holds the result of one NTP probe of a host: address, host name, port, error code, span and
 * timings in milliseconds, and clock offset, delay and dispersion values in seconds. The same
 * fields move through several formats: a versioned binary record written after the base class's
 * part, a twelve-entry positional JSON array, a CSV row matching GetCsvHeader, an HTML monitor
 * header and row, and a one-line ToString summary. Randomize fills an instance with test values
 * drawn from the static RandomizeParameter defaults, which a caller can override by key. The
 * optional timings are layered: DNS time is set only without a DNS failure, and the remaining
 * values only when there is also no timeout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// The binary, JSON and CSV layouts are positional, so adding or reordering a field means
	/// changing each Write together with its matching Read or header in the same order.
	/// </summary>
	[Serializable]
	[DataContract]
	public class NtpData
		: BaseVersionedData, ICloneable, IDiagnosticData, IEquatable<NtpData>,
		IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize, ITextWriter
	{
		#region branded
		#region static fields
		/// <summary>
		/// Returned by CurrentVersion and used as the default version when randomizing.
		/// </summary>
		public const byte CurrentVersionValue = 1;
		public const string ClassName = "NtpData";
		public const string RandomizeVersionKey = ClassName + ".Version";

		/// <summary>
		/// Each key has the form "NtpData.&lt;Field&gt;" and names the entry a caller can put in
		/// the parameters dictionary to override the default below; RandomizeHostKey is also passed
		/// to ConfigParameter.SetMember by the Host setter.
		/// </summary>
		public const string RandomizeAddressKey = ClassName + ".Address";
		public const string RandomizeDnsTimeMSecKey = ClassName + ".DnsTimeMSec";
		public const string RandomizeErrorCodeKey = ClassName + ".ErrorCode";
		public const string RandomizeHostKey = ClassName + ".Host";
		public const string RandomizeLocalClockOffsetSecKey = ClassName + ".LocalClockOffsetSec";
		public const string RandomizePortKey = ClassName + ".Port";
		public const string RandomizeResponseTimeMSecKey = ClassName + ".ResponseTimeMSec";
		public const string RandomizeRootDelaySecKey = ClassName + ".RootDelaySec";
		public const string RandomizeRootDispersionKey = ClassName + ".RootDispersion";
		public const string RandomizeRoundTripDelaySecKey = ClassName + ".RoundTripDelaySec";
		public const string RandomizeSpanMSecKey = ClassName + ".SpanMSec";
		
		static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

		/// <summary>
		/// Candidate address strings; Randomize turns the chosen one into an IPAddress with
		/// IPAddress.TryParse.
		/// </summary>
		static readonly RandomizeParameter RandomizeAddress = new RandomizeParameter(RandomizeAddressKey,
			"192.168.1.1",
			"201.52.138.56",
			"127.0.0.1");

		static readonly RandomizeParameter RandomizeHost = new EnglishStringRandomizeParameter(RandomizeHostKey,
			RandomizeStringCase.LowerCamelCase,
			5, 12);

		static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, 1, 1000);
		/// <summary>
		/// Candidate error codes, given as ints; Randomize reads the choice as a byte and casts it
		/// back to the enum.
		/// </summary>
		static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey,
			(int)AvailableNtpErrorCode.Success,
			(int)AvailableNtpErrorCode.Success,
			(int)AvailableNtpErrorCode.PageContent,
			(int)AvailableNtpErrorCode.Max);

		static readonly RandomizeParameter RandomizeLocalClockOffsetSec = new RandomizeParameter(RandomizeLocalClockOffsetSecKey, -1, 5);
		static readonly RandomizeParameter RandomizePort = new RandomizeParameter(RandomizePortKey, 1024, UInt16.MaxValue);
		static readonly RandomizeParameter RandomizeResponseTimeMSec = new RandomizeParameter(RandomizeResponseTimeMSecKey, 1, 1000);
		static readonly RandomizeParameter RandomizeRootDelaySec = new RandomizeParameter(RandomizeRootDelaySecKey, 1, 5);
		static readonly RandomizeParameter RandomizeRootDispersion = new RandomizeParameter(RandomizeRootDispersionKey, 0, 10);
		static readonly RandomizeParameter RandomizeRoundTripDelaySec = new RandomizeParameter(RandomizeRoundTripDelaySecKey, 1, 5);
		static readonly RandomizeParameter RandomizeSpanMSec = new RandomizeParameter(RandomizeSpanMSecKey, 1, 2000);
		#endregion static fields

		#region static methods
		/// <summary>
		/// Forwards the requested version to RandomizeUtility together with this class's current
		/// version and version key.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
			IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}
		#endregion static methods
		#endregion branded

		#region class methods
		[SuppressMessage("Microsoft.Design", "CA1024")]
		public static string GetCsvHeader()
		{
			// The nine column names follow the same order as the fields written by
			// Write(TextFile), and the header ends with CRLF.
			const string HeaderNames = "host,error,span,dns-time,response-time,local-clock-offset,rot-delay,round-trip-delay,root-dispersion";
			return HeaderNames + "\r\n";
		}
		/// <summary>
		/// The int overloads cast without a range check, so any int that is not the matching enum
		/// value yields false.
		/// </summary>
		public static bool IsErrorDns(int errorCode)
		{ return IsErrorDns((AvailableNtpErrorCode)errorCode); }
		public static bool IsErrorDns(AvailableNtpErrorCode errorCode)
		{
			return errorCode == AvailableNtpErrorCode.Dns;
		}
		public static bool IsErrorConnection(int errorCode)
		{ return IsErrorConnection((AvailableNtpErrorCode)errorCode); }
		public static bool IsErrorConnection(AvailableNtpErrorCode errorCode)
		{
			return errorCode == AvailableNtpErrorCode.Connection;
		}
		public static bool IsErrorTimeout(int errorCode)
		{ return IsErrorTimeout((AvailableNtpErrorCode)errorCode); }
		public static bool IsErrorTimeout(AvailableNtpErrorCode errorCode)
		{
			return errorCode == AvailableNtpErrorCode.Timeout;
		}
		public static bool IsErrorPageContent(int errorCode)
		{ return IsErrorPageContent((AvailableNtpErrorCode)errorCode); }
		public static bool IsErrorPageContent(AvailableNtpErrorCode errorCode)
		{
			return errorCode == AvailableNtpErrorCode.PageContent;
		}
		/// <summary>
		/// The nesting below means response time appears only when DNS time is present, and the
		/// four NTP values only when response time is present as well.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat(CultureInfo.InvariantCulture,
				"host=\"{0}\"",
				HostAddress);
			// A successful probe omits the error entry entirely.
			if (_errorCode != AvailableNtpErrorCode.Success)
			{
				sb.AppendFormat(CultureInfo.InvariantCulture,
					", error={0}",
					_errorCode);
			}

			sb.AppendFormat(", span={0}", BaseWaterfallMetric.GetTimingString(_spanMSec, true));

			if (_dnsTimeMSec.HasValue)
			{
				sb.AppendFormat(CultureInfo.InvariantCulture,
					", dns={0}",
					BaseWaterfallMetric.GetTimingString(_dnsTimeMSec.Value, true));

				if (_responseTimeMSec.HasValue)
				{
					sb.AppendFormat(CultureInfo.InvariantCulture,
						", resp={0}",
						BaseWaterfallMetric.GetTimingString(_responseTimeMSec.Value, true));

					if (_localClockOffsetSec.HasValue)
					{
						sb.AppendFormat(CultureInfo.InvariantCulture,
							", local_clock_offset={0:f3}",
							_localClockOffsetSec.Value);
					}

					if (_rootDelaySec.HasValue)
					{
						sb.AppendFormat(CultureInfo.InvariantCulture,
							", root_delay={0:f3}",
							_rootDelaySec.Value);
					}
					if (_roundTripDelaySec.HasValue)
					{
						sb.AppendFormat(CultureInfo.InvariantCulture,
							", round_trip_delay={0:f3}",
							_roundTripDelaySec.Value);
					}
					if (_rootDispersion.HasValue)
					{
						sb.AppendFormat(CultureInfo.InvariantCulture,
							", root_disp={0:f3}",
							_rootDispersion.Value);
					}
				}
			}

			return sb.ToString();
		}
		#endregion class methods

		#region instance methods
		/// <summary>
		/// Goes through the copy constructor, so the clone gets its own IPAddress instance.
		/// </summary>
		public object Clone()
		{
			return new NtpData(this);
		}
		#endregion instance methods
		
		#region construction
		/// <summary>
		/// Leaves address and host null, port 0, error code Success, span 0 and every optional
		/// timing null.
		/// </summary>
		public NtpData()
		{
		}

		public NtpData(IPAddress address)
			: this(address, AvailableNtpErrorCode.Success)
		{
		}

		/// <summary>
		/// Assigns the field directly, so unlike the ErrorCode setter an undefined code is kept as
		/// given.
		/// </summary>
		public NtpData(IPAddress address,
			AvailableNtpErrorCode errorCode)
		{
			_address = address;
			_errorCode = errorCode;
		}

		/// <summary>
		/// The base part is copied by the base constructor; the address is rebuilt from its bytes
		/// so the copy does not share the IPAddress, while every other field is a value type or a
		/// string.
		/// </summary>
		public NtpData(NtpData copyFrom)
			: base(copyFrom)
		{
			if (null != copyFrom._address)
			{
				_address = new IPAddress(copyFrom._address.GetAddressBytes());
			}

			_errorCode = copyFrom._errorCode;
			_host = copyFrom._host;
			_port = copyFrom._port;

			_dnsTimeMSec = copyFrom._dnsTimeMSec;
			_responseTimeMSec = copyFrom._responseTimeMSec;

			_localClockOffsetSec = copyFrom._localClockOffsetSec;
			_rootDelaySec = copyFrom._rootDelaySec;
			_rootDispersion = copyFrom._rootDispersion;
			_roundTripDelaySec = copyFrom._roundTripDelaySec;

			_spanMSec = copyFrom._spanMSec;
		}

		#endregion construction

		#region properties
		[DataMember]
		public IPAddress Address
		{
			get { return _address; }
			set { _address = value; }
		}
		/// <summary>
		/// The getter returns a new byte array from Address each time, or null when there is no
		/// address.
		/// </summary>
		[DataMember]
		public byte[] AddressBytes
		{
			get { return (null != Address ? Address.GetAddressBytes() : null); }
			set
			{
			}
		}

		[DataMember]
		public int? DnsTimeMSec
		{
			get { return _dnsTimeMSec; }
			set { _dnsTimeMSec = value; }
		}
		/// <summary>
		/// Null stays null; otherwise the value goes through BaseWaterfallMetric.GetNormalizedMSec,
		/// and the CSV writer uses this form.
		/// </summary>
		public int? DnsTimeMSecNormalized
		{
			get
			{
				return _dnsTimeMSec.HasValue
					? BaseWaterfallMetric.GetNormalizedMSec(_dnsTimeMSec.Value)
					: (int?)null;
			}
		}
		[DataMember]
		public AvailableNtpErrorCode ErrorCode
		{
			get { return _errorCode; }
			// Any value not defined in AvailableNtpErrorCode is stored as Max; for example, a cast
			// of 200 that is not defined becomes Max. The binary and JSON Read methods assign the
			// field directly and skip this check.
			set
			{
				if (Enum.IsDefined(typeof(AvailableNtpErrorCode), value))
				{
					_errorCode = value;
				}
				else
				{
					_errorCode = AvailableNtpErrorCode.Max;
				}
			}
		}
		/// <summary>
		/// Each of these four flags compares the stored error code with a single enum value through
		/// the static helpers above.
		/// </summary>
		public bool HasConnectionFailure
		{
			get { return IsErrorConnection(_errorCode); }
		}
		public bool HasDnsFailure
		{
			get { return IsErrorDns(_errorCode); }
		}
		public bool HasPageContentFailure
		{
			get { return IsErrorPageContent(_errorCode); }
		}
		public bool HasTimeoutFailure
		{
			get { return IsErrorTimeout(_errorCode); }
		}

		[DataMember]
		public double? LocalClockOffsetSec
		{
			get { return _localClockOffsetSec; }
			set { _localClockOffsetSec = value; }
		}
		[DataMember]
		[SuppressMessage("Microsoft.Naming", "CA1702")]
		[SuppressMessage("Microsoft.Naming", "CA1704")]
		public int? ResponseTimeMSec
		{
			get { return _responseTimeMSec; }
			set { _responseTimeMSec = value; }
		}
		public int? ResponseTimeMSecNormalized
		{
			get
			{
				return _responseTimeMSec.HasValue
					? BaseWaterfallMetric.GetNormalizedMSec(_responseTimeMSec.Value)
					: (int?)null;
			}
		}
		[DataMember]
		public double? RootDelaySec
		{
			get { return _rootDelaySec; }
			set { _rootDelaySec = value; }
		}
		[DataMember]
		public double? RootDispersion
		{
			get { return _rootDispersion; }
			set { _rootDispersion = value; }
		}
		[DataMember]
		public double? RoundTripDelaySec
		{
			get { return _roundTripDelaySec; }
			set { _roundTripDelaySec = value; }
		}

		[DataMember]
		public string Host
		{
			get { return _host; }
			set
			{
				// Goes through ConfigParameter.SetMember with a length limit of 255 and the
				// passive XML identifier option; JSON Read and Randomize use this setter, while
				// binary Read and the copy constructor write _host directly.
				ConfigParameter.SetMember(ref _host, value, 255,
					RandomizeHostKey, ConfigParameter.SetMemberOptions.ValidateIdentifierPassiveXml);
			}
		}
		public String HostAddress
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				if (null != _host)
				{
					if ((null != _address) && !_address.ToString().Equals(_host))
					{
						sb.AppendFormat(CultureInfo.InvariantCulture,
							"{0}:{1} [{2}]", _host, _port, _address.ToString());
					}
					else
					{
						sb.AppendFormat(CultureInfo.InvariantCulture,
							"{0}:{1}", _host, _port);
					}
				}
				else if (null != _address)
				{
					sb.AppendFormat(CultureInfo.InvariantCulture,
						"{0}:{1}", _address, _port);
				}

				return (0 < sb.Length) ? sb.ToString() : null;
			}
		}

		[DataMember]
		public ushort Port
		{
			get { return _port; }
			set { _port = value; }
		}
		/// <summary>
		/// The copy constructor does not copy this value, no Write method writes it and Equals does
		/// not compare it.
		/// </summary>
		public string ServerData { get; set; }
		public override byte CurrentVersion
		{
			get { return CurrentVersionValue; }
		}
		/// <summary>
		/// True for every code other than Success, including Max.
		/// </summary>
		public bool HasError
		{
			get { return (AvailableNtpErrorCode.Success != _errorCode); }
		}
		/// <summary>
		/// Sets the capacity of the JSON list and the second size check in Read(JsonObject); it is
		/// virtual, so a derived class can report a larger array.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1704")]
		public virtual int JsonSize
		{
			get { return JsonSizeV1; }
		}
		/// <summary>
		/// Not nullable, unlike the timings, and reset to 0 by Clear.
		/// </summary>
		[DataMember]
		public int SpanMSec
		{
			get { return _spanMSec; }
			set { _spanMSec = value; }
		}
		#endregion properties

		#region IO
		// Flat file
		public override void Write(BinaryWriter writer)
		{
			// The base record is written first; Read must consume it first and then read the
			// fields below in exactly this order.
			base.Write(writer);

			// The address goes out as length-prefixed bytes, with null written when there is no
			// address.
			BinaryFileUtility.WriteVarBinary1(writer,
				(null != _address ? _address.GetAddressBytes() : null),
				null);
			BinaryFileUtility.WriteVarString1(writer, _host);
			writer.Write(_port);
			// The error code is stored in one byte, so only enum values from 0 to 255 round-trip.
			writer.Write((byte)_errorCode);

			writer.Write(_spanMSec);
			// The six optional values use the nullable helper in the same order that Read expects.
			BinaryFileUtility.WriteNullable(writer, _dnsTimeMSec);
			BinaryFileUtility.WriteNullable(writer, _responseTimeMSec);
			BinaryFileUtility.WriteNullable(writer, _localClockOffsetSec);
			BinaryFileUtility.WriteNullable(writer, _rootDelaySec);
			BinaryFileUtility.WriteNullable(writer, _roundTripDelaySec);
			BinaryFileUtility.WriteNullable(writer, _rootDispersion);
			// Closes the record; ReadEndOfRecord consumes this marker.
			BinaryFileUtility.WriteEndOfRecord(writer);
		}
		public override void Read(BinaryReader reader)
		{
			// Reads the base part first, mirroring Write.
			base.Read(reader);

			byte[] addressArray = null;
			BinaryFileUtility.ReadVarBinary1(reader, ref addressArray, true);
			// No stored bytes gives a null address; otherwise an IPAddress is built from the raw
			// bytes.
			_address = (null != addressArray) ? new IPAddress(addressArray) : null;

			BinaryFileUtility.ReadVarString1(reader, ref _host);
			_port = reader.ReadUInt16();
			// The byte is cast straight to the enum without the Enum.IsDefined check that the
			// ErrorCode setter applies.
			_errorCode = (AvailableNtpErrorCode)reader.ReadByte();

			_spanMSec = reader.ReadInt32();
			BinaryFileUtility.ReadNullable(reader, out _dnsTimeMSec);
			BinaryFileUtility.ReadNullable(reader, out _responseTimeMSec);
			BinaryFileUtility.ReadNullable(reader, out _localClockOffsetSec);
			BinaryFileUtility.ReadNullable(reader, out _rootDelaySec);
			BinaryFileUtility.ReadNullable(reader, out _roundTripDelaySec);
			BinaryFileUtility.ReadNullable(reader, out _rootDispersion);
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		// JSON
		public void Write(out JsonObject writer)
		{
			// The twelve entries are version, address, host, port, error, span, DNS time, response
			// time, local clock offset, root delay, round-trip delay and root dispersion, and Read
			// indexes them in this order.
			List<JsonObject> list = new List<JsonObject>(JsonSize);
			list.Add(new JsonObject((long)Version));

			// The address is stored as a hex string of its bytes, so an IPv4 address's four bytes
			// become eight hex characters; no address becomes JSON null.
			list.Add((null != _address)
				? new JsonObject(StringUtility.ConvertByteArrayToHexString(_address.GetAddressBytes()))
				: JsonObject.Null);
			list.Add(new JsonObject(_host));
			list.Add(new JsonObject((long)_port));
			// The enum goes through uint to long; Read narrows it back through byte.
			list.Add(new JsonObject((long)(uint)_errorCode));

			list.Add(new JsonObject((long)_spanMSec));
			list.Add(_dnsTimeMSec.HasValue ? new JsonObject((long)_dnsTimeMSec.Value) : JsonObject.Null);
			list.Add(_responseTimeMSec.HasValue ? new JsonObject((long)_responseTimeMSec.Value) : JsonObject.Null);
			list.Add(_localClockOffsetSec.HasValue ? new JsonObject(_localClockOffsetSec.Value) : JsonObject.Null);
			list.Add(_rootDelaySec.HasValue ? new JsonObject(_rootDelaySec.Value) : JsonObject.Null);
			list.Add(_roundTripDelaySec.HasValue ? new JsonObject(_roundTripDelaySec.Value) : JsonObject.Null);
			list.Add(_rootDispersion.HasValue ? new JsonObject(_rootDispersion.Value) : JsonObject.Null);

			writer = new JsonObject(list);
		}

		// allow size of older version + size check
		const int JsonSizeV1 = 12;
		public void Read(JsonObject reader)
		{
			// Checks the array against the version-1 size before the version entry is read, then
			// checks again against JsonSize, which a derived class may enlarge.
			reader.ValidateArray(JsonSizeV1);
			IList<JsonObject> list = reader.ArrayObject;
			int i = 0;

			Version = (byte)list[i++].IntegerObject;

			reader.ValidateArray(JsonSize);
			string addressString = list[i++].StringObject;
			// A null or empty string leaves no address; otherwise the hex text is decoded back
			// into address bytes.
			_address = (null != addressString && 0 < addressString.Length)
				? new IPAddress(StringUtility.ConvertHexStringToByteArray(addressString))
				: null;
			// Uses the Host setter, so the same length and identifier validation applies as for a
			// direct assignment.
			Host = list[i++].StringObject;
			_port = (ushort)list[i++].IntegerObject;
			// The integer is narrowed to a byte before the enum cast, so in an unchecked context
			// only the low eight bits survive; for example, 258 becomes 2.
			_errorCode = (AvailableNtpErrorCode)(byte)list[i++].IntegerObject;

			_spanMSec = (int)list[i++].IntegerObject;
			// Each optional entry maps JSON null to null and any other value to its integer or
			// floating-point value.
			JsonObject tempObject = list[i++]; _dnsTimeMSec = tempObject.IsNull ? (int?)null : (int)tempObject.IntegerObject;
			tempObject = list[i++]; _responseTimeMSec = tempObject.IsNull ? (int?)null : (int)tempObject.IntegerObject;
			tempObject = list[i++]; _localClockOffsetSec = tempObject.IsNull ? (double?)null : tempObject.FloatObject;
			tempObject = list[i++]; _rootDelaySec = tempObject.IsNull ? (double?)null : tempObject.FloatObject;
			tempObject = list[i++]; _roundTripDelaySec = tempObject.IsNull ? (double?)null : tempObject.FloatObject;
			tempObject = list[i++]; _rootDispersion = tempObject.IsNull ? (double?)null : tempObject.FloatObject;
		}

		// CSV log
		public void Write(TextFile writer)
		{
			// A missing host and address are written as "NA" so the host column is never empty.
			writer.WriteNextField(HostAddress ?? "NA");
			writer.WriteNextField(_errorCode.ToString());

			writer.WriteNextField(_spanMSec.ToString());
			// Absent DNS and response times become empty fields, and present ones are written in
			// normalized form.
			writer.WriteNextField((_dnsTimeMSec != null)
				? DnsTimeMSecNormalized.GetValueOrDefault().ToString(CultureInfo.InvariantCulture)
				: string.Empty);
			writer.WriteNextField((_responseTimeMSec != null)
				? ResponseTimeMSecNormalized.GetValueOrDefault().ToString(CultureInfo.InvariantCulture)
				: string.Empty);
			// Seconds values are written with three decimals, so 0.12345 becomes "0.123".
			writer.WriteNextField(_localClockOffsetSec.HasValue ? _localClockOffsetSec.Value.ToString("f3") : string.Empty);
			writer.WriteNextField(_rootDelaySec.HasValue ? _rootDelaySec.Value.ToString("f3") : string.Empty);
			writer.WriteNextField(_roundTripDelaySec.HasValue ? _roundTripDelaySec.Value.ToString("f3") : string.Empty);
			// The extra true argument is passed only for the last of the nine fields.
			writer.WriteNextField(_rootDispersion.HasValue ? _rootDispersion.Value.ToString("f3") : string.Empty, true);
		}

		public override string GetMonitorHeader(MonitorFormat format)
		{
			// Returns a table start and one header row whose nine columns match the cells written
			// by GetMonitorContent; the format argument is not used.
			HtmlWriter writer = new HtmlWriter();
			writer.Table()
			  .Tr()
				.Th("Host")
				.Th("Error<br/>Code")
				.Th("Span (msec)")
				.Th("DNS<br/>Time (msec)")
				.Th("Response<br/>Time (msec)")
				.Th("Local-Clock-Offset (sec)")
				.Th("Root-Delay (sec)")
				.Th("Round-Trip-Delay (sec)")
				.Th("Root-Dispersion")
			  .TrEnd();

			return writer.ToString();
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			// Absent values become &nbsp; so the row keeps nine cells, and the seconds values use
			// six decimals here instead of the three used by CSV and ToString.
			writer.Tr()
			  .Td(HtmlUtility.Nobr(HostAddress))
			  .Td(HasError ? _errorCode.ToString() : "&nbsp;")
			  .Td(_spanMSec)
			  .Td(_dnsTimeMSec.HasValue ? BaseWaterfallMetric.GetTimingString(_dnsTimeMSec.Value, false, false) : "&nbsp;", "right")
			  .Td(_responseTimeMSec.HasValue ? BaseWaterfallMetric.GetTimingString(_responseTimeMSec.Value, false, false) : "&nbsp;", "right")

			  .Td(_localClockOffsetSec.HasValue ? _localClockOffsetSec.Value.ToString("f6") : "&nbsp;", "right")
			  .Td(_rootDelaySec.HasValue ? _rootDelaySec.Value.ToString("f6") : "&nbsp;", "right")
			  .Td(_roundTripDelaySec.HasValue ? _roundTripDelaySec.Value.ToString("f6") : "&nbsp;", "right")
			  .Td(_rootDispersion.HasValue ? _rootDispersion.Value.ToString("f6") : "&nbsp;", "right")
			.TrEnd();

			return writer.ToString();
		}
		#endregion IO

		#region IEquatable
		public bool Equals(NtpData other)
		{
			// Addresses are compared by their text, with a missing address treated as an empty
			// string; the nullable values are compared through ObjectUtility.Equals.
			return base.Equals(other)
				&& string.Equals(_address != null ? _address.ToString() : string.Empty,
					other._address != null ? other._address.ToString() : string.Empty)
				&& string.Equals(_host, other._host)
				&& _port.Equals(other._port)
				&& _errorCode.Equals(other._errorCode)
				&& _spanMSec.Equals(other._spanMSec)
				&& ObjectUtility.Equals(_dnsTimeMSec, other._dnsTimeMSec)
				&& ObjectUtility.Equals(_responseTimeMSec, other._responseTimeMSec)
				&& ObjectUtility.Equals(_localClockOffsetSec, other._localClockOffsetSec)
				&& ObjectUtility.Equals(_rootDelaySec, other._rootDelaySec)
				&& ObjectUtility.Equals(_roundTripDelaySec, other._roundTripDelaySec)
				&& ObjectUtility.Equals(_rootDispersion, other._rootDispersion);
		}
		#endregion IEquatable

		#region IRandomize
		[SuppressMessage("Microsoft.Usage", "CA1806")]
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Clearing first ensures that values skipped by the failure branches below stay null
			// rather than keeping earlier data.
			Clear();

			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			// When the chosen string does not parse, TryParse sets the address to null.
			IPAddress.TryParse(RandomizeUtility.RandomString(parameters, RandomizeAddress), out _address);
			Host = string.Format(CultureInfo.InvariantCulture, "www.{0}.com",
				RandomizeUtility.RandomString(parameters, RandomizeHost));

			_port = RandomizeUtility.RandomByte(parameters, RandomizePort);
			// A Dns code leaves every timing null and a Timeout code sets only DNS time, matching
			// the layering that ToString expects.
			_errorCode = (AvailableNtpErrorCode)RandomizeUtility.RandomByte(parameters, RandomizeErrorCode);

			_spanMSec = RandomizeUtility.RandomInt(parameters, RandomizeSpanMSec);

			// timings
			if (!HasDnsFailure)
			{
				_dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
				if (!HasTimeoutFailure)
				{
					_responseTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeResponseTimeMSec);
					_localClockOffsetSec = RandomizeUtility.RandomDouble(parameters, RandomizeLocalClockOffsetSec);
					_rootDelaySec = RandomizeUtility.RandomDouble(parameters, RandomizeRootDelaySec);
					_roundTripDelaySec = RandomizeUtility.RandomDouble(parameters, RandomizeRoundTripDelaySec);
					_rootDispersion = RandomizeUtility.RandomDouble(parameters, RandomizeRootDispersion);
				}
			}
		}
		public void Clear()
		{
			// Returns the fields this class owns to the same state as the default constructor;
			// Version and ServerData are not touched.
			_address = null;
			_host = null;
			_port = 0;
			_errorCode = AvailableNtpErrorCode.Success;

			_spanMSec = 0;
			_dnsTimeMSec = null;
			_responseTimeMSec = null;
			_localClockOffsetSec = null;
			_rootDelaySec = null;
			_roundTripDelaySec = null;
			_rootDispersion = null;
		}
		#endregion IRandomize

		#region members
		AvailableNtpErrorCode _errorCode;
		double? _localClockOffsetSec;
		double? _rootDelaySec;
		double? _rootDispersion;
		double? _roundTripDelaySec;
		int? _dnsTimeMSec;
		int? _responseTimeMSec;
		int _spanMSec;
		IPAddress _address;
		string _host;
		ushort _port;
		#endregion members
	}
}
