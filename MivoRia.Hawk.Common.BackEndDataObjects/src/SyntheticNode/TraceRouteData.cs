/*
 * Holds one traceroute result and converts it to and from several formats. The result covers the
 * target address and host, timestamp, duration, error code, TCP, ECN and DSCP measurements, an
 * optional destination ping and up to 128 per-hop PingData records. The binary and positional
 * JSON-array forms are versioned: every field past the first seven is written and read only above
 * a given Version, so each writer and its reader must walk the same nested version checks in the
 * same order. The keyed dictionary, cased-key and XML forms let any field be absent; their readers
 * either call Clear first or set every field from a value or a default. Further helpers fill ASN,
 * geo and router data into the hops, classify error codes, expand text macros and build random
 * instances whose fields follow the randomized version.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// CPDataContract(48) sits beside DataContract, and the CPMember ordinals on the properties
	/// below equal the ByteKey constants declared further down.
	/// </summary>
	[Serializable]
	[CPDataContract(48)]
	[DataContract]
	public class TraceRouteData : BaseVersionedData, IAddressHostProperties, ICloneable, IComparable<TraceRouteData>, IDiagnosticData, IEquatable<TraceRouteData>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize
	{
		/// <summary>
		/// Reason stored with a result and serialized as a single byte in the binary, JSON and XML
		/// forms, so values must stay within 0 to 255. The later members are aliases that share the
		/// values of the first six, so ToString on a shared value may return either name.
		/// </summary>
		public enum TraceRouteFallbackReason
		{
			None,
			SackNotPermitted,
			MalformedSackOption,
			UnexpectedIntervalOverlap,
			CannotCompleteHandshake,
			MissingSackOption,
			/// <summary>
			/// Unknown is 255, the top of the byte range, which leaves the values 6 to 254 unnamed.
			/// </summary>
			Unknown = 255,
			// names the node's traceroute result converters use for the same reasons
			CannotCompleteInitialTcpHandshakeCode = CannotCompleteHandshake,
			MalformedSackOptionCode = MalformedSackOption,
			MissingSackOptionCode = MissingSackOption,
			TcpSackNotPermittedCode = SackNotPermitted,
			UnexpectedOverlapOfSackIntervalsCode = UnexpectedIntervalOverlap,
			UnknownCode = Unknown,
			TcpHandshakeError = CannotCompleteHandshake,
			OverlapOfSackIntervals = UnexpectedIntervalOverlap
		}

		/// <summary>
		/// Bit set kept in Flags. From version 6 the whole set is written as one byte, while
		/// versions 2 to 5 carry only IsFromDebugOnFailure as a boolean. The three boolean
		/// properties further down read and write single bits through HasFlags and SetFlags.
		/// </summary>
		[Flags]
		public enum TraceRouteFlags
		{
			None = 0,
			IsFromDebugOnFailure = 1,
			IsSackUsed = 2,
			IsMtuReliable = 4
		}

		/// <summary>
		/// Highest format version. It must agree with CurrentVersion, RandomizeVersion and the
		/// literal 11 passed to GetVersionParameters and ReadWithKeyCasing. Raising it means adding
		/// one more nested version branch to every versioned Write, Read and Randomize.
		/// </summary>
		public const byte CurrentVersionValue = 11;

		public const string ClassName = "TraceRouteData";

		/// <summary>
		/// Each key string equals the name given to the matching RandomizeParameter field further
		/// down.
		/// </summary>
		public const string RandomizeVersionKey = "TraceRouteData.Version";

		public const string RandomizeCountPacketsSentDestinationPingKey = "TraceRouteData.CountPacketsSentDestinationPing";

		public const string RandomizeCountPacketsSentSuccessDestinationPingKey = "TraceRouteData.CountPacketsSentSuccessDestinationPing";

		public const string RandomizeCountPingReplyDataKey = "TraceRouteData.CountPingReplyData";

		public const string RandomizeDscpValueKey = "TraceRouteData.DscpValue";

		public const string RandomizeEcnValueKey = "TraceRouteData.EcnValue";

		public const string RandomizeErrorCodeKey = "TraceRouteData.ErrorCode";

		public const string RandomizeFallbackReasonKey = "TraceRouteData.FallbackReason";

		public const string RandomizeHasDscpValueKey = "TraceRouteData.HasDscpValue";

		public const string RandomizeHasEcnValueKey = "TraceRouteData.HasEcnValue";

		public const string RandomizeHostKey = "TraceRouteData.Host";

		public const string RandomizeIsFromDebugOnFailureKey = "TraceRouteData.IsFromDebugOnFailure";

		public const string RandomizeIsMtuReliableKey = "TraceRouteData.IsMtuReliable";

		public const string RandomizeIsSackUsedKey = "TraceRouteData.IsSackUsed";

		public const string RandomizeJitterKey = "TraceRouteData.Jitter";

		public const string RandomizeJitterHasValueKey = "TraceRouteData.JitterHasValue";

		public const string RandomizeMaxSegmentSizeKey = "TraceRouteData.MaxSegmentSize";

		public const string RandomizeMaxSegmentSizeHasValueKey = "TraceRouteData.MaxSegmentSizeHasValue";

		public const string RandomizePathMtuKey = "TraceRouteData.PathMtu";

		public const string RandomizePathMtuHasValueKey = "TraceRouteData.PathMtuHasValue";

		public const string RandomizeSpanKey = "TraceRouteData.Span";

		public const string RandomizeTimestampUtcKey = "TraceRouteData.TimestampUtc";

		public const string RandomizeTraceRouteTypeKey = "TraceRouteData.TraceRouteType";

		public const string RandomizeTransportLayerEcnKey = "TraceRouteData.TransportLayerEcn";

		public const string RandomizeWindowScaleKey = "TraceRouteData.WindowScale";

		public const string RandomizeWindowScaleHasValueKey = "TraceRouteData.WindowScaleHasValue";

		public const string RandomizeHasDestinationPingKey = "TraceRouteData.HasDestinationPing";

		/// <summary>
		/// Hop cap. The ListPingReplyData setter, Add, Read(JsonObject) and the keyed and XML
		/// readers stop at 128, but they write it as the literal 128, so changing the cap means
		/// changing each of those places.
		/// </summary>
		public const int MaxPingReplies = 128;

		/// <summary>
		/// Expected element counts of the positional JSON array for each version, repeated as
		/// literals in JsonSize. For version 11 there are seven base elements, then flags,
		/// SpanMSec, trace-route type, a SACK slot, MaxSegmentSize, PathMtu, WindowScale,
		/// destination ping, fallback reason, DSCP, ECN and transport ECN, giving 19. Version 7 has
		/// 14 because it drops the jitter slot that versions 5 and 6 carry and has no destination
		/// ping yet.
		/// </summary>
		private const int JsonSizeV1 = 7;

		private const int JsonSizeV2 = 8;

		private const int JsonSizeV3 = 9;

		private const int JsonSizeV4 = 10;

		private const int JsonSizeV5 = 15;

		private const int JsonSizeV7 = 14;

		private const int JsonSizeV8 = 15;

		private const int JsonSizeV9 = 16;

		private const int JsonSizeV10 = 18;

		private const int JsonSizeV11 = 19;

		/// <summary>
		/// Long key names used by WriteDictionary, ReadDictionary and the XML methods. The Abbr
		/// constants are the short keys given to GetJsonKey in the cased-key methods and in the
		/// CPMember JsonKey values.
		/// </summary>
		private const string JsonSubKeyErrorCode = "ErrorCode";

		private const string JsonKeyErrorCodeAbbr = "E";

		private const string JsonSubKeyFallbackReason = "FallbackReason";

		private const string JsonKeyFallbackReasonAbbr = "FR";

		/// <summary>
		/// The stored key for IsFromDebugOnFailure is FromDebugPrimaryHost, so renaming the
		/// property must leave this string unchanged.
		/// </summary>
		private const string JsonSubKeyIsFromDebugOnFailure = "FromDebugPrimaryHost";

		private const string JsonKeyIsFromDebugOnFailureAbbr = "FDPH";

		private const string JsonSubKeyIsSackUsed = "IsSackUsed";

		private const string JsonKeyIsMtuReliableAbbr = "IMR";

		private const string JsonSubKeyIsMtuReliable = "IsMtuReliable";

		private const string JsonKeyIsSackUsedAbbr = "SU";

		private const string JsonSubKeyTimestampUtc = "Timestamp";

		private const string JsonKeyTimestampUtcAbbr = "T";

		private const string JsonSubKeyAddress = "Address";

		private const string JsonKeyAddressAbbr = "AD";

		private const string JsonSubKeyHops = "Hops";

		private const string JsonKeyHopsAbbr = "HPS";

		private const string JsonSubKeyHop = "Hop";

		private const string JsonSubKeyHost = "Host";

		private const string JsonKeyHostAbbr = "H";

		private const string JsonSubKeyJitter = "Jitter";

		private const string JsonSubKeyMaxSegmentSize = "MaxSegmentSize";

		private const string JsonKeyMaxSegmentSizeAbbr = "MS";

		private const string JsonSubKeyPathMtu = "PathMtu";

		private const string JsonKeyPathMtuAbbr = "PM";

		private const string JsonSubKeySpanMSec = "Duration";

		private const string JsonKeySpanMSecAbbr = "D";

		private const string JsonKeyTraceRouteTypeAbbr = "TRT";

		private const string JsonSubKeyWindowScale = "WindowScale";

		private const string JsonKeyWindowScaleAbbr = "WS";

		private const string JsonSubKeyDestinationPing = "DestinationPing";

		private const string JsonKeyDestinationPingAbbr = "DP";

		private const string JsonKeyFlagsAbbr = "F";

		private const string JsonKeyDscpAbbr = "DSCP";

		private const string JsonSubKeyDscp = "Dscp";

		private const string JsonKeyEcnAbbr = "ECN";

		private const string JsonSubKeyEcn = "Ecn";

		private const string JsonKeyTransportLayerEcnAbbr = "TE";

		private const string JsonSubKeyTransportLayerEcn = "TransportLayerEcn";

		/// <summary>
		/// Version used by Randomize; only 11 is listed.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter("TraceRouteData.Version", new long[1] { 11L });

		private static readonly RandomizeParameter RandomizeCountPacketsSentDestinationPing = new RandomizeParameter("TraceRouteData.CountPacketsSentDestinationPing", new long[1] { 20L });

		/// <summary>
		/// Received-packet counts for the random destination ping, paired with the single sent
		/// count of 20 above. Every listed value is at most 20.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountPacketsSentSuccessDestinationPing = new RandomizeParameter("TraceRouteData.CountPacketsSentSuccessDestinationPing", new long[16]
		{
			20L, 20L, 20L, 19L, 19L, 18L, 17L, 16L, 15L, 14L,
			13L, 12L, 11L, 10L, 5L, 0L
		});

		/// <summary>
		/// Bounds of 5 and 15 for the number of hops Randomize generates.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountPingReplyData = new RandomizeParameter("TraceRouteData.CountPingReplyData", 5L, 15L);

		private static readonly RandomizeParameter RandomizeDscpValue = new RandomizeParameter("TraceRouteData.DscpValue", 0L, 56L);

		private static readonly RandomizeParameter RandomizeEcnValue = new RandomizeParameter("TraceRouteData.EcnValue", 0L, 3L);

		private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter("TraceRouteData.ErrorCode", new long[3] { 0L, 1L, 2L });

		/// <summary>
		/// Fallback reasons offered to Randomize. None fills six of the twelve entries, and the
		/// rest are each named reason once plus Unknown (255).
		/// </summary>
		private static readonly RandomizeParameter RandomizeFallbackReason = new RandomizeParameter("TraceRouteData.FallbackReason", new long[12]
		{
			0L, 0L, 0L, 0L, 0L, 0L, 1L, 2L, 3L, 4L,
			5L, 255L
		});

		private static readonly RandomizeParameter RandomizeHasDscpValue = new BooleanRandomizeParameter("TraceRouteData.HasDscpValue");

		private static readonly RandomizeParameter RandomizeHasEcnValue = new BooleanRandomizeParameter("TraceRouteData.HasEcnValue");

		private static readonly RandomizeParameter RandomizeHost = new EnglishStringRandomizeParameter("TraceRouteData.Host", 8, 16);

		private static readonly RandomizeParameter RandomizeIsFromDebugOnFailure = new BooleanRandomizeParameter("TraceRouteData.IsFromDebugOnFailure");

		private static readonly RandomizeParameter RandomizeIsMtuReliable = new BooleanRandomizeParameter("TraceRouteData.IsMtuReliable", 50);

		private static readonly RandomizeParameter RandomizeIsSackUsed = new BooleanRandomizeParameter("TraceRouteData.IsSackUsed", 25);

		private static readonly RandomizeParameter RandomizeJitter = new RandomizeParameter("TraceRouteData.Jitter", 0L, 30000L);

		private static readonly RandomizeParameter RandomizeJitterHasValue = new BooleanRandomizeParameter("TraceRouteData.JitterHasValue", 80);

		private static readonly RandomizeParameter RandomizeMaxSegmentSize = new RandomizeParameter("TraceRouteData.MaxSegmentSize", 0L, 10000L);

		private static readonly RandomizeParameter RandomizeMaxSegmentSizeHasValue = new BooleanRandomizeParameter("TraceRouteData.MaxSegmentSizeHasValue", 80);

		private static readonly RandomizeParameter RandomizePathMtu = new RandomizeParameter("TraceRouteData.PathMtu", 0L, 10000L);

		private static readonly RandomizeParameter RandomizePathMtuHasValue = new BooleanRandomizeParameter("TraceRouteData.PathMtuHasValue", 80);

		private static readonly RandomizeParameter RandomizeSpan = new RandomizeParameter("TraceRouteData.Span", 0L, 30000L);

		private static readonly RandomizeParameter RandomizeTimestampUtc = new RandomizeParameter("TraceRouteData.TimestampUtc", 0L, 100L);

		/// <summary>
		/// Trace-route type candidates, with zero listed five times among eight entries. Each
		/// value, zero included, goes through the TraceRouteType setter, which keeps it only if
		/// SyntheticUtility accepts it.
		/// </summary>
		private static readonly RandomizeParameter RandomizeTraceRouteType = new RandomizeParameter("TraceRouteData.TraceRouteType", new long[8] { 0L, 0L, 0L, 0L, 0L, 9L, 14L, 29L });

		private static readonly RandomizeParameter RandomizeTransportLayerEcn = new RandomizeParameter("TraceRouteData.TransportLayerEcn", 0L, 8L);

		private static readonly RandomizeParameter RandomizeWindowScale = new RandomizeParameter("TraceRouteData.WindowScale", 0L, 255L);

		private static readonly RandomizeParameter RandomizeWindowScaleHasValue = new BooleanRandomizeParameter("TraceRouteData.WindowScaleHasValue", 80);

		private static readonly RandomizeParameter RandomizeHasDestinationPing = new BooleanRandomizeParameter("TraceRouteData.HasDestinationPing", 80);

		/// <summary>
		/// Field ids 1 to 16, equal to the CPMember ordinals on the matching properties.
		/// </summary>
		private const byte ByteKeyErrorCode = 1;

		private const byte ByteKeyTimestampUtc = 2;

		private const byte ByteKeyAddress = 3;

		private const byte ByteKeyHops = 4;

		private const byte ByteKeyHost = 5;

		private const byte ByteKeyMaxSegmentSize = 6;

		private const byte ByteKeyPathMtu = 7;

		private const byte ByteKeySpanMSec = 8;

		private const byte ByteKeyTraceRouteType = 9;

		private const byte ByteKeyWindowScale = 10;

		private const byte ByteKeyDestinationPing = 11;

		private const byte ByteKeyFlags = 12;

		private const byte ByteKeyFallbackReason = 13;

		private const byte ByteKeyDscp = 14;

		private const byte ByteKeyEcn = 15;

		private const byte ByteKeyTransportLayerEcn = 16;

		/// <summary>
		/// Used to clamp CountHops into a byte; Host's setter and its CPMember attribute pass the
		/// same 255 as literals.
		/// </summary>
		private const int HostMaxLength = 255;

		/// <summary>
		/// Hop records in path order; 30 is only the initial capacity. The ListPingReplyData setter
		/// and the JSON readers can replace this list instance, so code holding the old list will
		/// not see later hops.
		/// </summary>
		private List<PingData> _listPingReplyData = new List<PingData>(30);

		/// <summary>
		/// Null means no type. Only the TraceRouteType setter filters values through
		/// SyntheticUtility; the binary and cased-key readers assign this field directly.
		/// </summary>
		private AvailableMonitorType? _traceRouteType;

		private AvailableTraceRouteErrorCode _errorCode;

		private DateTime _timestampUtc;

		private TimeSpan _span = TimeSpan.Zero;

		private IPAddress _address;

		private PingData _destinationPing;

		private string _host;

		/// <summary>
		/// Set true by Read(BinaryReader) and false by every other reader. Equals compares base
		/// data, Span and trace-route type only when either side came from the binary reader.
		/// </summary>
		private bool _isReadFromBinary;

		[CPMember(3, JsonKey = "AD")]
		[DataMember]
		public IPAddress Address
		{
			get
			{
				return _address;
			}
			set
			{
				_address = value;
			}
		}

		/// <summary>
		/// Value-type copy of Address, built on each get; null when there is no address.
		/// </summary>
		public IPAddressStruct? AddressStruct
		{
			get
			{
				if (_address != null)
				{
					return new IPAddressStruct(_address);
				}
				return null;
			}
		}

		/// <summary>
		/// The getter returns a fresh byte array of Address, or null. The setter discards its
		/// value, so deserializing this member changes nothing.
		/// </summary>
		[DataMember]
		public byte[] AddressBytes
		{
			get
			{
				return Address?.GetAddressBytes();
			}
			set
			{
			}
		}

		/// <summary>
		/// Hop count clamped to 255 so it fits in a byte. Hop lists are normally capped at 128, so
		/// the clamp seldom applies. GetCounters loops over this value.
		/// </summary>
		public byte CountHops => (byte)Math.Min(HostMaxLength, CountPingReplyData);

		public int CountPingReplyData => _listPingReplyData.Count;

		/// <summary>
		/// Hop count for a failed trace. It trims trailing hops that had neither a successful
		/// packet nor an address, but keeps one of them.
		/// </summary>
		public int CountPingReplyDataExcludingConsecutiveTrailingFailures
		{
			get
			{
				int count = _listPingReplyData.Count;
				// Only failed results with more than one hop are trimmed; otherwise the full count
				// is returned.
				if (HasError && 1 < count)
				{
					int originalCount = count;
					// Walks backward from the last hop. Example: 6 hops whose last three have no
					// success and no address. The count drops 6, 5, 4, 3; hop index 2 then
					// answers, and because hops were removed the count goes back to 4, so one
					// unanswered hop remains.
					for (int i = (byte)(originalCount - 1); 0 <= i; i--)
					{
						PingData pingData = _listPingReplyData[i];
						if (pingData.PacketsSentSuccess == 0 && pingData.Address == null)
						{
							count--;
							continue;
						}
						// One trailing failure is added back only if at least one was removed.
						// When the last hop itself answered, the count stays unchanged.
						if (count < originalCount)
						{
							count++;
						}
						break;
					}
					// If every hop failed, the loop ends at zero and the count is raised to 1.
					if (0 >= count)
					{
						count = 1;
					}
				}
				return count;
			}
		}

		[CPMember(14, JsonKey = "DSCP")]
		[DataMember]
		public byte? DscpValue
		{
			get;
			set;
		}

		[CPMember(11, JsonKey = "DP")]
		[DataMember]
		public PingData DestinationPing
		{
			get
			{
				return _destinationPing;
			}
			set
			{
				_destinationPing = value;
			}
		}

		[CPMember(15, JsonKey = "ECN")]
		[DataMember]
		public byte? EcnValue
		{
			get;
			set;
		}

		/// <summary>
		/// Raw EcnValue cast to AvailableIpEcn without any range check; null when EcnValue is
		/// unset.
		/// </summary>
		public AvailableIpEcn? IpEcnValue
		{
			get
			{
				byte? ecnValue = EcnValue;
				if (ecnValue.HasValue)
				{
					return (AvailableIpEcn)ecnValue.GetValueOrDefault();
				}
				return null;
			}
		}

		[CPMember(1, JsonKey = "E")]
		[DataMember]
		public AvailableTraceRouteErrorCode ErrorCode
		{
			get
			{
				return _errorCode;
			}
			set
			{
				_errorCode = value;
			}
		}

		/// <summary>
		/// Classifies ErrorCode through the static IsError tests in this order: 3 is Dns, 1 is
		/// Timeout, 2 or 4 is ObjectContentSystem, 58 is PageContent, and any other nonzero code is
		/// TraceRouteError. Code 0 gives None. The setter ignores its value.
		/// </summary>
		[DataMember]
		public AvailableSyntheticErrorType ErrorType
		{
			get
			{
				AvailableSyntheticErrorType result = AvailableSyntheticErrorType.None;
				if (_errorCode != 0)
				{
					int errorCode = (int)_errorCode;
					if (IsErrorDns(errorCode))
					{
						result = AvailableSyntheticErrorType.Dns;
					}
					else if (IsErrorTimeout(errorCode))
					{
						result = AvailableSyntheticErrorType.Timeout;
					}
					else if (IsErrorObjectContentSystem(errorCode))
					{
						result = AvailableSyntheticErrorType.ObjectContentSystem;
					}
					else if (IsErrorPageContent(errorCode))
					{
						result = AvailableSyntheticErrorType.PageContent;
					}
					else
					{
						result = AvailableSyntheticErrorType.TraceRouteError;
					}
				}
				return result;
			}
			set
			{
			}
		}

		[CPMember(13, JsonKey = "FR")]
		[DataMember]
		public TraceRouteFallbackReason FallbackReason
		{
			get;
			set;
		}

		[CPMember(12, JsonKey = "F")]
		[DataMember]
		public TraceRouteFlags Flags
		{
			get;
			set;
		}

		/// <summary>
		/// Each of these delegates to the matching static IsError method on the stored code.
		/// </summary>
		public bool HasDnsFailure => IsErrorDns((int)_errorCode);

		public bool HasObjectContentSystemFailure => IsErrorObjectContentSystem((int)_errorCode);

		public bool HasPageContentFailure => IsErrorPageContent((int)_errorCode);

		public bool HasTimeoutFailure => IsErrorTimeout((int)_errorCode);

		[CPMember(5, JsonKey = "H", Max = 255uL)]
		[DataMember]
		public string Host
		{
			get
			{
				return _host;
			}
			set
			{
				// The value goes through ConfigParameter.SetMember with a limit of 255, the name
				// TraceRouteData.Host and the IgnoreEmpty option. The keyed, XML, JSON and copy
				// paths use this setter, while Read(BinaryReader) and Clear write _host directly.
				ConfigParameter.SetMember(ref _host, value, 255, "TraceRouteData.Host", ConfigParameter.SetMemberOptions.IgnoreEmpty);
			}
		}

		public string HostAddress
		{
			get
			{
				StringBuilder stringBuilder = new StringBuilder();
				if (_host != null)
				{
					if (_address != null && !_address.ToString().Equals(_host))
					{
						stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0} [{1}]", (object)_host, (object)_address.ToString());
					}
					else
					{
						stringBuilder.Append(_host);
					}
				}
				else if (_address != null)
				{
					stringBuilder.Append(_address.ToString());
				}
				if (0 >= stringBuilder.Length)
				{
					return null;
				}
				return stringBuilder.ToString();
			}
		}

		public string HostName => _host;

		/// <summary>
		/// Always null for this type.
		/// </summary>
		public ulong? HostNameHashDJB2 => null;

		[DataMember]
		public bool IsFromDebugOnFailure
		{
			get
			{
				return HasFlags(TraceRouteFlags.IsFromDebugOnFailure);
			}
			set
			{
				SetFlags(TraceRouteFlags.IsFromDebugOnFailure, value);
			}
		}

		[DataMember]
		public bool IsMtuReliable
		{
			get
			{
				return HasFlags(TraceRouteFlags.IsMtuReliable);
			}
			set
			{
				SetFlags(TraceRouteFlags.IsMtuReliable, value);
			}
		}

		[DataMember]
		public bool IsSackUsed
		{
			get
			{
				return HasFlags(TraceRouteFlags.IsSackUsed);
			}
			set
			{
				SetFlags(TraceRouteFlags.IsSackUsed, value);
			}
		}

		/// <summary>
		/// Derived from DestinationPing's jitter, narrowed from double to float; null without a
		/// destination ping or a jitter value. The setter discards its value, so jitter is never
		/// stored on this object.
		/// </summary>
		[DataMember]
		public float? Jitter
		{
			get
			{
				double? jitter = DestinationPing?.Jitter;
				if (jitter.HasValue)
				{
					return (float)jitter.GetValueOrDefault();
				}
				return null;
			}
			set
			{
			}
		}

		/// <summary>
		/// Final hop, or null when the list is empty.
		/// </summary>
		public PingData LastHop
		{
			get
			{
				int count = _listPingReplyData.Count;
				if (0 >= count)
				{
					return null;
				}
				return _listPingReplyData[count - 1];
			}
		}

		[CPMember(4, JsonKey = "HPS", Max = 128uL)]
		[DataMember]
		public List<PingData> ListPingReplyData
		{
			get
			{
				return _listPingReplyData;
			}
			// Null is ignored and the current list is kept. A non-null list is adopted by
			// reference, not copied, and trimmed in place to its first 128 entries, so the
			// caller's own list is shortened too.
			set
			{
				if (value != null)
				{
					_listPingReplyData = value;
					if (128 < _listPingReplyData.Count)
					{
						_listPingReplyData.RemoveRange(128, _listPingReplyData.Count - 128);
					}
				}
			}
		}

		[CPMember(6, JsonKey = "MS")]
		[DataMember]
		public ushort? MaxSegmentSize
		{
			get;
			set;
		}

		[CPMember(7, JsonKey = "PM")]
		[DataMember]
		public int? PathMtu
		{
			get;
			set;
		}

		[DataMember]
		public TimeSpan Span
		{
			get
			{
				return _span;
			}
			// Setting Span also recomputes SpanMSec from the span's total seconds through
			// BaseWaterfallMetric. Any SpanMSec that must differ therefore has to be set after
			// Span, as the copy constructor and the readers do.
			set
			{
				_span = value;
				SpanMSec = BaseWaterfallMetric.GetTimingMSec(_span.TotalSeconds);
			}
		}

		/// <summary>
		/// SpanMSec passed through BaseWaterfallMetric.GetNormalizedMSec.
		/// </summary>
		public int SpanMSecNormalized => BaseWaterfallMetric.GetNormalizedMSec(SpanMSec);

		[CPMember(2, JsonKey = "T")]
		[DataMember]
		public DateTime TimestampUtc
		{
			get
			{
				return _timestampUtc;
			}
			set
			{
				_timestampUtc = value;
			}
		}

		[CPMember(9, JsonKey = "TRT")]
		public AvailableMonitorType? TraceRouteType
		{
			get
			{
				return _traceRouteType;
			}
			// A non-null value is stored only if SyntheticUtility classes it as a synthetic
			// trace-route monitor type; anything else, including null, stores null.
			set
			{
				if (value.HasValue && SyntheticUtility.IsSyntheticTraceRouteMonitorType(value.Value))
				{
					_traceRouteType = value;
				}
				else
				{
					_traceRouteType = null;
				}
			}
		}

		/// <summary>
		/// Version 11 field. CPMember limits randomized values to 0 to 8, the same range as
		/// RandomizeTransportLayerEcn.
		/// </summary>
		[CPMember(16, JsonKey = "TE", RndMinValue = 0L, RndMaxValue = 8L, Version = 11)]
		[DataMember]
		public byte? TransportLayerEcnId
		{
			get;
			set;
		}

		public AvailableTransportEcn? TransportLayerEcn
		{
			get
			{
				byte? transportLayerEcnId = TransportLayerEcnId;
				if (transportLayerEcnId.HasValue)
				{
					return (AvailableTransportEcn)transportLayerEcnId.GetValueOrDefault();
				}
				return null;
			}
		}

		[CPMember(10, JsonKey = "WS")]
		[DataMember]
		public byte? WindowScale
		{
			get;
			set;
		}

		public override byte CurrentVersion => 11;

		public bool HasError => _errorCode != 0;

		/// <summary>
		/// Element count that Write(out JsonObject) produces and Read(JsonObject) validates for the
		/// current Version. Version 0 shares the version 1 size, version 6 shares version 5, and
		/// any version above 10 gets 19. These literals must stay in step with the JsonSizeV
		/// constants.
		/// </summary>
		public virtual int JsonSize
		{
			get
			{
				switch (Version)
				{
				case 0:
				case 1:
					return 7;
				case 2:
					return 8;
				case 3:
					return 9;
				case 4:
					return 10;
				case 5:
				case 6:
					return 15;
				case 7:
					return 14;
				case 8:
					return 15;
				case 9:
					return 16;
				case 10:
					return 18;
				default:
					return 19;
				}
			}
		}

		/// <summary>
		/// Duration in milliseconds, kept beside Span. From version 3 on it is serialized on its
		/// own, so after a read it can differ from the value Span's setter would compute.
		/// </summary>
		[CPMember(8, JsonKey = "D")]
		[DataMember]
		public int SpanMSec
		{
			get;
			set;
		}

		/// <summary>
		/// Bounds-checked hop access: an index outside 0 to Count-1 returns null instead of
		/// throwing.
		/// </summary>
		public PingData this[int index]
		{
			get
			{
				PingData result = null;
				if (0 <= index && index < _listPingReplyData.Count)
				{
					result = _listPingReplyData[index];
				}
				return result;
			}
		}

		public TraceRouteData()
		{
		}

		/// <summary>
		/// Deep copy. Base data comes through base(copyFrom), and the destination ping and each hop
		/// are copied through PingData's copy constructor into a fresh list. Span is assigned
		/// before SpanMSec so the copied SpanMSec replaces the value Span's setter recomputes.
		/// _isReadFromBinary is not copied, and TraceRouteType and Host pass through their setters.
		/// </summary>
		public TraceRouteData(TraceRouteData copyFrom)
			: base(copyFrom)
		{
			Address = copyFrom.Address;
			DscpValue = copyFrom.DscpValue;
			EcnValue = copyFrom.EcnValue;
			ErrorCode = copyFrom.ErrorCode;
			FallbackReason = copyFrom.FallbackReason;
			Flags = copyFrom.Flags;
			Host = copyFrom.Host;
			Span = copyFrom.Span;
			SpanMSec = copyFrom.SpanMSec;
			TimestampUtc = copyFrom.TimestampUtc;
			TraceRouteType = copyFrom.TraceRouteType;
			TransportLayerEcnId = copyFrom.TransportLayerEcnId;
			MaxSegmentSize = copyFrom.MaxSegmentSize;
			PathMtu = copyFrom.PathMtu;
			WindowScale = copyFrom.WindowScale;
			// The copy's destination ping stays null when the source has none.
			if (copyFrom._destinationPing != null)
			{
				DestinationPing = new PingData(copyFrom._destinationPing);
			}
			// Hops are copied one by one without checking the 128 cap.
			_listPingReplyData = new List<PingData>();
			foreach (PingData listPingReplyDatum in copyFrom._listPingReplyData)
			{
				_listPingReplyData.Add(new PingData(listPingReplyDatum));
			}
		}

		/// <summary>
		/// Delegates to RandomizeUtility with the current version 11 and the version key.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, 11, "TraceRouteData.Version");
		}

		public static bool IsErrorDns(int errorCode)
		{
			return errorCode == 3;
		}

		/// <summary>
		/// True for codes 2 and 4.
		/// </summary>
		public static bool IsErrorObjectContentSystem(int errorCode)
		{
			if (errorCode != 4)
			{
				return errorCode == 2;
			}
			return true;
		}

		public static bool IsErrorPageContent(int errorCode)
		{
			return errorCode == 58;
		}

		public static bool IsErrorTimeout(int errorCode)
		{
			return errorCode == 1;
		}

		/// <summary>
		/// One-line summary followed by one line per hop from GetHopsString. The timestamp is blank
		/// when unset (DateTime.MinValue), and addr is NA when HostAddress is null. The destination
		/// ping, error, DSCP, ECN and fallback parts appear only when set or nonzero.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "addr=\"{0}\", timestamp_utc={1}, span={2}", HostAddress ?? "NA", _timestampUtc.Equals(DateTime.MinValue) ? string.Empty : DateTimeUtility.GetString(_timestampUtc, DateTimeUtility.Format.ShortCultureTimeZone), BaseWaterfallMetric.GetTimingString(SpanMSec, true));
			if (_destinationPing != null)
			{
				stringBuilder.AppendFormat(CultureInfo.InvariantCulture, ", dest_ping={0}", _destinationPing);
			}
			if (_errorCode != 0)
			{
				stringBuilder.AppendFormat(CultureInfo.InvariantCulture, ", error={0}", _errorCode);
			}
			if (DscpValue.HasValue)
			{
				stringBuilder.Append($", dscp={DscpValue.Value}");
			}
			if (EcnValue.HasValue)
			{
				stringBuilder.Append($", ecn={EcnValue.Value}");
			}
			if (FallbackReason != 0)
			{
				stringBuilder.AppendFormat($", fallback={FallbackReason}");
			}
			stringBuilder.Append(GetHopsString());
			return stringBuilder.ToString();
		}

		public object Clone()
		{
			return new TraceRouteData(this);
		}

		/// <summary>
		/// Orders by timestamp, then host, then address text. string.Compare here is
		/// culture-sensitive and sorts null before any string.
		/// </summary>
		public int CompareTo(TraceRouteData other)
		{
			int result = _timestampUtc.CompareTo(other._timestampUtc);
			if (result == 0)
			{
				result = string.Compare(_host, other._host);
				if (result == 0)
				{
					result = string.Compare(_address?.ToString(), other._address?.ToString());
				}
			}
			return result;
		}

		/// <summary>
		/// Binary layout for every version: base data, address bytes, host, timestamp, span, an
		/// error byte and the hop collection. Fields added by later versions follow in nested
		/// order, and an end-of-record marker closes the record. Read(BinaryReader) consumes the
		/// same sequence by position, so the nesting and order here must match it exactly.
		/// </summary>
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			BinaryFileUtility.WriteVarBinary1(writer, (_address != null) ? _address.GetAddressBytes() : null);
			BinaryFileUtility.WriteVarString1(writer, _host);
			BinaryFileUtility.WriteDateTime(writer, _timestampUtc);
			BinaryFileUtility.WriteTimeSpan(writer, _span);
			// The error code is cast to one byte for storage.
			writer.Write((byte)_errorCode);
			BinaryFileUtility.WriteCollection1(writer, _listPingReplyData);
			byte version = Version;
			// Version 2 onward adds flag data: versions 2 to 5 carry only IsFromDebugOnFailure as
			// a boolean, and version 6 onward the whole Flags byte.
			if (1 < version)
			{
				if (5 < version)
				{
					writer.Write((byte)Flags);
				}
				else
				{
					writer.Write(IsFromDebugOnFailure);
				}
				if (2 < version)
				{
					writer.Write(SpanMSec);
					if (3 < version)
					{
						// A null trace-route type is written as 0, which Read turns back into
						// null.
						writer.Write((byte)_traceRouteType.GetValueOrDefault());
						if (4 < version)
						{
							// SACK is written as a nullable bool only in version 5, since from
							// version 6 it lives in Flags. Jitter is written only in versions 5
							// and 6.
							if (version < 6)
							{
								BinaryFileUtility.WriteNullable(writer, (bool?)IsSackUsed);
							}
							if (version < 7)
							{
								// Jitter here is the value derived from DestinationPing.
								BinaryFileUtility.WriteNullable(writer, Jitter);
							}
							BinaryFileUtility.WriteNullable(writer, MaxSegmentSize);
							BinaryFileUtility.WriteNullable(writer, PathMtu);
							BinaryFileUtility.WriteNullable(writer, WindowScale);
							if (7 < version)
							{
								// The destination ping object comes in at version 8, the fallback
								// reason at 9, DSCP and ECN at 10, and transport-layer ECN at 11.
								BinaryFileUtility.WriteObject(writer, _destinationPing);
								if (8 < version)
								{
									writer.Write((byte)FallbackReason);
									if (9 < version)
									{
										BinaryFileUtility.WriteNullable(writer, DscpValue);
										BinaryFileUtility.WriteNullable(writer, EcnValue);
										if (10 < version)
										{
											BinaryFileUtility.WriteNullable(writer, TransportLayerEcnId);
										}
									}
								}
							}
						}
					}
				}
			}
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		/// <summary>
		/// Mirrors Write(BinaryWriter) step for step. Fields an older version lacks are reset
		/// first. SpanMSec is first derived from the span so versions below 3 still get a value,
		/// and a stored SpanMSec from version 3 on overwrites it.
		/// </summary>
		public override void Read(BinaryReader reader)
		{
			// Marks this instance as binary-read for Equals.
			_isReadFromBinary = true;
			base.Read(reader);
			byte[] addressBytes = null;
			BinaryFileUtility.ReadVarBinary1(reader, ref addressBytes);
			// An empty address field reads back as no address.
			if (addressBytes != null)
			{
				_address = new IPAddress(addressBytes);
			}
			else
			{
				_address = null;
			}
			BinaryFileUtility.ReadVarString1(reader, ref _host);
			BinaryFileUtility.ReadDateTime(reader, ref _timestampUtc);
			BinaryFileUtility.ReadTimeSpan(reader, ref _span);
			_errorCode = (AvailableTraceRouteErrorCode)reader.ReadByte();
			// Hops are read into the existing list object.
			BinaryFileUtility.ReadCollection1(reader, _listPingReplyData);
			Flags = TraceRouteFlags.None;
			SpanMSec = BaseWaterfallMetric.GetTimingMSec(_span.TotalSeconds);
			_traceRouteType = null;
			DscpValue = null;
			EcnValue = null;
			TransportLayerEcnId = null;
			byte version = Version;
			if (1 < version)
			{
				if (5 < version)
				{
					Flags = (TraceRouteFlags)reader.ReadByte();
				}
				else
				{
					// Versions 2 to 5 restore only the IsFromDebugOnFailure bit; the other flags
					// stay cleared.
					IsFromDebugOnFailure = reader.ReadBoolean();
				}
				if (2 < version)
				{
					SpanMSec = reader.ReadInt32();
					if (3 < version)
					{
						byte traceRouteType = reader.ReadByte();
						// Zero means no type. A nonzero value is assigned to the field directly,
						// without the setter's SyntheticUtility check.
						if (traceRouteType != 0)
						{
							_traceRouteType = (AvailableMonitorType)traceRouteType;
						}
						if (4 < version)
						{
							if (version < 6)
							{
								// Version 5 stores SACK as a nullable bool; null becomes a cleared
								// flag.
								bool? isSackUsed;
								BinaryFileUtility.ReadNullable(reader, out isSackUsed);
								IsSackUsed = isSackUsed.GetValueOrDefault();
							}
							if (version < 7)
							{
								// The old jitter slot of versions 5 and 6 is read only to advance
								// the stream. Its value is dropped because Jitter is derived from
								// DestinationPing.
								float? jitter;
								BinaryFileUtility.ReadNullable(reader, out jitter);
							}
							ushort? maxSegmentSize;
							BinaryFileUtility.ReadNullable(reader, out maxSegmentSize);
							MaxSegmentSize = maxSegmentSize;
							int? pathMtu;
							BinaryFileUtility.ReadNullable(reader, out pathMtu);
							PathMtu = pathMtu;
							byte? windowScale;
							BinaryFileUtility.ReadNullable(reader, out windowScale);
							WindowScale = windowScale;
							if (7 < version)
							{
								BinaryFileUtility.ReadObject(reader, ref _destinationPing);
								if (8 < version)
								{
									FallbackReason = (TraceRouteFallbackReason)reader.ReadByte();
									if (9 < version)
									{
										byte? dscpValue;
										BinaryFileUtility.ReadNullable(reader, out dscpValue);
										DscpValue = dscpValue;
										byte? ecnValue;
										BinaryFileUtility.ReadNullable(reader, out ecnValue);
										EcnValue = ecnValue;
										if (10 < version)
										{
											byte? transportLayerEcnId;
											BinaryFileUtility.ReadNullable(reader, out transportLayerEcnId);
											TransportLayerEcnId = transportLayerEcnId;
										}
									}
								}
							}
						}
					}
				}
			}
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		/// <summary>
		/// Writes a positional JSON array whose element order follows Write(BinaryWriter). The
		/// version comes first so Read(JsonObject) knows how many elements to expect.
		/// </summary>
		public void Write(out JsonObject writer)
		{
			List<JsonObject> list = new List<JsonObject>(JsonSize);
			list.Add(new JsonObject((long)Version));
			if (_address != null)
			{
				// The address is written as the hex string of its bytes, which Read converts back.
				list.Add(new JsonObject(_address.GetAddressBytes().ConvertByteArrayToHexString()));
			}
			else
			{
				list.Add(JsonObject.Null);
			}
			list.Add(new JsonObject(_host));
			list.Add(new JsonObject(_timestampUtc));
			list.Add(new JsonObject(_span));
			// The error code is widened through uint to a JSON integer.
			list.Add(new JsonObject((long)(uint)_errorCode));
			list.Add(JsonObject.ConvertListToJsonObject(_listPingReplyData));
			byte version = Version;
			if (1 < version)
			{
				if (5 < version)
				{
					// Flags is written as its byte value; versions 2 to 5 write only the
					// IsFromDebugOnFailure boolean.
					list.Add(new JsonObject((long)(byte)Flags));
				}
				else
				{
					list.Add(new JsonObject(IsFromDebugOnFailure));
				}
				if (2 < version)
				{
					list.Add(new JsonObject((long)SpanMSec));
					if (3 < version)
					{
						list.Add(new JsonObject((long)(byte)_traceRouteType.GetValueOrDefault()));
						if (4 < version)
						{
							// The SACK slot is kept from version 6 on but written as null, so the
							// positions of later elements stay where version 5 put them.
							if (5 < version)
							{
								list.Add(JsonObject.Null);
							}
							else
							{
								list.Add(new JsonObject(IsSackUsed));
							}
							if (version < 7)
							{
								list.Add(new JsonObject(Jitter));
							}
							list.Add(new JsonObject((long?)MaxSegmentSize));
							list.Add(new JsonObject((long?)PathMtu));
							list.Add(new JsonObject((long?)WindowScale));
							if (7 < version)
							{
								// The destination ping is written from version 8 through
								// ConvertObjectToJsonObject; Read accepts it only when the element
								// is an array.
								list.Add(JsonObject.ConvertObjectToJsonObject(_destinationPing));
								if (8 < version)
								{
									list.Add(new JsonObject((long)(byte)FallbackReason));
									if (9 < version)
									{
										list.Add(new JsonObject((long?)DscpValue));
										list.Add(new JsonObject((long?)EcnValue));
										if (10 < version)
										{
											list.Add(new JsonObject((long?)TransportLayerEcnId));
										}
									}
								}
							}
						}
					}
				}
			}
			writer = new JsonObject(list);
		}

		/// <summary>
		/// Reads the positional array written by Write(out JsonObject). The array is checked with
		/// ValidateArray(7) before the version is read, then checked again against JsonSize for
		/// that version before further indexing.
		/// </summary>
		public void Read(JsonObject reader)
		{
			_isReadFromBinary = false;
			reader.ValidateArray(7);
			IList<JsonObject> arrayObject = reader.ArrayObject;
			int index = 0;
			Version = (byte)arrayObject[index++].IntegerObject;
			reader.ValidateArray(JsonSize);
			string stringObject = arrayObject[index++].StringObject;
			// A null or empty string means no address; otherwise the hex text is turned back into
			// bytes.
			_address = (((!(stringObject != null) || 0 >= stringObject.Length) ? null : new IPAddress(stringObject.ConvertHexStringToByteArray())));
			Host = arrayObject[index++].StringObject;
			_timestampUtc = arrayObject[index++].DateTimeObject;
			// Span's setter recomputes SpanMSec here, and version 3 onward overwrites it below.
			Span = arrayObject[index++].TimeSpanObject;
			// The error code is narrowed to a byte before the enum cast.
			_errorCode = (AvailableTraceRouteErrorCode)(byte)arrayObject[index++].IntegerObject;
			JsonObject.ConvertJsonObjectToList(arrayObject[index++], ref _listPingReplyData);
			// The hop list is trimmed to 128 after conversion.
			if (128 < _listPingReplyData.Count)
			{
				_listPingReplyData.RemoveRange(128, _listPingReplyData.Count - 128);
			}
			// Fields that an older version lacks are reset before the version-gated reads.
			FallbackReason = TraceRouteFallbackReason.None;
			Flags = TraceRouteFlags.None;
			_traceRouteType = null;
			_destinationPing = null;
			DscpValue = null;
			EcnValue = null;
			byte version = Version;
			if (1 < version)
			{
				if (5 < version)
				{
					Flags = (TraceRouteFlags)(int)arrayObject[index++].IntegerObject;
				}
				else
				{
					IsFromDebugOnFailure = arrayObject[index++].BooleanObject;
				}
				if (2 < version)
				{
					SpanMSec = (int)arrayObject[index++].IntegerObject;
					if (3 < version)
					{
						byte traceRouteType = (byte)arrayObject[index++].IntegerObject;
						if (traceRouteType != 0)
						{
							// Uses the setter, so types that SyntheticUtility rejects become null,
							// unlike in the binary reader.
							TraceRouteType = (AvailableMonitorType)traceRouteType;
						}
						if (4 < version)
						{
							// The version 5+ SACK slot is always consumed; its value is used only
							// below version 6.
							JsonObject jsonObject = arrayObject[index++];
							if (version < 6)
							{
								IsSackUsed = jsonObject.BooleanObject;
							}
							// For versions 5 and 6 this element is the jitter slot, skipped by
							// reading the next one; from version 7 it is already MaxSegmentSize.
							jsonObject = arrayObject[index++];
							if (version < 7)
							{
								jsonObject = arrayObject[index++];
							}
							// Non-integer elements such as JSON null give null; integers are cast
							// to the field's type.
							MaxSegmentSize = ((!jsonObject.IsInteger) ? null : new ushort?((ushort)jsonObject.IntegerObject));
							jsonObject = arrayObject[index++];
							PathMtu = ((!jsonObject.IsInteger) ? null : new int?((int)jsonObject.IntegerObject));
							jsonObject = arrayObject[index++];
							WindowScale = ((!jsonObject.IsInteger) ? null : new byte?((byte)jsonObject.IntegerObject));
							if (7 < version)
							{
								jsonObject = arrayObject[index++];
								// Only an array element becomes a destination ping; anything else
								// leaves it null, as reset above.
								if (jsonObject.IsArray)
								{
									JsonObject.ConvertJsonObjectToObject(jsonObject, ref _destinationPing);
								}
								if (8 < version)
								{
									jsonObject = arrayObject[index++];
									// A non-integer fallback reason reads as None.
									FallbackReason = ((!jsonObject.IsInteger) ? TraceRouteFallbackReason.None : ((TraceRouteFallbackReason)jsonObject.IntegerObject));
									if (9 < version)
									{
										jsonObject = arrayObject[index++];
										DscpValue = ((!jsonObject.IsInteger) ? null : new byte?((byte)jsonObject.IntegerObject));
										jsonObject = arrayObject[index++];
										EcnValue = ((!jsonObject.IsInteger) ? null : new byte?((byte)jsonObject.IntegerObject));
										if (10 < version)
										{
											jsonObject = arrayObject[index++];
											TransportLayerEcnId = ((!jsonObject.IsInteger) ? null : new byte?((byte)jsonObject.IntegerObject));
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes long-name keys, with base data first under upper-case keys. Unset or default
		/// values are left out, except Duration, which is always written. Booleans appear as the
		/// integer 1 only when true, and hops become a Hops array of per-hop dictionaries.
		/// </summary>
		public void WriteDictionary(IDictionary<string, JsonObject> writer)
		{
			base.WriteWithKeyCasing(writer, upperCase: true);
			if (_address != null)
			{
				writer["Address"] = new JsonObject(_address.ToString());
			}
			if (!string.IsNullOrEmpty(_host))
			{
				writer["Host"] = new JsonObject(_host);
			}
			if (HasError)
			{
				writer["ErrorCode"] = new JsonObject((long)(uint)_errorCode);
			}
			if (!_timestampUtc.Equals(DateTime.MinValue))
			{
				// The timestamp is written as a universal sortable string and left out when unset.
				writer["Timestamp"] = new JsonObject(DateTimeUtility.GetString(_timestampUtc, DateTimeUtility.Format.UniversalSortable));
			}
			if (IsFromDebugOnFailure)
			{
				writer["FromDebugPrimaryHost"] = new JsonObject(1L);
			}
			if (IsMtuReliable)
			{
				writer["IsMtuReliable"] = new JsonObject(1L);
			}
			if (IsSackUsed)
			{
				writer["IsSackUsed"] = new JsonObject(1L);
			}
			writer["Duration"] = new JsonObject((long)SpanMSec);
			if (Jitter.HasValue)
			{
				writer["Jitter"] = new JsonObject(Jitter);
			}
			if (MaxSegmentSize.HasValue)
			{
				writer["MaxSegmentSize"] = new JsonObject((long?)MaxSegmentSize);
			}
			if (PathMtu.HasValue)
			{
				writer["PathMtu"] = new JsonObject((long?)PathMtu);
			}
			if (WindowScale.HasValue)
			{
				writer["WindowScale"] = new JsonObject((long?)WindowScale);
			}
			if (DscpValue.HasValue)
			{
				writer["Dscp"] = new JsonObject((long?)DscpValue);
			}
			if (EcnValue.HasValue)
			{
				writer["Ecn"] = new JsonObject((long?)EcnValue);
			}
			if (TransportLayerEcnId.HasValue)
			{
				writer["TransportLayerEcn"] = new JsonObject((long?)TransportLayerEcnId);
			}
			if (_destinationPing != null)
			{
				Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
				_destinationPing.WriteDictionary(dictionary);
				writer["DestinationPing"] = new JsonObject(dictionary);
			}
			if (FallbackReason != 0)
			{
				writer["FallbackReason"] = new JsonObject((long)(byte)FallbackReason);
			}
			int countPingReplyData = CountPingReplyData;
			if (0 < countPingReplyData)
			{
				IList<JsonObject> jsonArrayForWriting = JsonObject.GetJsonArrayForWriting(writer, "Hops");
				for (int i = 0; i < countPingReplyData; i++)
				{
					Dictionary<string, JsonObject> hopDictionary = new Dictionary<string, JsonObject>();
					_listPingReplyData[i].WriteDictionary(hopDictionary);
					jsonArrayForWriting.Add(new JsonObject(hopDictionary));
				}
			}
		}

		/// <summary>
		/// Counterpart of WriteDictionary. Clear runs first, so every missing key leaves its field
		/// at the cleared default, and a null reader yields an empty instance. Base data is then
		/// read with upper-case keys.
		/// </summary>
		public void ReadDictionary(IDictionary<string, JsonObject> reader)
		{
			_isReadFromBinary = false;
			Clear();
			if (reader == null)
			{
				return;
			}
			base.ReadWithKeyCasing(reader, upperCase: true);
			if (reader.TryGetValue("Address", out var value) && value.IsString)
			{
				// Address text that does not parse leaves _address null, because TryParse outputs
				// null on failure.
				IPAddress.TryParse(value.StringObject, out _address);
			}
			if (reader.TryGetValue("Host", out value))
			{
				Host = value.StringObject;
			}
			if (reader.TryGetValue("ErrorCode", out value))
			{
				// The error code is bounded through MathUtility.ValidateByte with limits 255 and
				// 0.
				_errorCode = (AvailableTraceRouteErrorCode)MathUtility.ValidateByte(value.IntegerObject, 255, 0);
			}
			if (reader.TryGetValue("Timestamp", out value))
			{
				_timestampUtc = DateTimeUtility.ValidateDateTime(value.StringObject);
			}
			if (reader.TryGetValue("FromDebugPrimaryHost", out value))
			{
				// Only the integer 1 sets a flag; any other value clears it.
				IsFromDebugOnFailure = 1 == value.IntegerObject;
			}
			if (reader.TryGetValue("IsMtuReliable", out value))
			{
				IsMtuReliable = 1 == value.IntegerObject;
			}
			if (reader.TryGetValue("IsSackUsed", out value))
			{
				IsSackUsed = 1 == value.IntegerObject;
			}
			if (reader.TryGetValue("Duration", out value))
			{
				SpanMSec = MathUtility.ValidateInt(value.IntegerObject, int.MaxValue, int.MinValue);
			}
			if (reader.TryGetValue("MaxSegmentSize", out value))
			{
				// Non-integer values set the field to null; integers are cast to the field's type.
				MaxSegmentSize = ((!value.IsInteger) ? null : new ushort?((ushort)value.IntegerObject));
			}
			if (reader.TryGetValue("PathMtu", out value))
			{
				PathMtu = ((!value.IsInteger) ? null : new int?((int)value.IntegerObject));
			}
			if (reader.TryGetValue("WindowScale", out value))
			{
				WindowScale = ((!value.IsInteger) ? null : new byte?((byte)value.IntegerObject));
			}
			if (reader.TryGetValue("Dscp", out value))
			{
				DscpValue = ((!value.IsInteger) ? null : new byte?((byte)value.IntegerObject));
			}
			if (reader.TryGetValue("Ecn", out value))
			{
				EcnValue = ((!value.IsInteger) ? null : new byte?((byte)value.IntegerObject));
			}
			if (reader.TryGetValue("TransportLayerEcn", out value))
			{
				TransportLayerEcnId = ((!value.IsInteger) ? null : new byte?((byte)value.IntegerObject));
			}
			if (reader.TryGetValue("DestinationPing", out value))
			{
				_destinationPing = new PingData();
				_destinationPing.ReadDictionary(value.DictionaryObject);
			}
			if (reader.TryGetValue("FallbackReason", out value))
			{
				FallbackReason = (TraceRouteFallbackReason)value.IntegerObject;
			}
			IList<JsonObject> jsonArrayForReading = JsonObject.GetJsonArrayForReading(reader, "Hops");
			// At most 128 hop dictionaries are read; a missing Hops array ends the method with no
			// hops.
			int count = ((jsonArrayForReading != null) ? Math.Min(128, jsonArrayForReading.Count) : 0);
			if (0 >= count)
			{
				return;
			}
			for (int i = 0; i < count; i++)
			{
				PingData pingData = new PingData();
				pingData.ReadDictionary(jsonArrayForReading[i].DictionaryObject);
				_listPingReplyData.Add(pingData);
			}
		}

		/// <summary>
		/// Cased-key form using the short Abbr keys passed through GetJsonKey with the casing flag.
		/// Each AddEntry call pairs a value with its default. Hops depend on casing: upper case
		/// hands the list to the builder under a literal HPS key, and lower case builds one
		/// dictionary per hop with lower-case keys. The trace-route type is added last.
		/// </summary>
		public override void WriteWithKeyCasing(IDictionary<string, JsonObject> writer, bool upperCase)
		{
			base.WriteWithKeyCasing(writer, upperCase);
			JsonSerializationBuilderGeneric<string> builder = new JsonSerializationBuilder(writer);
			// Booleans go in as 1 or 0 against a default of 0. The timestamp goes in as a
			// universal sortable string, or null when unset, and FallbackReason as its byte.
			builder.AddEntry(BaseVersionedData.GetJsonKey("AD", upperCase), _address, (IPAddress)null)
				.AddEntry(BaseVersionedData.GetJsonKey("H", upperCase), _host, (string)null)
				.AddEntry(BaseVersionedData.GetJsonKey("E", upperCase), (long)(uint)_errorCode, 0L)
				.AddEntry(BaseVersionedData.GetJsonKey("T", upperCase), _timestampUtc.Equals(DateTime.MinValue) ? null : DateTimeUtility.GetString(_timestampUtc, DateTimeUtility.Format.UniversalSortable), (string)null)
				.AddEntry(BaseVersionedData.GetJsonKey("FDPH", upperCase), IsFromDebugOnFailure ? 1 : 0, 0)
				.AddEntry(BaseVersionedData.GetJsonKey("IMR", upperCase), IsMtuReliable ? 1 : 0, 0)
				.AddEntry(BaseVersionedData.GetJsonKey("D", upperCase), SpanMSec, 0)
				.AddEntry(BaseVersionedData.GetJsonKey("SU", upperCase), IsSackUsed ? 1 : 0, 0)
				.AddEntry(BaseVersionedData.GetJsonKey("MS", upperCase), MaxSegmentSize, (ushort?)null)
				.AddEntry(BaseVersionedData.GetJsonKey("PM", upperCase), PathMtu, (int?)null)
				.AddEntry(BaseVersionedData.GetJsonKey("WS", upperCase), WindowScale, (byte?)null)
				.AddEntry(BaseVersionedData.GetJsonKey("DSCP", upperCase), DscpValue, (byte?)null)
				.AddEntry(BaseVersionedData.GetJsonKey("ECN", upperCase), EcnValue, (byte?)null)
				.AddEntry(BaseVersionedData.GetJsonKey("TE", upperCase), TransportLayerEcnId, (byte?)null)
				.AddEntry(BaseVersionedData.GetJsonKey("DP", upperCase), _destinationPing, (IJsonWriterDictionary)null)
				.AddEntry(BaseVersionedData.GetJsonKey("FR", upperCase), (byte)FallbackReason, (byte)0);
			if (upperCase)
			{
				builder.AddEntry("HPS", (ICollection)_listPingReplyData, (ICollection)null);
			}
			else
			{
				int countPingReplyData = CountPingReplyData;
				if (0 < countPingReplyData)
				{
					List<JsonObject> list = new List<JsonObject>(countPingReplyData);
					for (int i = 0; i < countPingReplyData; i++)
					{
						PingData pingData = _listPingReplyData[i];
						Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>(pingData.DictionaryCapacity);
						pingData.WriteWithKeyCasing(dictionary, upperCase);
						list.Add(new JsonObject(dictionary));
					}
					builder.AddEntry(BaseVersionedData.GetJsonKey("HPS", false), (ICollection)list, (ICollection)null);
				}
			}
			// Only a set, positive type is written; null and zero are left out.
			if (0 < (int)_traceRouteType.GetValueOrDefault())
			{
				builder.AddEntry(BaseVersionedData.GetJsonKey("TRT", upperCase), (byte)_traceRouteType.Value, (byte)0);
			}
		}

		/// <summary>
		/// Reads what WriteWithKeyCasing writes. A null reader clears the instance. Otherwise every
		/// field here is set, either from its key or from the default passed to the deserializer,
		/// and base data is read with current version 11.
		/// </summary>
		public override void ReadWithKeyCasing(IDictionary<string, JsonObject> reader, bool upperCase)
		{
			_isReadFromBinary = false;
			if (reader == null)
			{
				Clear();
				return;
			}
			base.ReadWithKeyCasing(reader, upperCase, 11);
			JsonDeserializerGeneric<string> deserializer = new JsonDeserializer(reader);
			_address = deserializer.GetIPAddress(BaseVersionedData.GetJsonKey("AD", upperCase), (IPAddress)null);
			Host = deserializer.GetString(BaseVersionedData.GetJsonKey("H", upperCase), (string)null);
			_errorCode = (AvailableTraceRouteErrorCode)deserializer.GetByte(BaseVersionedData.GetJsonKey("E", upperCase), (byte)0);
			_timestampUtc = deserializer.GetDateTime(BaseVersionedData.GetJsonKey("T", upperCase), default(DateTime));
			IsFromDebugOnFailure = deserializer.GetBool(BaseVersionedData.GetJsonKey("FDPH", upperCase), false);
			IsMtuReliable = deserializer.GetBool(BaseVersionedData.GetJsonKey("IMR", upperCase), false);
			SpanMSec = deserializer.GetInt(BaseVersionedData.GetJsonKey("D", upperCase), 0);
			IsSackUsed = deserializer.GetBool(BaseVersionedData.GetJsonKey("SU", upperCase), false);
			MaxSegmentSize = deserializer.GetUShortNullable(BaseVersionedData.GetJsonKey("MS", upperCase), (ushort?)null);
			PathMtu = deserializer.GetIntNullable(BaseVersionedData.GetJsonKey("PM", upperCase), (int?)null);
			WindowScale = deserializer.GetByteNullable(BaseVersionedData.GetJsonKey("WS", upperCase), (byte?)null);
			DscpValue = deserializer.GetByteNullable(BaseVersionedData.GetJsonKey("DSCP", upperCase), (byte?)null);
			EcnValue = deserializer.GetByteNullable(BaseVersionedData.GetJsonKey("ECN", upperCase), (byte?)null);
			TransportLayerEcnId = deserializer.GetByteNullable(BaseVersionedData.GetJsonKey("TE", upperCase), (byte?)null);
			_destinationPing = deserializer.GetObject<PingData>(BaseVersionedData.GetJsonKey("DP", upperCase), (PingData)null);
			FallbackReason = (TraceRouteFallbackReason)deserializer.GetByte(BaseVersionedData.GetJsonKey("FR", upperCase), (byte)0);
			// Old hops are dropped before either branch fills the list.
			_listPingReplyData.Clear();
			if (upperCase)
			{
				// Upper case passes the literal HPS key and a limit of 128 to the helper; a null
				// result leaves the list empty.
				deserializer.GetListWithObjects<PingData>("HPS", out List<PingData> list, null, 128, true);
				if (list != null)
				{
					_listPingReplyData = list;
				}
			}
			else if (reader.TryGetValue(BaseVersionedData.GetJsonKey("HPS", false), out var value) && value.IsArray)
			{
				IList<JsonObject> arrayObject = value.ArrayObject;
				int count = Math.Min(128, arrayObject.Count);
				for (int i = 0; i < count; i++)
				{
					JsonObject jsonObject = arrayObject[i];
					// Lower case skips non-dictionary entries, so fewer hops than array entries
					// can result.
					if (jsonObject.IsDictionary)
					{
						PingData pingData = new PingData();
						pingData.ReadWithKeyCasing(jsonObject.DictionaryObject, upperCase);
						_listPingReplyData.Add(pingData);
					}
				}
			}
			// Assigned to the field directly, without the setter's SyntheticUtility check.
			byte? traceRouteType = deserializer.GetByteNullable(BaseVersionedData.GetJsonKey("TRT", upperCase), (byte?)null);
			if (traceRouteType.HasValue)
			{
				_traceRouteType = (AvailableMonitorType)traceRouteType.Value;
			}
			else
			{
				_traceRouteType = null;
			}
		}

		/// <summary>
		/// XML form with the same long names and omission rules as WriteDictionary. True booleans
		/// become empty elements, and each hop is written as a Hop child under a Hops element.
		/// </summary>
		public override void Write(XmlNode parent, XmlDocument document)
		{
			base.Write(parent, document);
			if (_address != null)
			{
				parent.GetXmlNodeForWritingValue(document, "Address", _address.ToString());
			}
			if (!string.IsNullOrEmpty(_host))
			{
				parent.GetXmlNodeForWritingValue(document, "Host", _host);
			}
			if (HasError)
			{
				parent.GetXmlNodeForWritingValue(document, "ErrorCode", (byte)_errorCode);
			}
			if (!_timestampUtc.Equals(DateTime.MinValue))
			{
				parent.GetXmlNodeForWritingValue(document, "Timestamp", DateTimeUtility.GetString(_timestampUtc, DateTimeUtility.Format.UniversalSortable));
			}
			if (IsFromDebugOnFailure)
			{
				parent.GetXmlNodeForWriting(document, "FromDebugPrimaryHost");
			}
			if (IsMtuReliable)
			{
				parent.GetXmlNodeForWriting(document, "IsMtuReliable");
			}
			if (IsSackUsed)
			{
				parent.GetXmlNodeForWriting(document, "IsSackUsed");
			}
			parent.GetXmlNodeForWritingValue(document, "Duration", SpanMSec);
			if (Jitter.HasValue)
			{
				parent.GetXmlNodeForWritingValue(document, "Jitter", Jitter);
			}
			if (MaxSegmentSize.HasValue)
			{
				parent.GetXmlNodeForWritingValue(document, "MaxSegmentSize", MaxSegmentSize);
			}
			if (PathMtu.HasValue)
			{
				parent.GetXmlNodeForWritingValue(document, "PathMtu", PathMtu);
			}
			if (WindowScale.HasValue)
			{
				parent.GetXmlNodeForWritingValue(document, "WindowScale", WindowScale);
			}
			if (DscpValue.HasValue)
			{
				parent.GetXmlNodeForWritingValue(document, "Dscp", DscpValue);
			}
			if (EcnValue.HasValue)
			{
				parent.GetXmlNodeForWritingValue(document, "Ecn", EcnValue);
			}
			if (TransportLayerEcnId.HasValue)
			{
				parent.GetXmlNodeForWritingValue(document, "TransportLayerEcn", TransportLayerEcnId);
			}
			if (_destinationPing != null)
			{
				XmlNode xmlNodeForWriting = parent.GetXmlNodeForWriting(document, "DestinationPing");
				_destinationPing.Write(xmlNodeForWriting, document);
			}
			if (FallbackReason != 0)
			{
				parent.GetXmlNodeForWritingValue(document, "FallbackReason", (byte)FallbackReason);
			}
			int countPingReplyData = CountPingReplyData;
			if (0 < countPingReplyData)
			{
				XmlNode hopsNode = parent.GetXmlNodeForWriting(document, "Hops");
				for (int i = 0; i < countPingReplyData; i++)
				{
					XmlNode hopNode = hopsNode.GetXmlNodeForWriting(document, "Hop", clear: false);
					_listPingReplyData[i].Write(hopNode, document);
				}
			}
		}

		/// <summary>
		/// Clears, reads base data, then reads each optional element. Boolean flags are set by the
		/// element's presence alone, whatever its content. Up to 128 Hop children are read; without
		/// a Hops element the method stops with no hops.
		/// </summary>
		public override void Read(XmlNode parent)
		{
			_isReadFromBinary = false;
			Clear();
			base.Read(parent);
			XmlNode xmlNodeForReading = parent.GetXmlNodeForReading("Address");
			if (xmlNodeForReading != null)
			{
				IPAddress.TryParse(xmlNodeForReading.InnerText, out _address);
			}
			xmlNodeForReading = parent.GetXmlNodeForReading("Host");
			if (xmlNodeForReading != null)
			{
				Host = xmlNodeForReading.InnerText;
			}
			xmlNodeForReading = parent.GetXmlNodeForReading("ErrorCode");
			if (xmlNodeForReading != null)
			{
				_errorCode = (AvailableTraceRouteErrorCode)XmlUtility.GetXmlNodeByte(xmlNodeForReading);
			}
			xmlNodeForReading = parent.GetXmlNodeForReading("Timestamp");
			if (xmlNodeForReading != null)
			{
				_timestampUtc = XmlUtility.GetXmlNodeDateTime(xmlNodeForReading);
			}
			xmlNodeForReading = parent.GetXmlNodeForReading("FromDebugPrimaryHost");
			if (xmlNodeForReading != null)
			{
				IsFromDebugOnFailure = true;
			}
			xmlNodeForReading = parent.GetXmlNodeForReading("IsMtuReliable");
			if (xmlNodeForReading != null)
			{
				IsMtuReliable = true;
			}
			xmlNodeForReading = parent.GetXmlNodeForReading("IsSackUsed");
			if (xmlNodeForReading != null)
			{
				IsSackUsed = true;
			}
			xmlNodeForReading = parent.GetXmlNodeForReading("Duration");
			if (xmlNodeForReading != null)
			{
				SpanMSec = XmlUtility.GetXmlNodeInt(xmlNodeForReading);
			}
			xmlNodeForReading = parent.GetXmlNodeForReading("MaxSegmentSize");
			if (xmlNodeForReading != null)
			{
				MaxSegmentSize = XmlUtility.GetXmlNodeUShort(xmlNodeForReading);
			}
			xmlNodeForReading = parent.GetXmlNodeForReading("PathMtu");
			if (xmlNodeForReading != null)
			{
				PathMtu = XmlUtility.GetXmlNodeInt(xmlNodeForReading);
			}
			xmlNodeForReading = parent.GetXmlNodeForReading("WindowScale");
			if (xmlNodeForReading != null)
			{
				WindowScale = XmlUtility.GetXmlNodeByte(xmlNodeForReading);
			}
			xmlNodeForReading = parent.GetXmlNodeForReading("Dscp");
			if (xmlNodeForReading != null)
			{
				DscpValue = XmlUtility.GetXmlNodeByte(xmlNodeForReading);
			}
			xmlNodeForReading = parent.GetXmlNodeForReading("Ecn");
			if (xmlNodeForReading != null)
			{
				EcnValue = XmlUtility.GetXmlNodeByte(xmlNodeForReading);
			}
			xmlNodeForReading = parent.GetXmlNodeForReading("TransportLayerEcn");
			if (xmlNodeForReading != null)
			{
				TransportLayerEcnId = XmlUtility.GetXmlNodeByte(xmlNodeForReading);
			}
			xmlNodeForReading = parent.GetXmlNodeForReading("DestinationPing");
			if (xmlNodeForReading != null)
			{
				_destinationPing = new PingData();
				_destinationPing.Read(xmlNodeForReading);
			}
			xmlNodeForReading = parent.GetXmlNodeForReading("FallbackReason");
			if (xmlNodeForReading != null)
			{
				FallbackReason = (TraceRouteFallbackReason)XmlUtility.GetXmlNodeByte(xmlNodeForReading);
			}
			XmlNode hopsNode = parent.GetXmlNodeForReading("Hops");
			if (hopsNode == null)
			{
				return;
			}
			XmlNodeList xmlNodeList = hopsNode.SelectNodes("Hop");
			int count = Math.Min(128, xmlNodeList.Count);
			for (int i = 0; i < count; i++)
			{
				PingData pingData = new PingData();
				pingData.Read(xmlNodeList[i]);
				_listPingReplyData.Add(pingData);
			}
		}

		/// <summary>
		/// Builds an HTML key/value table for monitoring output. Empty cells use &amp;nbsp;, Flags
		/// are listed by name through EnumerationUtility, and nested tables for the destination
		/// ping and hops come from MonitorQuerySingleton in the requested format. Optional rows
		/// appear only when their value is set or nonzero.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter htmlWriter = new HtmlWriter();
			htmlWriter.TableKeyValueRecord("Address", HostAddress ?? "NA");
			htmlWriter.TableKeyValueRecord("Timestamp (UTC)", _timestampUtc.Equals(DateTime.MinValue) ? "&nbsp;" : DateTimeUtility.GetString(_timestampUtc, DateTimeUtility.Format.ShortTimeZone));
			htmlWriter.TableKeyValueRecord("Span", BaseWaterfallMetric.GetTimingString(SpanMSec, true));
			htmlWriter.TableKeyValueRecord("Error", (_errorCode != 0) ? _errorCode.ToString() : "&nbsp;");
			if (Flags != 0)
			{
				htmlWriter.TableKeyValueRecord("Flags", EnumerationUtility.GetBitFlagsString<TraceRouteFlags>((long)Flags, false, true));
			}
			if (Jitter.HasValue)
			{
				htmlWriter.TableKeyValueRecord("Jitter", Jitter);
			}
			if (_destinationPing != null)
			{
				htmlWriter.TableKeyValueRecord("Destination-Ping", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _destinationPing));
			}
			if (FallbackReason != 0)
			{
				htmlWriter.TableKeyValueRecord("Fallback-Reason", FallbackReason.ToString());
			}
			htmlWriter.TableKeyValueRecord("Hop-Data", MonitorQuerySingleton.GetMonitorHeaderContentFooter<PingData>(format, _listPingReplyData, -1));
			if (MaxSegmentSize.HasValue)
			{
				htmlWriter.TableKeyValueRecord("Path-Max-Segment-Size", MaxSegmentSize);
			}
			if (PathMtu.HasValue)
			{
				htmlWriter.TableKeyValueRecord("Path-Mtu", PathMtu);
			}
			if (WindowScale.HasValue)
			{
				htmlWriter.TableKeyValueRecord("Window-Scale", WindowScale);
			}
			if (_traceRouteType.HasValue)
			{
				htmlWriter.TableKeyValueRecord("Trace-Route-Type", _traceRouteType.Value.GetMonitorTypeAcronym());
			}
			if (DscpValue.HasValue)
			{
				htmlWriter.TableKeyValueRecord("DSCP-Value", DscpValue.Value);
			}
			if (EcnValue.HasValue)
			{
				htmlWriter.TableKeyValueRecord("ECN-Value", EcnValue.Value);
			}
			if (TransportLayerEcnId.HasValue)
			{
				// Transport-layer ECN shows both its enum name and its raw number.
				htmlWriter.TableKeyValueRecord("Transport-Layer-ECN", $"{(AvailableTransportEcn)TransportLayerEcnId.Value} [{TransportLayerEcnId.Value}]");
			}
			return htmlWriter.ToString();
		}

		/// <summary>
		/// Field-by-field equality. Base data, Span and trace-route type take part only when either
		/// object came from the binary reader. In that case Span also counts as equal when both
		/// spans give the same text in TimeSpanUtility's TotalSecondsMillisecondsCulture format.
		/// Hops are compared pairwise once the counts match.
		/// </summary>
		public bool Equals(TraceRouteData other)
		{
			bool fromBinary = _isReadFromBinary || other._isReadFromBinary;
			bool result = (!fromBinary || base.Equals(other)) && object.Equals(_address, other._address) && _timestampUtc.Equals(other._timestampUtc) && (!fromBinary || _span.Equals(other._span) || string.Equals(TimeSpanUtility.GetString(_span, TimeSpanUtility.Format.TotalSecondsMillisecondsCulture), TimeSpanUtility.GetString(other._span, TimeSpanUtility.Format.TotalSecondsMillisecondsCulture))) && SpanMSec.Equals(other.SpanMSec) && _errorCode.Equals(other._errorCode) && Flags.Equals(other.Flags) && ObjectUtility.Equals(MaxSegmentSize, other.MaxSegmentSize) && ObjectUtility.Equals(PathMtu, other.PathMtu) && WindowScale.Equals(other.WindowScale) && CountPingReplyData.Equals(other.CountPingReplyData) && (!fromBinary || _traceRouteType.GetValueOrDefault().Equals(other._traceRouteType.GetValueOrDefault())) && ObjectUtility.Equals(_destinationPing, other._destinationPing) && FallbackReason.Equals(other.FallbackReason) && DscpValue.Equals(other.DscpValue) && EcnValue.Equals(other.EcnValue) && TransportLayerEcnId.Equals(other.TransportLayerEcnId);
			int countPingReplyData = CountPingReplyData;
			// The hop loop runs only when the earlier checks passed, so the matching counts keep
			// indexing into other's list in range.
			if (result && 0 < countPingReplyData)
			{
				for (int i = 0; i < countPingReplyData; i++)
				{
					result = _listPingReplyData[i].Equals(other._listPingReplyData[i]);
					if (!result)
					{
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Fills the instance with random data shaped by the randomized version. Fields every
		/// version has are always set. Fields added by newer versions are reset, then filled only
		/// if the chosen version reaches them, in the same nesting as Write, so older versions keep
		/// them at defaults.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_address = RandomizeUtility.RandomIPAddress(false);
			Host = RandomizeUtility.RandomString(parameters, RandomizeHost);
			_timestampUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestampUtc);
			Span = RandomizeUtility.RandomTimeSpan(parameters, RandomizeSpan);
			_errorCode = (AvailableTraceRouteErrorCode)RandomizeUtility.RandomByte(parameters, RandomizeErrorCode);
			RandomizeUtility.RandomizeCollection(_listPingReplyData, parameters, RandomizeUtility.TryGetValue(parameters, RandomizeCountPingReplyData));
			// A successful trace gets a last hop that answered from the target address, with
			// FailureStatus None.
			if (!HasError)
			{
				int count = _listPingReplyData.Count;
				if (0 < count)
				{
					PingData pingData = _listPingReplyData[count - 1];
					pingData.FailureStatus = AvailablePingErrorCode.None;
					pingData.Address = _address;
				}
			}
			_destinationPing = null;
			DscpValue = null;
			EcnValue = null;
			FallbackReason = TraceRouteFallbackReason.None;
			Flags = TraceRouteFlags.None;
			MaxSegmentSize = null;
			PathMtu = null;
			_traceRouteType = null;
			TransportLayerEcnId = null;
			WindowScale = null;
			byte version = Version;
			if (1 < version)
			{
				IsFromDebugOnFailure = RandomizeUtility.RandomBoolean(parameters, RandomizeIsFromDebugOnFailure);
				if (2 < version)
				{
					// From version 3, SpanMSec is recomputed the same way the Span setter already
					// did.
					SpanMSec = BaseWaterfallMetric.GetTimingMSec(_span.TotalSeconds);
					if (3 < version)
					{
						TraceRouteType = (AvailableMonitorType)RandomizeUtility.RandomByte(parameters, RandomizeTraceRouteType);
						if (4 < version)
						{
							IsSackUsed = RandomizeUtility.RandomBoolean(parameters, RandomizeIsSackUsed);
							if (RandomizeUtility.RandomBoolean(parameters, RandomizeMaxSegmentSizeHasValue))
							{
								MaxSegmentSize = RandomizeUtility.RandomUShort(parameters, RandomizeMaxSegmentSize);
							}
							if (RandomizeUtility.RandomBoolean(parameters, RandomizePathMtuHasValue))
							{
								PathMtu = RandomizeUtility.RandomInt(parameters, RandomizePathMtu);
							}
							if (RandomizeUtility.RandomBoolean(parameters, RandomizeWindowScaleHasValue))
							{
								WindowScale = RandomizeUtility.RandomByte(parameters, RandomizeWindowScale);
							}
							if (7 < version)
							{
								// The destination ping gets the target address and is randomized
								// with 20 sent packets and one of the listed received counts.
								if (RandomizeUtility.RandomBoolean("TraceRouteData.HasDestinationPing", parameters, RandomizeHasDestinationPing))
								{
									byte packetsTransmittedCount = RandomizeUtility.RandomByte(parameters, RandomizeCountPacketsSentDestinationPing);
									byte packetsReceivedCount = RandomizeUtility.RandomByte(parameters, RandomizeCountPacketsSentSuccessDestinationPing);
									_destinationPing = new PingData();
									_destinationPing.Randomize(parameters, packetsTransmittedCount, packetsReceivedCount);
									_destinationPing.Address = _address;
								}
								// IsMtuReliable is set only from version 8, although the keyed and
								// XML forms carry it regardless of version.
								IsMtuReliable = RandomizeUtility.RandomBoolean(parameters, RandomizeIsMtuReliable);
								if (8 < version)
								{
									FallbackReason = (TraceRouteFallbackReason)RandomizeUtility.RandomByte(parameters, RandomizeFallbackReason);
									if (9 < version)
									{
										if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDscpValue))
										{
											DscpValue = RandomizeUtility.RandomByte(parameters, RandomizeDscpValue);
										}
										if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasEcnValue))
										{
											EcnValue = RandomizeUtility.RandomByte(parameters, RandomizeEcnValue);
										}
										// Transport-layer ECN is generated only when an ECN value
										// was.
										if (10 < version && EcnValue.HasValue)
										{
											TransportLayerEcnId = RandomizeUtility.RandomByte(parameters, RandomizeTransportLayerEcn);
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Also validates each hop's version through the list extension.
		/// </summary>
		public override void ValidateVersion()
		{
			base.ValidateVersion();
			_listPingReplyData.ValidateListVersion();
		}

		/// <summary>
		/// One line per hop, each starting with CRLF and a 1-based index right-aligned in a width
		/// of three, for example "  1&gt; " followed by the hop text.
		/// </summary>
		public string GetHopsString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			int count = _listPingReplyData.Count;
			for (int i = 0; i < count; i++)
			{
				stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "\r\n{0,3}> {1}", 1 + i, _listPingReplyData[i]);
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// For the first CountHops hops, collects each hop's ASNs, nonzero country ids and present
		/// state and city ids into the given dictionaries, which are used as sets with the value
		/// true.
		/// </summary>
		public void GetCounters(IDictionary<int, bool> dictionaryAsnValues, IDictionary<byte, bool> dictionaryCountries, IDictionary<short, bool> dictionaryRegions, IDictionary<int, bool> dictionaryCities)
		{
			byte countHops = CountHops;
			for (byte i = 0; i < countHops; i++)
			{
				PingData pingData = _listPingReplyData[(int)i];
				pingData.GetAsnValues(dictionaryAsnValues);
				byte countryId = pingData.CountryId;
				if (0 < countryId)
				{
					dictionaryCountries[countryId] = true;
				}
				short? stateId = pingData.StateId;
				if (stateId.HasValue)
				{
					dictionaryRegions[stateId.Value] = true;
				}
				int? cityId = pingData.CityId;
				if (cityId.HasValue)
				{
					dictionaryCities[cityId.Value] = true;
				}
			}
		}

		/// <summary>
		/// Without the match requirement, returns LastHop (null when there are no hops). With it,
		/// returns the last hop only when the target address is set and equals that hop's address;
		/// otherwise null.
		/// </summary>
		public PingData GetLastHop(bool mustMatchDestination)
		{
			PingData result = null;
			PingData lastHop = LastHop;
			if (!mustMatchDestination || (_address?.Equals(lastHop?.Address) ?? false))
			{
				result = lastHop;
			}
			return result;
		}

		/// <summary>
		/// Builds a space-separated ASN sequence along the path. ASN values are first assigned to
		/// every hop from FeederGeographyIpRangeJob.Instance at the current UTC time, which changes
		/// the hop data. Hops without an ASN are skipped and repeats of the previous ASN collapse:
		/// hop ASNs 100, 100, none, 200, 100 give "100 200 100". Returns null with no hops and an
		/// empty string when no hop has an ASN.
		/// </summary>
		public string GetAsnPath()
		{
			int count = _listPingReplyData.Count;
			if (count == 0)
			{
				return null;
			}
			StringBuilder stringBuilder = new StringBuilder();
			AssignAsnValues(FeederGeographyIpRangeJob.Instance, DateTime.UtcNow);
			int previousAsn = -1;
			for (int i = 0; i < count; i++)
			{
				int? asnValue = _listPingReplyData[i].AsnValue;
				if (!asnValue.HasValue)
				{
					continue;
				}
				int value = asnValue.Value;
				if (value != previousAsn)
				{
					if (0 < stringBuilder.Length)
					{
						stringBuilder.Append(" ");
					}
					stringBuilder.Append(value);
					previousAsn = value;
				}
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// True when any bit of the mask is set, not necessarily all of them; a None mask always
		/// gives false.
		/// </summary>
		public bool HasFlags(TraceRouteFlags flags)
		{
			return 0 < (int)(Flags & flags);
		}

		/// <summary>
		/// Appends unless 128 hops are already held; in that case the hop is dropped and false is
		/// returned.
		/// </summary>
		public bool Add(PingData pingReplyData)
		{
			bool result = true;
			if (128 > _listPingReplyData.Count)
			{
				_listPingReplyData.Add(pingReplyData);
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Resets every field to its empty default, and Span's setter recomputes SpanMSec. Version,
		/// base data and _isReadFromBinary are left as they are.
		/// </summary>
		public void Clear()
		{
			_address = null;
			DscpValue = null;
			_destinationPing = null;
			EcnValue = null;
			_host = null;
			_timestampUtc = DateTime.MinValue;
			Span = TimeSpan.Zero;
			_errorCode = AvailableTraceRouteErrorCode.None;
			FallbackReason = TraceRouteFallbackReason.None;
			Flags = TraceRouteFlags.None;
			_listPingReplyData.Clear();
			_traceRouteType = null;
			MaxSegmentSize = null;
			PathMtu = null;
			TransportLayerEcnId = null;
			WindowScale = null;
		}

		/// <summary>
		/// Passes the ids to every hop and to the destination ping if one is present.
		/// </summary>
		public void AssignAsnAndGeoValues(int? clientId, int? divisionId)
		{
			int count = _listPingReplyData.Count;
			for (int i = 0; i < count; i++)
			{
				_listPingReplyData[i].AssignAsnAndGeoValues(clientId, divisionId);
			}
			_destinationPing?.AssignAsnAndGeoValues(clientId, divisionId);
		}

		public void AssignAsnValues(FeederGeographyIpRangeJob geoIpRangeJob, DateTime utcNow)
		{
			int count = _listPingReplyData.Count;
			for (int i = 0; i < count; i++)
			{
				_listPingReplyData[i].AssignAsnValues(geoIpRangeJob, utcNow);
			}
			_destinationPing?.AssignAsnValues(geoIpRangeJob, utcNow);
		}

		public void AssignGeoIpValues(AvailableGeoIpLookupOptions geoIpLookupOptions, int? clientId, int? divisionId)
		{
			int count = _listPingReplyData.Count;
			for (int i = 0; i < count; i++)
			{
				_listPingReplyData[i].AssignGeoIpValues(geoIpLookupOptions, clientId, divisionId);
			}
			_destinationPing?.AssignGeoIpValues(geoIpLookupOptions, clientId, divisionId);
		}

		/// <summary>
		/// Returns without change when no FeederRouterHostJob instance exists. Otherwise each hop
		/// is given the router record found by its host name and address; the destination ping is
		/// not included.
		/// </summary>
		public void AssignRouterHostData()
		{
			FeederRouterHostJob instance = FeederRouterHostJob.Instance;
			if (instance == null)
			{
				return;
			}
			int count = _listPingReplyData.Count;
			for (int i = 0; i < count; i++)
			{
				PingData pingData = _listPingReplyData[i];
				pingData.AssignRouterHostData(instance.Find(pingData.HostName, pingData.Address));
			}
		}

		/// <summary>
		/// Runs PingData's static populate on each hop, then on DestinationPing, which may be null.
		/// </summary>
		public void PopulateInternetServiceDetailIdsInPingData()
		{
			int countPingReplyData = CountPingReplyData;
			for (int i = 0; i < countPingReplyData; i++)
			{
				PingData.PopulateInternetServiceDetailsIds(ListPingReplyData[i]);
			}
			PingData.PopulateInternetServiceDetailsIds(DestinationPing);
		}

		/// <summary>
		/// Expands one macro keyword, matched case-insensitively. Any known keyword returns true,
		/// with an empty string standing for unset values; an unknown keyword returns false with a
		/// null result. Booleans render as True or False.
		/// </summary>
		public bool HandleMacros(string keyword, string[] parameters, out string result)
		{
			result = null;
			switch (keyword.ToLowerInvariant())
			{
			case "ismtureliable":
				result = IsMtuReliable.ToString();
				break;
			case "issackused":
				result = IsSackUsed.ToString();
				break;
			case "host":
				result = _host ?? string.Empty;
				break;
			case "address":
				result = _address?.ToString() ?? string.Empty;
				break;
			case "duration":
				result = SpanMSec.ToString(CultureInfo.InvariantCulture);
				break;
			case "timestamp":
				// Parameters can adjust the timestamp format through
				// DateTimeUtility.HandleDateTime.
				result = DateTimeUtility.HandleDateTime(_timestampUtc, parameters, DateTimeUtility.Format.UniversalSortable);
				break;
			case "timestampepoch":
				result = (_timestampUtc.Equals(DateTime.MinValue) ? string.Empty : DateTimeUtility.GetEpochTimeString(_timestampUtc));
				break;
			case "errorcode":
				result = ((!HasError) ? string.Empty : ((uint)_errorCode).ToString(CultureInfo.InvariantCulture));
				break;
			case "fromdebugprimaryhost":
				result = IsFromDebugOnFailure.ToString();
				break;
			case "v":
				result = Version.ToString();
				break;
			case "fallbackreason":
				result = ((FallbackReason != 0) ? ((byte)FallbackReason).ToString(CultureInfo.InvariantCulture) : string.Empty);
				break;
			case "jitter":
				result = Jitter?.ToString() ?? string.Empty;
				break;
			case "maxsegmentsize":
				result = MaxSegmentSize?.ToString() ?? string.Empty;
				break;
			case "pathmtu":
				result = PathMtu?.ToString() ?? string.Empty;
				break;
			case "windowscale":
				result = WindowScale?.ToString() ?? string.Empty;
				break;
			case "dscp":
				result = DscpValue?.ToString() ?? string.Empty;
				break;
			case "ecn":
				result = EcnValue?.ToString() ?? string.Empty;
				break;
			case "destination":
				// parameters[0] is a template expanded against the destination ping's own macros.
				if (_destinationPing != null && parameters != null && 0 < parameters.SafeCount())
				{
					result = StringUtility.ComposeMacroData(parameters[0], _destinationPing.HandleMacros);
				}
				else
				{
					result = string.Empty;
				}
				break;
			case "hops":
			{
				int countPingReplyData = CountPingReplyData;
				// The template in parameters[0] is expanded once per hop, and the results are
				// joined with no separator.
				if (0 < countPingReplyData && parameters != null && parameters.Length != 0)
				{
					StringBuilder stringBuilder = new StringBuilder();
					for (int i = 0; i < countPingReplyData; i++)
					{
						stringBuilder.Append(StringUtility.ComposeMacroData(parameters[0], _listPingReplyData[i].HandleMacros));
					}
					result = stringBuilder.ToString();
				}
				else
				{
					result = string.Empty;
				}
				break;
			}
			}
			// A null result marks an unknown keyword.
			return result != null;
		}

		/// <summary>
		/// Sets or clears the given bits and leaves the others untouched; a None mask is ignored.
		/// </summary>
		public void SetFlags(TraceRouteFlags flags, bool value)
		{
			if (flags == TraceRouteFlags.None)
			{
				return;
			}
			if (value)
			{
				Flags |= flags;
				return;
			}
			Flags = (TraceRouteFlags)((int)Flags & ~(int)flags);
		}
	}
}
