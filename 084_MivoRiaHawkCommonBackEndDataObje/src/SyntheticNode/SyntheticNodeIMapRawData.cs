/*
 * Holds the timings and message size of one IMAP synthetic test run. It moves these values between
 * the base record and four forms: a binary stream, a JSON dictionary, an XML node and an HTML
 * monitor row. Each serializer lets the base class handle its part first and then reads or writes
 * the IMAP fields, so the base part always comes first. Values arrive either from Update, which
 * copies a finished test result, or from Randomize, which draws them for generated data; both fill
 * the fields stage by stage and stop at the first failed stage. Reporting reads the same fields
 * through GetMetricValue, AggregateMeasurement and HandleMacros, and any key this class does not
 * own falls through to the base class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Randomize;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.IO;
using MivoRia.Common.Core.Properties;
using MivoRia.Hawk.Common.DataObjects.SyntheticNode;
using MivoRia.Hawk.Common.DataObjects.SyntheticNode.Custom;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// A null measurement means it was not taken. XML output omits it, the HTML row shows a blank
	/// cell and a macro yields an empty string. Equality compares every measurement, and the
	/// version only in some cases.
	/// </summary>
	public class SyntheticNodeIMapRawData : BaseSyntheticNodeCustomRawData, IEquatable<SyntheticNodeIMapRawData>
	{
		/// <summary>
		/// Passed as the current version to the read and write validation helpers and to
		/// RandomizeUtility.GetVersionParameters, and used as the starting value of _versionImap.
		/// </summary>
		public const byte CurrentVersionValueIMap = (byte)1;

		/// <summary>
		/// Default randomization settings handed to the parameters.Random* calls in Randomize. Each
		/// is built with the key constant of the matching name declared below, which is legal
		/// because constants are compile-time values.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersionImap = new RandomizeParameter(RandomizeVersionImapKey, 1); 
		private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, 1, 1000); 
		/// <summary>
		/// Drawn with RandomUShort and cast to AvailableIMapErrorCode. The code is never stored; it
		/// only decides which stages of Randomize run.
		/// </summary>
		private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, 0, 0, 58, 255);
		private static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter(RandomizeConnectTimeMSecKey, 1, 1000); 
		private static readonly RandomizeParameter RandomizeWaitTimeMSec = new RandomizeParameter(RandomizeWaitTimeMSecKey, 1, 1000);
		private static readonly RandomizeParameter RandomizeAuthenticationTimeMSec = new RandomizeParameter(RandomizeAuthenticationTimeMSecKey, 1, 1000);
		private static readonly RandomizeParameter RandomizeLogoutTimeMSec = new RandomizeParameter(RandomizeLogoutTimeMSecKey, 1, 1000);
		private static readonly RandomizeParameter RandomizeSearchTimeMSec = new RandomizeParameter(RandomizeSearchTimeMSecKey, 1, 1000);
		private static readonly RandomizeParameter RandomizeListTimeMSec = new RandomizeParameter(RandomizeListTimeMSecKey, 1, 1000);
		private static readonly RandomizeParameter RandomizeFetchTimeMSec = new RandomizeParameter(RandomizeFetchTimeMSecKey, 1, 1000);
		private static readonly RandomizeParameter RandomizeMessageSize = new RandomizeParameter(RandomizeMessageSizeKey, 1, 1000);
		private static readonly RandomizeParameter RandomizeSendTimeMSec = new RandomizeParameter(RandomizeSendTimeMSecKey, 1, 1000);
		private static readonly RandomizeParameter RandomizeSpanMSec = new RandomizeParameter(RandomizeSpanMSecKey, 1, 2000);
		private static readonly RandomizeParameter RandomizeResponseTimeMSec = new RandomizeParameter(RandomizeResponseTimeMSecKey, 1, 2000);
		/// <summary>
		/// Prefix of every randomize key below, so each key reads as this class name, a dot and a
		/// suffix.
		/// </summary>
		public const string ImapClassName = "SyntheticNodeIMapRawData";

		/// <summary>
		/// For example, RandomizeConnectTimeMSecKey is "SyntheticNodeIMapRawData.ConnectTime".
		/// Several suffixes drop the MSec of the property name, so callers must use these constants
		/// and not build keys from property names.
		/// </summary>
		public const string RandomizeVersionImapKey = ImapClassName + ".Version";
		public const string RandomizeDnsTimeMSecKey = ImapClassName + ".DnsTimeMSec";
		public const string RandomizeErrorCodeKey = ImapClassName + ".ErrorCode";
		public const string RandomizeHostKey = ImapClassName + ".Host";
		public const string RandomizeConnectTimeMSecKey = ImapClassName + ".ConnectTime";
		public const string RandomizeWaitTimeMSecKey = ImapClassName + ".WaitTime";
		public const string RandomizeAuthenticationTimeMSecKey = ImapClassName + ".AuthenticationTime";
		public const string RandomizeLogoutTimeMSecKey = ImapClassName + ".LogoutTime";
		public const string RandomizeSearchTimeMSecKey = ImapClassName + ".SearchTime";
		public const string RandomizeListTimeMSecKey = ImapClassName + ".ListTime";
		public const string RandomizeFetchTimeMSecKey = ImapClassName + ".FetchTime";
		public const string RandomizeSendTimeMSecKey = ImapClassName + ".SendTime";
		public const string RandomizeMessageSizeKey = ImapClassName + ".MessageSize";
		public const string RandomizeSpanMSecKey = ImapClassName + ".SpanMSec";
		public const string RandomizeResponseTimeMSecKey = ImapClassName + ".ResponseTime";
		
		private const int JsonSizeV1 = 12;
		/// <summary>
		/// Sub-key names used both as JSON entry names and as XML element names inside the timings
		/// and byte-counter groups. Fetch time is stored under "Load", while Connect, Dns and Wait
		/// appear as literals in each serializer and must be kept identical by hand.
		/// </summary>
		private const string JsonSubKeyAuthenticationTimeMSec = "Auth";
		private const string JsonSubKeyLogoutTimeMSec = "Logout";
		private const string JsonSubKeySearchTimeMSec = "Search";
		private const string JsonSubKeyListTimeMSec = "List";
		private const string JsonSubKeyFetchTimeMSec = "Load";
		private const string JsonSubKeySendTimeMSec = "Send";
		private const string JsonSubKeyMessageSize = "Msg";
		private const string JsonSubKeyResponseTimeMSec = "Response";

		/// <summary>
		/// Starts at the current version, so a new instance writes that version unless it is
		/// changed. Clear leaves this field untouched.
		/// </summary>
		private byte _versionImap = CurrentVersionValueIMap;

		/// <summary>
		/// Eleven measurements, all nullable. They are listed here in declaration order, which is
		/// not the binary order used by WriteNoEndOfRecord.
		/// </summary>
		private int? _dnsTimeMSec;
		private int? _connectTimeMSec;
		private int? _waitTimeMSec;
		private int? _authenticationTimeMSec;
		private int? _logoutTimeMSec;
		private int? _searchTimeMSec;
		private int? _listTimeMSec;
		private int? _fetchTimeMSec;
		private int? _sendTimeMSec;
		private int? _messageSize;
		private int? _responseTimeMSec;

		/// <summary>
		/// The setter is private and passes the value through ValidateVersionForReading against the
		/// current version. Randomize assigns through it, so a drawn version goes through that
		/// check.
		/// </summary>
		public byte VersionImap
		{
			get { return _versionImap; }	
			private set { _versionImap = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueIMap); }
		}
		
		public int? DnsTimeMSec
		{
			get { return _dnsTimeMSec; }
			set { _dnsTimeMSec = value; }
		}

		public int? ConnectTimeMSec
		{
			get { return _connectTimeMSec; }
			set { _connectTimeMSec = value; }
		}

		public int? WaitTimeMSec
		{
			get { return _waitTimeMSec; }
			set { _waitTimeMSec = value; }
		}

		public int? AuthenticationTimeMSec
		{
			get { return _authenticationTimeMSec; }
			set { _authenticationTimeMSec = value; }
		}

		public int? LogoutTimeMSec
		{
			get { return _logoutTimeMSec; }
			set { _logoutTimeMSec = value; }
		}
		
		public int? SearchTimeMSec
		{
			get { return _searchTimeMSec; }
			set { _searchTimeMSec = value; }
		}
		
		public int? ListTimeMSec
		{
			get { return _listTimeMSec; }
			set { _listTimeMSec = value; }
		}

		public int? FetchTimeMSec
		{
			get { return _fetchTimeMSec; }
			set { _fetchTimeMSec = value; }
		}

		public int? SendTimeMSec
		{
			get { return _sendTimeMSec; }
			set { _sendTimeMSec = value; }
		}

		public int? MessageSize
		{
			get { return _messageSize; }
			set { _messageSize = value; }	
		}

		public int? ResponseTimeMSec
		{
			get { return _responseTimeMSec; }
			set { _responseTimeMSec = value; }
		}

		/// <summary>
		/// The JSON layout version is fixed at 1 and does not follow VersionImap.
		/// </summary>
		public override byte JsonVersion
		{
			get { return 1; }
		}

		/// <summary>
		/// Builds a new list on each get, with the eleven IMAP entries first and the base metrics
		/// appended after them. Message size is registered only under SyntheticNodeByteName, which
		/// GetMetricValue maps to _messageSize.
		/// </summary>
		public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
		{
			get
			{
				List<AvailablePartitionTestReportMetricType> metrics = new List<AvailablePartitionTestReportMetricType>();
				metrics.Add(AvailablePartitionTestReportMetricType.SyntheticNodeIMapAuthenticationTime);
				metrics.Add(AvailablePartitionTestReportMetricType.SyntheticNodeIMapConnectTime);
				metrics.Add(AvailablePartitionTestReportMetricType.SyntheticNodeIMapDnsTime);
				metrics.Add(AvailablePartitionTestReportMetricType.SyntheticNodeByteName);
				metrics.Add(AvailablePartitionTestReportMetricType.SyntheticNodeIMapListTime);
				metrics.Add(AvailablePartitionTestReportMetricType.SyntheticNodeIMapLogoutTime);
				metrics.Add(AvailablePartitionTestReportMetricType.SyntheticNodeIMapFetchTime);
				metrics.Add(AvailablePartitionTestReportMetricType.SyntheticNodeIMapSearchTime);
				metrics.Add(AvailablePartitionTestReportMetricType.SyntheticNodeIMapSendTime);
				metrics.Add(AvailablePartitionTestReportMetricType.SyntheticNodeIMapResponseTime);
				metrics.Add(AvailablePartitionTestReportMetricType.SyntheticNodeIMapWaitTime);
				metrics.AddRange(base.RegisteredMetrics);
				return metrics;
			}
		}

		public SyntheticNodeIMapRawData()
			: base()
		{ }

		/// <summary>
		/// Copies the base state first, then every IMAP field including the version. All fields are
		/// value types, so the copy shares nothing with the source.
		/// </summary>
		public SyntheticNodeIMapRawData(SyntheticNodeIMapRawData copyFrom)
			: base(copyFrom)
		{
			_versionImap = copyFrom._versionImap;
			_connectTimeMSec = copyFrom._connectTimeMSec;
			_dnsTimeMSec = copyFrom._dnsTimeMSec;
			_waitTimeMSec = copyFrom._waitTimeMSec;
			_authenticationTimeMSec = copyFrom._authenticationTimeMSec;
			_logoutTimeMSec = copyFrom._logoutTimeMSec;
			_searchTimeMSec = copyFrom._searchTimeMSec;
			_listTimeMSec = copyFrom._listTimeMSec;
			_fetchTimeMSec = copyFrom._fetchTimeMSec;
			_sendTimeMSec = copyFrom._sendTimeMSec;
			_messageSize = copyFrom._messageSize;
			_responseTimeMSec = copyFrom._responseTimeMSec;
		}

		/// <summary>
		/// Static: asks the base class for its parameters at a fixed base version. It then lets
		/// RandomizeUtility adjust that dictionary for the requested IMAP version under
		/// RandomizeVersionImapKey.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			IDictionary<string, RandomizeParameter> dictionary = BaseSyntheticNodeCustomRawData.GetVersionParameters(4, parameters);
			return RandomizeUtility.GetVersionParameters(version, dictionary, CurrentVersionValueIMap, RandomizeVersionImapKey);
		}

		/// <summary>
		/// Goes through the copy constructor, so the clone is again a SyntheticNodeIMapRawData with
		/// the same field values.
		/// </summary>
		public override object Clone()
		{
			return new SyntheticNodeIMapRawData(this);
		}

		/// <summary>
		/// Binary layout: base fields, the IMAP version byte, then eleven nullable ints, then an
		/// end-of-record marker. The ints go in the order dns, connect, wait, authentication,
		/// logout, list, fetch, search, send, message size, response. ReadNoEndOfRecord must mirror
		/// this order exactly, or every later value lands in the wrong field.
		/// </summary>
		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);
			// The field is passed by reference, so the helper may update _versionImap before the
			// returned byte is written.
			writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionImap, CurrentVersionValueIMap));
			writer.WriteNullable(_dnsTimeMSec);
			writer.WriteNullable(_connectTimeMSec);
			writer.WriteNullable(_waitTimeMSec);
			writer.WriteNullable(_authenticationTimeMSec);
			writer.WriteNullable(_logoutTimeMSec);
			writer.WriteNullable(_listTimeMSec);
			writer.WriteNullable(_fetchTimeMSec);
			writer.WriteNullable(_searchTimeMSec);
			writer.WriteNullable(_sendTimeMSec);
			writer.WriteNullable(_messageSize);
			writer.WriteNullable(_responseTimeMSec);
			writer.WriteEndOfRecord();
		}

		/// <summary>
		/// Reads back exactly what WriteNoEndOfRecord writes and in the same order, starting after
		/// the base fields.
		/// </summary>
		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);
			_versionImap = reader.ReadByte();
			reader.ReadNullable(out _dnsTimeMSec);
			reader.ReadNullable(out _connectTimeMSec);
			reader.ReadNullable(out _waitTimeMSec);
			reader.ReadNullable(out _authenticationTimeMSec);
			reader.ReadNullable(out _logoutTimeMSec);
			reader.ReadNullable(out _listTimeMSec);
			reader.ReadNullable(out _fetchTimeMSec);
			reader.ReadNullable(out _searchTimeMSec);
			reader.ReadNullable(out _sendTimeMSec);
			reader.ReadNullable(out _messageSize);
			reader.ReadNullable(out _responseTimeMSec);
			// Consumes the marker written after the response time; the stream is then positioned
			// past this record.
			reader.ReadEndOfRecord();
		}

		/// <summary>
		/// Timings go into the sub-dictionary returned for JsonKeyTimings, and message size into
		/// the one returned for JsonKeyByteCounters. The names used here must match the ones Read
		/// looks up.
		/// </summary>
		public override void Write(IDictionary<string, JsonObject> dictionary)
		{
			base.Write(dictionary);

			IDictionary<string, JsonObject> dictionaryTimings = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);
			JsonSerializationBuilder builder = new JsonSerializationBuilder(dictionaryTimings);
			builder.AddEntry("Connect", _connectTimeMSec).AddEntry("Dns", _dnsTimeMSec).AddEntry("Wait", _waitTimeMSec)
				.AddEntry(JsonSubKeyAuthenticationTimeMSec, _authenticationTimeMSec).AddEntry(JsonSubKeyLogoutTimeMSec, _logoutTimeMSec)
				.AddEntry(JsonSubKeySearchTimeMSec, _searchTimeMSec).AddEntry(JsonSubKeyListTimeMSec, _listTimeMSec)
				.AddEntry(JsonSubKeyFetchTimeMSec, _fetchTimeMSec).AddEntry(JsonSubKeySendTimeMSec, _sendTimeMSec).AddEntry(JsonSubKeyResponseTimeMSec, _responseTimeMSec);

			// A fresh builder is needed because each builder is bound to the dictionary it was
			// created with.
			IDictionary<string, JsonObject> dictionaryByteCounters = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyByteCounters);
			builder = new JsonSerializationBuilder(dictionaryByteCounters);
			builder.AddEntry(JsonSubKeyMessageSize, _messageSize);
		}

		/// <summary>
		/// Assigns every field from GetIntNullable on the matching sub-dictionary. Unlike the XML
		/// Read, no field keeps its earlier value.
		/// </summary>
		public override void Read(IDictionary<string, JsonObject> dictionary)
		{
			base.Read(dictionary);

			IDictionary<string, JsonObject> dictionaryTimings = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
			JsonDeserializer deserializer = new JsonDeserializer(dictionaryTimings);
			_connectTimeMSec = deserializer.GetIntNullable("Connect");
			_dnsTimeMSec = deserializer.GetIntNullable("Dns");
			_waitTimeMSec = deserializer.GetIntNullable("Wait");
			_authenticationTimeMSec = deserializer.GetIntNullable(JsonSubKeyAuthenticationTimeMSec);
			_logoutTimeMSec = deserializer.GetIntNullable(JsonSubKeyLogoutTimeMSec);
			_searchTimeMSec = deserializer.GetIntNullable(JsonSubKeySearchTimeMSec);
			_listTimeMSec = deserializer.GetIntNullable(JsonSubKeyListTimeMSec);
			_fetchTimeMSec = deserializer.GetIntNullable(JsonSubKeyFetchTimeMSec);
			_sendTimeMSec = deserializer.GetIntNullable(JsonSubKeySendTimeMSec);
			_responseTimeMSec = deserializer.GetIntNullable(JsonSubKeyResponseTimeMSec);

			IDictionary<string, JsonObject> dictionaryByteCounters = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyByteCounters);
			deserializer = new JsonDeserializer(dictionaryByteCounters);
			_messageSize = deserializer.GetIntNullable(JsonSubKeyMessageSize);
		}

		/// <summary>
		/// The timings node is requested unconditionally, and child elements are added only for
		/// fields that have a value. The byte-counter node is requested only when message size has
		/// a value, so a record without a size adds no byte-counter group here.
		/// </summary>
		public override void Write(XmlNode parent, XmlDocument document)
		{
			base.Write(parent, document);
			XmlNode nodeTimings = parent.GetXmlNodeForWriting(document, JsonKeyTimings);
			if(_connectTimeMSec.HasValue)
				nodeTimings.GetXmlNodeForWritingValue(document, "Connect", _connectTimeMSec.Value);
			if(_dnsTimeMSec.HasValue)
				nodeTimings.GetXmlNodeForWritingValue(document, "Dns", _dnsTimeMSec.Value);
			if(_waitTimeMSec.HasValue)
				nodeTimings.GetXmlNodeForWritingValue(document, "Wait", _waitTimeMSec.Value);
			if(_authenticationTimeMSec.HasValue)
				nodeTimings.GetXmlNodeForWritingValue(document, JsonSubKeyAuthenticationTimeMSec, _authenticationTimeMSec.Value);
			if(_logoutTimeMSec.HasValue)
				nodeTimings.GetXmlNodeForWritingValue(document, JsonSubKeyLogoutTimeMSec, _logoutTimeMSec.Value);
			if(_searchTimeMSec.HasValue)
				nodeTimings.GetXmlNodeForWritingValue(document, JsonSubKeySearchTimeMSec, _searchTimeMSec.Value);
			if(_listTimeMSec.HasValue)
				nodeTimings.GetXmlNodeForWritingValue(document, JsonSubKeyListTimeMSec, _listTimeMSec.Value);
			if(_fetchTimeMSec.HasValue)
				nodeTimings.GetXmlNodeForWritingValue(document, JsonSubKeyFetchTimeMSec, _fetchTimeMSec.Value);
			if(_sendTimeMSec.HasValue)
				nodeTimings.GetXmlNodeForWritingValue(document, JsonSubKeySendTimeMSec, _sendTimeMSec.Value);
			if(_responseTimeMSec.HasValue)
				nodeTimings.GetXmlNodeForWritingValue(document, JsonSubKeyResponseTimeMSec, _responseTimeMSec.Value);
			
			if(_messageSize.HasValue)
			{
				XmlNode nodeByteCounters = parent.GetXmlNodeForWriting(document, JsonKeyByteCounters);
				nodeByteCounters.GetXmlNodeForWritingValue(document, JsonSubKeyMessageSize, _messageSize.Value);
			}
		}

		/// <summary>
		/// A missing group or element skips the assignment, so a field keeps whatever value the
		/// instance already held. Reading into a reused instance can therefore mix old and new
		/// values.
		/// </summary>
		public override void Read(XmlNode parent)
		{
			base.Read(parent);
			XmlNode nodeTimings = parent.GetXmlNodeForReading( JsonKeyTimings);
			if(nodeTimings != null)
			{
				XmlNode nodeChild = nodeTimings.GetXmlNodeForReading("Connect");
				if(nodeChild != null)
					_connectTimeMSec = nodeChild.GetXmlNodeInt();
				nodeChild = nodeTimings.GetXmlNodeForReading("Dns");
				if(nodeChild != null)
					_dnsTimeMSec = nodeChild.GetXmlNodeInt();
				nodeChild = nodeTimings.GetXmlNodeForReading("Wait");
				if(nodeChild != null)
					_waitTimeMSec = nodeChild.GetXmlNodeInt();
				nodeChild = nodeTimings.GetXmlNodeForReading(JsonSubKeyAuthenticationTimeMSec);
				if(nodeChild != null)
					_authenticationTimeMSec = nodeChild.GetXmlNodeInt();
				nodeChild = nodeTimings.GetXmlNodeForReading(JsonSubKeyLogoutTimeMSec);
				if (nodeChild != null)
					_logoutTimeMSec = nodeChild.GetXmlNodeInt();
				nodeChild = nodeTimings.GetXmlNodeForReading(JsonSubKeySearchTimeMSec);
				if(nodeChild != null)
					_searchTimeMSec = nodeChild.GetXmlNodeInt();
				nodeChild = nodeTimings.GetXmlNodeForReading(JsonSubKeyListTimeMSec);
				if(nodeChild != null)
					_listTimeMSec = nodeChild.GetXmlNodeInt();
				nodeChild = nodeTimings.GetXmlNodeForReading(JsonSubKeyFetchTimeMSec);
				if(nodeChild != null)
					_fetchTimeMSec = nodeChild.GetXmlNodeInt();
				nodeChild = nodeTimings.GetXmlNodeForReading(JsonSubKeySendTimeMSec);
				if(nodeChild != null)
					_sendTimeMSec = nodeChild.GetXmlNodeInt();
				nodeChild = nodeTimings.GetXmlNodeForReading(JsonSubKeyResponseTimeMSec);
				if(nodeChild != null)
					_responseTimeMSec = nodeChild.GetXmlNodeInt();
			}

			XmlNode nodeByteCounters = parent.GetXmlNodeForReading(JsonKeyByteCounters);
			if(nodeByteCounters != null)
			{
				XmlNode nodeChild = nodeByteCounters.GetXmlNodeForReading(JsonSubKeyMessageSize);
				if(nodeChild != null)
					_messageSize = nodeChild.GetXmlNodeInt();
			}
		}

		/// <summary>
		/// Accepts the base type. Null or any other subclass fails the as-cast and returns false
		/// before the typed comparison runs.
		/// </summary>
		public override bool Equals(BaseSyntheticNodeRawData other)
		{
			SyntheticNodeIMapRawData syntheticNodeIMapRawData = other as SyntheticNodeIMapRawData;
			return syntheticNodeIMapRawData != null && Equals(syntheticNodeIMapRawData);
		}

		public bool Equals(SyntheticNodeIMapRawData other)
		{
			// The message size is compared, so two records that differ only in size are not equal.
			bool validate = IsReadFromBinary || other.IsReadFromBinary;
			bool result = base.Equals(other)
				&& (!validate || _versionImap.Equals(other._versionImap))
				&& _dnsTimeMSec.Equals(other._dnsTimeMSec) && _connectTimeMSec.Equals(other._connectTimeMSec) && _waitTimeMSec.Equals(other._waitTimeMSec)
				&& _authenticationTimeMSec.Equals(other._authenticationTimeMSec) && _logoutTimeMSec.Equals(other._logoutTimeMSec)
				&& _searchTimeMSec.Equals(other._searchTimeMSec) && _listTimeMSec.Equals(other._listTimeMSec) && _fetchTimeMSec.Equals(other._fetchTimeMSec) 
				&& _sendTimeMSec.Equals(other._sendTimeMSec) && _messageSize.Equals(other._messageSize) && _responseTimeMSec.Equals(other._responseTimeMSec);
			return result;
		}

		/// <summary>
		/// Draws a version and an error code after the base fields, then fills the timings in
		/// nested stages. Each stage runs only if the error code is not of the kind checked there;
		/// with a connection error, for example, only DNS and connect times are drawn. Fields in
		/// skipped stages are not reset and keep their prior values.
		/// </summary>
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);

			// Assigned through the property so the drawn byte is passed through the version
			// validation.
			this.VersionImap = parameters.RandomByte(RandomizeVersionImap);
			AvailableIMapErrorCode errorCode = (AvailableIMapErrorCode)parameters.RandomUShort(RandomizeErrorCode);

			_dnsTimeMSec = parameters.RandomInt(RandomizeDnsTimeMSec);
			if (!IMapData.IsErrorDns(errorCode))
			{
				_connectTimeMSec = parameters.RandomInt(RandomizeConnectTimeMSec);
				if (!IMapData.IsErrorConnection(errorCode))
				{
					// Wait, authentication and response times are drawn before the authentication
					// check. An authentication error therefore still yields these three, but no
					// send, logout, size or command timings.
					_waitTimeMSec = parameters.RandomInt(RandomizeWaitTimeMSec);
					_authenticationTimeMSec = parameters.RandomInt(RandomizeAuthenticationTimeMSec);
					_responseTimeMSec = parameters.RandomInt(RandomizeResponseTimeMSec);
					if (!IMapData.IsErrorAuthentication(errorCode))
					{
						_sendTimeMSec = parameters.RandomInt(RandomizeSendTimeMSec);
						_logoutTimeMSec = parameters.RandomInt(RandomizeLogoutTimeMSec);
						_messageSize = parameters.RandomInt(RandomizeMessageSize);

						// Only this last check, on command errors, stops search, fetch and list
						// times; send, logout and size are already set by this point.
						if (!IMapData.IsErrorCommand(errorCode))
						{
							_searchTimeMSec = parameters.RandomInt(RandomizeSearchTimeMSec);
							_fetchTimeMSec = parameters.RandomInt(RandomizeFetchTimeMSec);
							_listTimeMSec = parameters.RandomInt(RandomizeListTimeMSec);
						}
					}
				}
			}
		}

		/// <summary>
		/// Resets every measurement to null after the base reset. _versionImap is not reset.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			_dnsTimeMSec = null;
			_connectTimeMSec = null;
			_waitTimeMSec = null;
			_authenticationTimeMSec = null;
			_logoutTimeMSec = null;
			_searchTimeMSec = null;
			_listTimeMSec = null;
			_fetchTimeMSec = null;
			_sendTimeMSec = null;
			_messageSize = null;
			_responseTimeMSec = null;
		}

		/// <summary>
		/// A result that is not IMAP returns before base.Update, so base fields stay unchanged as
		/// well. A DNS failure stops after the DNS time, and a connection failure after the connect
		/// time. Past the connection check, all remaining fields are copied in one block with no
		/// further stage test.
		/// </summary>
		public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
		{
			SyntheticNodeIMapTestResultsData imapResults = data as SyntheticNodeIMapTestResultsData;
			if(imapResults == null)
				return;

			base.Update(data, useTransactionValue);

			_dnsTimeMSec = imapResults.ResponseTimeMSecDns;
			if (!imapResults.HasDnsFailure)
			{
				_connectTimeMSec = imapResults.ResponseTimeMSecConnect;
				if (!imapResults.HasConnectionFailure)
				{
					_waitTimeMSec = imapResults.ResponseTimeMSecWait;
					_authenticationTimeMSec = imapResults.ResponseTimeMSecAuthentication;
					_responseTimeMSec = imapResults.ResponseTimeMSecResponse;
					_logoutTimeMSec = imapResults.ResponseTimeMSecLogOut;
					// Fetch time comes from the result's Load value, and message size from
					// ByteLengthSend.
					_fetchTimeMSec = imapResults.ResponseTimeMSecLoad;
					_listTimeMSec = imapResults.ResponseTimeMSecList;
					_searchTimeMSec = imapResults.ResponseTimeMSecSearch;
					_sendTimeMSec = imapResults.ResponseTimeMSecSend;
					_messageSize = imapResults.ByteLengthSend;
				}
			}
		}

		/// <summary>
		/// Each int? converts implicitly to double?, so an unmeasured field gives null rather than
		/// zero. Four metric types share the message size, and any type not listed is resolved by
		/// the base class.
		/// </summary>
		public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.SyntheticNodeIMapAuthenticationTime:
					return _authenticationTimeMSec;
				case AvailablePartitionTestReportMetricType.SyntheticNodeIMapConnectTime:
					return _connectTimeMSec;
				case AvailablePartitionTestReportMetricType.SyntheticNodeIMapDnsTime:
					return _dnsTimeMSec;
				case AvailablePartitionTestReportMetricType.SyntheticNodeIMapWaitTime:
					return _waitTimeMSec;
				case AvailablePartitionTestReportMetricType.SyntheticNodeIMapLogoutTime:
					return _logoutTimeMSec;
				case AvailablePartitionTestReportMetricType.SyntheticNodeIMapSearchTime:
					return _searchTimeMSec;
				case AvailablePartitionTestReportMetricType.SyntheticNodeIMapListTime:
					return _listTimeMSec;
				case AvailablePartitionTestReportMetricType.SyntheticNodeIMapFetchTime:
					return _fetchTimeMSec;
				case AvailablePartitionTestReportMetricType.SyntheticNodeIMapSendTime:
					return _sendTimeMSec;
				case AvailablePartitionTestReportMetricType.SyntheticNodeIMapMessageSize:
				case AvailablePartitionTestReportMetricType.SyntheticNodeByteName:
				case AvailablePartitionTestReportMetricType.SyntheticNodeByteRaceName:
				case AvailablePartitionTestReportMetricType.SyntheticNodeTestMessageSize:
					return _messageSize;
				case AvailablePartitionTestReportMetricType.SyntheticNodeIMapResponseTime:
					return _responseTimeMSec;
				default:
					return base.GetMetricValue(metricType, helperData);
			}
		}

		/// <summary>
		/// Uses the same mapping as GetMetricValue, handing the chosen field to the static base
		/// helper. A metric added to one switch should be added to the other so values and
		/// aggregates agree.
		/// </summary>
		public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.SyntheticNodeIMapAuthenticationTime:
					return BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _authenticationTimeMSec);
				case AvailablePartitionTestReportMetricType.SyntheticNodeIMapConnectTime:
					return BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _connectTimeMSec);
				case AvailablePartitionTestReportMetricType.SyntheticNodeIMapDnsTime:
					return BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _dnsTimeMSec);
				case AvailablePartitionTestReportMetricType.SyntheticNodeIMapWaitTime:
					return BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _waitTimeMSec);
				case AvailablePartitionTestReportMetricType.SyntheticNodeIMapLogoutTime:
					return BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _logoutTimeMSec);
				case AvailablePartitionTestReportMetricType.SyntheticNodeIMapSearchTime:
					return BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _searchTimeMSec);
				case AvailablePartitionTestReportMetricType.SyntheticNodeIMapListTime:
					return BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _listTimeMSec);
				case AvailablePartitionTestReportMetricType.SyntheticNodeIMapFetchTime:
					return BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _fetchTimeMSec);
				case AvailablePartitionTestReportMetricType.SyntheticNodeIMapSendTime:
					return BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _sendTimeMSec);
				case AvailablePartitionTestReportMetricType.SyntheticNodeIMapMessageSize:
				case AvailablePartitionTestReportMetricType.SyntheticNodeByteName:
				case AvailablePartitionTestReportMetricType.SyntheticNodeByteRaceName:
				case AvailablePartitionTestReportMetricType.SyntheticNodeTestMessageSize:
					return BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _messageSize);
				case AvailablePartitionTestReportMetricType.SyntheticNodeIMapResponseTime:
					return BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _responseTimeMSec);
				default:
					return base.AggregateMeasurement(measurement, metricType, helperData);
			}
		}

		/// <summary>
		/// result starts null, and only a null result means the keyword was not handled. An
		/// unmeasured field gives an empty string, which still counts as handled. In the default
		/// branch the base's return value is ignored; only what it writes to result decides the
		/// answer.
		/// </summary>
		public override bool HandleMacros(string keyword, string[] parameters, out string result)
		{
			result = null;
			// Matching is against the lowercased keyword, so a macro constant containing capitals
			// could never match. The lowercased form is also what the base class receives.
			keyword = keyword.ToLowerInvariant();
			switch (keyword)
			{
				case MacroKeyTimingDns:
					result = _dnsTimeMSec == null ? string.Empty : _dnsTimeMSec.Value.ToString();
					break;
				case MacroKeyTimingConnect:
					result = _connectTimeMSec == null ? string.Empty : _connectTimeMSec.Value.ToString();
					break;
				case MacroKeyTimingWait:
					result = _waitTimeMSec == null ? string.Empty : _waitTimeMSec.Value.ToString();
					break;
				case MacroKeyTimingAuthentication:
					result = _authenticationTimeMSec == null ? string.Empty : _authenticationTimeMSec.Value.ToString();
					break;
				case MacroKeyTimingResponse:
					result = _responseTimeMSec == null ? string.Empty : _responseTimeMSec.Value.ToString();
					break;
				case MacroKeyTimingLogout:
					result = _logoutTimeMSec == null ? string.Empty : _logoutTimeMSec.Value.ToString();
					break;
				case MacroKeyTimingSend:
					result = _sendTimeMSec == null ? string.Empty : _sendTimeMSec.Value.ToString();
					break;
				case MacroKeyTimingSearch:
					result = _searchTimeMSec == null ? string.Empty : _searchTimeMSec.Value.ToString();
					break;
				case MacroKeyTimingList:
					result = _listTimeMSec == null ? string.Empty : _listTimeMSec.Value.ToString();
					break;
				case MacroKeyTimingFetch:
					result = _fetchTimeMSec == null ? string.Empty : _fetchTimeMSec.Value.ToString();
					break;
				// The byte-receive macro reports _messageSize.
				case MacroKeyByteReceive:
					result = _messageSize == null ? string.Empty : _messageSize.Value.ToString();
					break;
				default:
					base.HandleMacros(keyword, parameters, out result);
					break;				
			}
			return result != null;
		}

		/// <summary>
		/// Appends eleven header cells after the base headers. Their order must match
		/// GetMonitorContentAdditional cell for cell, or values appear under the wrong column.
		/// </summary>
		protected override string GetMonitorHeaderAdditional(MonitorFormat format)
		{
			HtmlWriter result = new HtmlWriter();
			result.Append(base.GetMonitorHeaderAdditional(format));
			result.Th("DNS<br/>Time").Th("Connect<br/>Time").Th("Wait<br/>Time").Th("Authenticaion<br/>Time")
				.Th("Response<br/>Time").Th("Logout<br/>Time").Th("Search<br/>Time")
				.Th("List<br/>Time").Th("Fetch<br/>Time").Th("Send<br/>Time").Th("Message<br/>Size");
			return result.ToString();
		}
		/// <summary>
		/// Values use format "n0" with the invariant culture, so 12345 becomes "12,345" whatever
		/// the server locale. A null value gives &amp;nbsp;, so the cell is not left empty and the
		/// columns stay aligned.
		/// </summary>
		protected override string GetMonitorContentAdditional(MonitorFormat format)
		{
			HtmlWriter result = new HtmlWriter();
			result.Append(base.GetMonitorContentAdditional(format));
			result.Td(_dnsTimeMSec.HasValue ? _dnsTimeMSec.Value .ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
				Td(_connectTimeMSec.HasValue ? _connectTimeMSec.Value .ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
				Td(_waitTimeMSec.HasValue ? _waitTimeMSec.Value .ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
				Td(_authenticationTimeMSec.HasValue ? _authenticationTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
				Td(_responseTimeMSec.HasValue ? _responseTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
				Td(_logoutTimeMSec.HasValue ? _logoutTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
				Td(_searchTimeMSec.HasValue ? _searchTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
				Td(_listTimeMSec.HasValue ? _listTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
				Td(_fetchTimeMSec.HasValue ? _fetchTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
				Td(_sendTimeMSec.HasValue ? _sendTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
				Td(_messageSize.HasValue ? _messageSize.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
			return result.ToString();
		}
	}
}
