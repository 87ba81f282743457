/*
 * Holds one MQTT monitor result: publish and subscribe times and sizes on top of the inherited
 * monitor record, plus an error code that the static IsError* helpers sort into failure
 * categories. The record is written and read as a JSON dictionary under short keys, written as one
 * text-file row after the base fields, and rendered as extra HTML table cells. Randomize fills the
 * record with generated data in a fixed order: base fields first, then unused inherited timings
 * are cleared, and publish and subscribe values are filled depending on the error code.
 * ResponseTimeMSec is computed from the normalized connect, publish and subscribe times.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	[DataContract]
	[Serializable]
	public class MqttData : BaseMonitorData, IEquatable<MqttData>
	{
		public const byte CurrentVersionValueMqtt = 1;
		/// <summary>The two page-content codes (see IsErrorPageContent) set when an alert is treated as a page failure.</summary>
		public const int ErrorCodePageContentTreatError = (int)AvailableMqttErrorCode.MqttInternal;
		public const int ErrorCodePageContentTreatServerUnavailable = (int)AvailableMqttErrorCode.MqttUnknown;

		public const string ClassName = "MqttData";

		public const string RandomizeVersionMqttKey = "MqttData.Version";

		public const string RandomizeErrorCodeKey = "MqttData.ErrorCode";

		public const string RandomizeSubscribeTimeMSecKey = "MqttData.SubscribeTime";

		public const string RandomizePublishTimeMSecKey = "MqttData.PublishTime";

		public const string RandomizePublishSizeKey = "MqttData.PublishSize";

		public const string RandomizeSubscribeSizeKey = "MqttData.SubscribeSize";

		private static readonly RandomizeParameter RandomizeVersionMqtt = new RandomizeParameter("MqttData.Version", 1L);

		/// <summary>
		/// The value list holds ten entries with 0 six times; 255 is also the code the ErrorCode
		/// setter stores for undefined values.
		/// </summary>
		private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter("MqttData.ErrorCode", 0L, 0L, 0L, 0L, 0L, 0L, 1L, 2L, 58L, 255L);

		private static readonly RandomizeParameter RandomizeSubscribeTimeMSec = new RandomizeParameter("MqttData.SubscribeTime", 1L, 1000L);

		private static readonly RandomizeParameter RandomizePublishTimeMSec = new RandomizeParameter("MqttData.PublishTime", 1L, 1000L);

		private static readonly RandomizeParameter RandomizePublishSize = new RandomizeParameter("MqttData.PublishSize", 1L, 1000L);

		private static readonly RandomizeParameter RandomizeSubscribeSize = new RandomizeParameter("MqttData.SubscribeSize", 1L, 1000L);

		/// <summary>
		/// Write and Read use these same key strings as literals, so a key has to change on both
		/// sides together or a written record won't read back.
		/// </summary>
		private const string JsonKeyVersionMqtt = "VM";

		private const string JsonKeyPublishSize = "PS";

		private const string JsonKeyPublishTime = "PT";

		private const string JsonKeySubscribeSize = "SS";

		private const string JsonKeySubscribeTime = "ST";

		/// <summary>
		/// Starts at 1, equal to CurrentVersionValueMqtt, so a fresh or cleared instance already
		/// carries the current version.
		/// </summary>
		private byte _versionMqtt = 1;

		private int? _publishSize;

		private int? _publishTimeMSec;

		private int? _subscribeSize;

		private int? _subscribeTimeMSec;

		[DataMember]
		public int? PublishSize
		{
			get
			{
				return _publishSize;
			}
			set
			{
				_publishSize = value;
			}
		}

		[DataMember]
		public int? PublishTimeMSec
		{
			get
			{
				return _publishTimeMSec;
			}
			set
			{
				_publishTimeMSec = value;
			}
		}

		/// <summary>
		/// A missing publish time stays null instead of normalizing to a number; ResponseTimeMSec
		/// and Write(TextFile) read this normalized form, not the raw field.
		/// </summary>
		public int? PublishTimeMSecNormalized
		{
			get
			{
				if (!_publishTimeMSec.HasValue)
				{
					return null;
				}
				return MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetNormalizedMSec(_publishTimeMSec.Value);
			}
		}

		[DataMember]
		public int? SubscribeSize
		{
			get
			{
				return _subscribeSize;
			}
			set
			{
				_subscribeSize = value;
			}
		}

		[DataMember]
		public int? SubscribeTimeMSec
		{
			get
			{
				return _subscribeTimeMSec;
			}
			set
			{
				_subscribeTimeMSec = value;
			}
		}

		public int? SubscribeTimeMSecNormalized
		{
			get
			{
				if (!_subscribeTimeMSec.HasValue)
				{
					return null;
				}
				return MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetNormalizedMSec(_subscribeTimeMSec.Value);
			}
		}

		public byte VersionMqtt
		{
			get
			{
				return _versionMqtt;
			}
			// Read assigns through this setter, so a version byte from stored data is checked
			// against supported version 1 before it is kept.
			private set
			{
				_versionMqtt = BaseVersionedData.ValidateVersionForReading(value, 1);
			}
		}

		/// <summary>
		/// Sets the version directly with no validation, unlike VersionMqtt.
		/// </summary>
		public byte VersionMqttForUnitTest
		{
			get
			{
				return _versionMqtt;
			}
			set
			{
				_versionMqtt = value;
			}
		}

		[DataMember]
		public override int ErrorCode
		{
			get
			{
				return base.ErrorCode;
			}
			set
			{
				// Only the low byte is checked but the full int is stored: for 300 the check uses
				// 44, and if 44 is a defined code the stored value stays 300. Any value whose low
				// byte is not defined is stored as 255.
				if (Enum.IsDefined(typeof(AvailableMqttErrorCode), (AvailableMqttErrorCode)(byte)value))
				{
					base.ErrorCode = value;
				}
				else
				{
					base.ErrorCode = 255;
				}
			}
		}

		public override bool HasConnectionFailure => IsErrorConnection(ErrorCode);

		public override bool HasDnsFailure => IsErrorDns(ErrorCode);

		public override bool HasPageContentFailure => IsErrorPageContent(ErrorCode);

		public bool HasPublishFailure => IsErrorPublish(ErrorCode);

		public bool HasSubscribeFailure => IsErrorSubscribe(ErrorCode);

		public override bool HasTimeoutFailure => IsErrorTimeout(ErrorCode);

		public override bool HasTransactionFailure => IsErrorTransaction(ErrorCode);

		/// <summary>
		/// Missing parts count as 0: with no connect time, the result is just normalized publish
		/// plus normalized subscribe. The setter forwards to the base, but this getter never reads
		/// what was set.
		/// </summary>
		public override int ResponseTimeMSec
		{
			get
			{
				return ConnectTimeMSecNormalized.GetValueOrDefault() + PublishTimeMSecNormalized.GetValueOrDefault() + SubscribeTimeMSecNormalized.GetValueOrDefault();
			}
			set
			{
				base.ResponseTimeMSec = value;
			}
		}

		public MqttData()
		{
		}

		public MqttData(IPAddress address, AvailableMqttErrorCode errorCode)
			: base(address, (int)errorCode)
		{
		}

		/// <summary>
		/// Base fields are copied first, then the version and all four measurement fields; Clone
		/// relies on this for a full copy.
		/// </summary>
		public MqttData(MqttData copyFrom)
			: base(copyFrom)
		{
			_versionMqtt = copyFrom._versionMqtt;
			_subscribeSize = copyFrom._subscribeSize;
			_publishTimeMSec = copyFrom._publishTimeMSec;
			_subscribeTimeMSec = copyFrom._subscribeTimeMSec;
			_publishSize = copyFrom._publishSize;
		}

		/// <summary>
		/// Base parameters are always taken for base version 2, whatever version is asked for; only
		/// the MQTT layer uses the requested version, with current version 1 under the
		/// "MqttData.Version" key.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			IDictionary<string, RandomizeParameter> versionParameters = BaseMonitorData.GetVersionParameters(2, parameters);
			return RandomizeUtility.GetVersionParameters(version, versionParameters, 1, "MqttData.Version");
		}

		[SuppressMessage("Microsoft.Design", "CA1024")]
		public static string GetCsvHeader()
		{
			// Four columns are appended to the base header; Write(TextFile) emits four fields
			// after the base ones.
			return BaseMonitorData.GetCsvHeader() + ",pub-time,pub-size,sub-time,sub-size";
		}

		/// <summary>
		/// Each int overload casts to byte before comparing, so only the low 8 bits decide the
		/// category, the same as in the ErrorCode setter.
		/// </summary>
		public static bool IsErrorDns(int errorCode)
		{
			return IsErrorDns((AvailableMqttErrorCode)(byte)errorCode);
		}

		public static bool IsErrorDns(AvailableMqttErrorCode errorCode)
		{
			return errorCode == AvailableMqttErrorCode.MqttDns;
		}

		public static bool IsErrorConnection(int errorCode)
		{
			return IsErrorConnection((AvailableMqttErrorCode)(byte)errorCode);
		}

		public static bool IsErrorConnection(AvailableMqttErrorCode errorCode)
		{
			return errorCode == AvailableMqttErrorCode.MqttConnect;
		}

		public static bool IsErrorPageContent(int errorCode)
		{
			return IsErrorPageContent((AvailableMqttErrorCode)(byte)errorCode);
		}

		/// <summary>
		/// True for exactly the two codes behind ErrorCodePageContentTreatError and
		/// ErrorCodePageContentTreatServerUnavailable.
		/// </summary>
		public static bool IsErrorPageContent(AvailableMqttErrorCode errorCode)
		{
			if (errorCode == AvailableMqttErrorCode.MqttUnknown || errorCode == AvailableMqttErrorCode.MqttInternal)
			{
				return true;
			}
			return false;
		}

		public static bool IsErrorPublish(int errorCode)
		{
			return IsErrorPublish((AvailableMqttErrorCode)(byte)errorCode);
		}

		public static bool IsErrorPublish(AvailableMqttErrorCode errorCode)
		{
			return errorCode == AvailableMqttErrorCode.MqttPublish;
		}

		public static bool IsErrorSubscribe(int errorCode)
		{
			return IsErrorSubscribe((AvailableMqttErrorCode)(byte)errorCode);
		}

		public static bool IsErrorSubscribe(AvailableMqttErrorCode errorCode)
		{
			return errorCode == AvailableMqttErrorCode.MqttSubscribe;
		}

		public static bool IsErrorTimeout(int errorCode)
		{
			return IsErrorTimeout((AvailableMqttErrorCode)(byte)errorCode);
		}

		public static bool IsErrorTimeout(AvailableMqttErrorCode errorCode)
		{
			return errorCode == AvailableMqttErrorCode.MqttTimeout;
		}

		/// <summary>
		/// Invalid-topic and invalid-request codes get static checks here but no Has* property.
		/// </summary>
		public static bool IsErrorInvalidTopic(int errorCode)
		{
			return IsErrorInvalidTopic((AvailableMqttErrorCode)(byte)errorCode);
		}

		public static bool IsErrorInvalidTopic(AvailableMqttErrorCode errorCode)
		{
			return errorCode == AvailableMqttErrorCode.MqttInvalidTopic;
		}

		public static bool IsErrorInvalidRequest(int errorCode)
		{
			return IsErrorInvalidRequest((AvailableMqttErrorCode)(byte)errorCode);
		}

		public static bool IsErrorInvalidRequest(AvailableMqttErrorCode errorCode)
		{
			return errorCode == AvailableMqttErrorCode.MqttInvalidRequest;
		}

		public static bool IsErrorTransaction(int errorCode)
		{
			return IsErrorTransaction((AvailableMqttErrorCode)(byte)errorCode);
		}

		/// <summary>
		/// Four codes count as transaction failures: transaction failed, SSL protocol, protocol and
		/// network.
		/// </summary>
		public static bool IsErrorTransaction(AvailableMqttErrorCode errorCode)
		{
			bool result = false;
			if (errorCode == AvailableMqttErrorCode.MqttTransactionFailed || errorCode == AvailableMqttErrorCode.MqttSslProtocol || errorCode == AvailableMqttErrorCode.MqttProtocol || errorCode == AvailableMqttErrorCode.MqttNetwork)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Only values that are present are appended; times go through GetTimingString in raw form,
		/// not normalized.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(base.ToString());
			if (_publishTimeMSec.HasValue)
			{
				sb.AppendFormat(CultureInfo.InvariantCulture, ", pub_time={0}", MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetTimingString(_publishTimeMSec.Value, true));
			}
			if (_publishSize.HasValue)
			{
				sb.AppendFormat(CultureInfo.InvariantCulture, ", pub_size={0}", _publishSize);
			}
			if (_subscribeTimeMSec.HasValue)
			{
				sb.AppendFormat(CultureInfo.InvariantCulture, ", sub_time={0}", MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetTimingString(_subscribeTimeMSec.Value, true));
			}
			if (_subscribeSize.HasValue)
			{
				sb.AppendFormat(CultureInfo.InvariantCulture, ", sub_size={0}", _subscribeSize);
			}
			return sb.ToString();
		}

		public override object Clone()
		{
			return new MqttData(this);
		}

		/// <summary>
		/// VM is added with 1 as its default argument, the same default Read uses when the key is
		/// absent.
		/// </summary>
		public override void Write(IDictionary<string, JsonObject> writer)
		{
			base.Write(writer);
			new JsonSerializationBuilder(writer).AddEntry("VM", _versionMqtt, (byte)1).AddEntry("PS", _publishSize).AddEntry("PT", _publishTimeMSec)
				.AddEntry("SS", _subscribeSize)
				.AddEntry("ST", _subscribeTimeMSec);
		}

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			// Base keys are read first; the version goes through the validating VersionMqtt setter
			// while the four nullable fields are assigned directly.
			base.Read(reader);
			JsonDeserializer builder = new JsonDeserializer(reader);
			VersionMqtt = builder.GetByte("VM", 1);
			_publishSize = builder.GetIntNullable("PS");
			_publishTimeMSec = builder.GetIntNullable("PT");
			_subscribeSize = builder.GetIntNullable("SS");
			_subscribeTimeMSec = builder.GetIntNullable("ST");
		}

		public override void Write(TextFile writer)
		{
			base.Write(writer);
			// Times are written normalized and sizes raw; a missing value becomes an empty field
			// so later columns keep their positions.
			writer.WriteNextField(_publishTimeMSec.HasValue ? PublishTimeMSecNormalized.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
			writer.WriteNextField(_publishSize.HasValue ? _publishSize.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
			writer.WriteNextField(_subscribeSize.HasValue ? _subscribeSize.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
			writer.WriteNextField(_subscribeTimeMSec.HasValue ? SubscribeTimeMSecNormalized.Value.ToString(CultureInfo.InvariantCulture) : string.Empty, true);
		}

		public override string GetMonitorHeaderAdditional(MonitorFormat format)
		{
			return new HtmlWriter().Append(base.GetMonitorHeaderAdditional(format)).Th("Publish<br/>Time (msec)").Th("Publish<br>Size (bytes)")
				.Th("Subscribe<br/>Time (msec)")
				.Th("Subscribee<br/>Size (bytes)")
				.ToString();
		}

		public override string GetMonitorContentAdditional(MonitorFormat format)
		{
			// A null time is passed to GetTimingString as 0, with &nbsp; used if it returns null;
			// sizes appear only when above 0, grouped by "{0:n0}", so 12345 shows as "12,345".
			return new HtmlWriter().Append(base.GetMonitorContentAdditional(format)).Td(MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetTimingString(_publishTimeMSec.GetValueOrDefault(), false, false) ?? "&nbsp;", "right").Td((0 < _publishSize.GetValueOrDefault()) ? string.Format(CultureInfo.InvariantCulture, "{0:n0}", _publishSize.Value) : "&nbsp;", "right")
				.Td(MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetTimingString(_subscribeTimeMSec.GetValueOrDefault(), false, false) ?? "&nbsp;", "right")
				.Td((0 < _subscribeSize.GetValueOrDefault()) ? string.Format(CultureInfo.InvariantCulture, "{0:n0}", _subscribeSize.Value) : "&nbsp;", "right")
				.ToString();
		}

		public bool Equals(MqttData other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}
			// When either side was read from non-binary raw data the MQTT version is left out of
			// the comparison; the base comparison and all four measurements are always checked.
			bool eitherHadUnsupportedVersionAndNotParsedFromBinary = IsReadFromNonBinaryRawData || other.IsReadFromNonBinaryRawData;
			bool result = base.Equals(other) && (eitherHadUnsupportedVersionAndNotParsedFromBinary || _versionMqtt.Equals(other._versionMqtt)) && ObjectUtility.Equals(_publishTimeMSec, other._publishTimeMSec) && ObjectUtility.Equals(_publishSize, other._publishSize) && ObjectUtility.Equals(_subscribeTimeMSec, other._subscribeTimeMSec) && ObjectUtility.Equals(_subscribeSize, other._subscribeSize);
			return result;
		}

		protected override int GetRandomizedErrorCode(IDictionary<string, RandomizeParameter> parameters)
		{
			// Draws the error code as a byte from the parameters, using RandomizeErrorCode for its
			// values.
			return RandomizeUtility.RandomByte(parameters, RandomizeErrorCode);
		}

		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);
			// These inherited timings and sizes are cleared so a generated MQTT record carries
			// only connect, publish and subscribe measurements.
			AuthenticationTimeMSec = null;
			SslTimeMSec = null;
			SendTimeMSec = null;
			WaitTimeMSec = null;
			ReceiveTimeMSec = null;
			UploadSize = null;
			DownloadSize = null;
			// The failure checks read ErrorCode as it stands after base.Randomize. A subscribe
			// failure still gets publish values but no subscribe values; a publish failure gets
			// neither. Skipped fields keep whatever they held before.
			if (!HasPublishFailure)
			{
				_publishTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizePublishTimeMSec);
				_publishSize = RandomizeUtility.RandomInt(parameters, RandomizePublishSize);
				if (!HasSubscribeFailure)
				{
					_subscribeSize = RandomizeUtility.RandomInt(parameters, RandomizeSubscribeSize);
					_subscribeTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSubscribeTimeMSec);
				}
			}
		}

		/// <summary>
		/// Resets the four measurements after the base reset; the MQTT version is kept.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			_publishSize = null;
			_publishTimeMSec = null;
			_subscribeSize = null;
			_subscribeTimeMSec = null;
		}

		public override void ValidateVersion()
		{
			// Base version check first, then VersionMqtt against supported version 1.
			base.ValidateVersion();
			BinaryFileUtility.ValidateVersion(this, "VersionMqtt", VersionMqtt, 1);
		}
	}
}
