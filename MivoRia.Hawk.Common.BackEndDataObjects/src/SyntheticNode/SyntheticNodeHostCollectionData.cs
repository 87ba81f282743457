using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// Represents host collection data from a synthetic node or capture.
	/// </summary>
	[CPDataContract((ushort) DataObjectType.SyntheticNodeHostCollection)]
	[DataContract()]
	public class SyntheticNodeHostCollectionData : BaseZoneData, IComparable<SyntheticNodeHostCollectionData>,
		IEquatable<SyntheticNodeHostCollectionData>
	{
		/************************************************************************/
		// these have to be ok for function names and XML.
		/************************************************************************/
		/// <summary>
		/// Current version when version is not provided.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1709")]
		public const byte CurrentVersionValueHostCollection = 3;

		/// <summary>
		/// The class name for logging.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1709")]
		private const String ThisClass = "SyntheticNodeHostCollectionData";
		#region Config Keys
		/// <summary>
		/// Randomize key for Version.
		/// </summary>
		public const String RandomizeVersionHostCollectionKey = ThisClass + ".Version";
		/// <summary>
		/// Randomize key for Name.
		/// </summary>
		public const String RandomizeNameKey = ThisClass + ".Name";
		/// <summary>
		/// Randomize key for DnsTimeMSec.
		/// </summary>
		public const String RandomizeDnsTimeMSecKey = ThisClass + ".DnsTimeMSec";
		/// <summary>
		/// Randomize key for ConnectTimeMSec.
		/// </summary>
		public const String RandomizeConnectTimeMSecKey = ThisClass + ".ConnectTimeMSec";
		/// <summary>
		/// Randomize key for IsSsl.  SslTimeMSec will also be randomized according to this.
		/// </summary>
		public const String RandomizeIsSslKey = ThisClass + ".IsSsl";
		/// <summary>
		/// Randomize key for SendTimeMSec.
		/// </summary>
		public const String RandomizeSendTimeMSecKey = ThisClass + ".SendTimeMSec";
		/// <summary>
		/// Randomize key for SslTimeMSec.
		/// </summary>
		public const String RandomizeSslTimeMSecKey = ThisClass + ".SslTimeMSec";
		/// <summary>
		/// Randomize key for StoreNameByHash.
		/// </summary>
		public const String RandomizeStoreNameByHashKey = ThisClass + ".StoreNameByHash";
		/// <summary>
		/// Randomize key for WaitTimeMSec.
		/// </summary>
		public const String RandomizeWaitTimeMSecKey = ThisClass + ".WaitTimeMSec";
		/// <summary>
		/// Randomize key for ReceiveTimeMSec.
		/// </summary>
		public const String RandomizeReceiveTimeMSecKey = ThisClass + ".ReceiveTimeMSec";
		#endregion

		#region Randomize Parameters
		/// <summary>
		/// Randomize parameter for Version.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersionHostCollection = new RandomizeParameter(RandomizeVersionHostCollectionKey, new long[] { CurrentVersionValueHostCollection });
		/// <summary>
		/// Randomize parameter for Name.
		/// </summary>
		private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.Lower, 8, 24);
		/// <summary>
		/// Randomize parameter for DnsTimeMSec.
		/// </summary>
		private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, 0L, 3000L);
		/// <summary>
		/// Randomize parameter for ConnectTimeMSec.
		/// </summary>
		private static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter(RandomizeConnectTimeMSecKey, 0L, 2000L);
		/// <summary>
		/// Randomize parameter for IsSsl.
		/// </summary>
		private static readonly RandomizeParameter RandomizeIsSsl = new RandomizeParameter(RandomizeIsSslKey, new long[] { 0L, 0L, 0L, 0L, 1L });
		/// <summary>
		/// Randomize parameter for SendTimeMSec.
		/// </summary>
		private static readonly RandomizeParameter RandomizeSendTimeMSec = new RandomizeParameter(RandomizeSendTimeMSecKey, 0L, 500L);
		/// <summary>
		/// Randomize parameter for SslTimeMSec.
		/// </summary>
		private static readonly RandomizeParameter RandomizeSslTimeMSec = new RandomizeParameter(RandomizeSslTimeMSecKey, 0L, 5000L);
		/// <summary>
		/// Randomize parameter for StoreNameByHash.
		/// </summary>
		private static readonly RandomizeParameter RandomizeStoreNameByHash = new BooleanRandomizeParameter(RandomizeStoreNameByHashKey);
		/// <summary>
		/// Randomize parameter for WaitTimeMSec.
		/// </summary>
		private static readonly RandomizeParameter RandomizeWaitTimeMSec = new RandomizeParameter(RandomizeWaitTimeMSecKey, 0L, 5000L);
		/// <summary>
		/// Randomize parameter for ReceiveTimeMSec.
		/// </summary>
		private static readonly RandomizeParameter RandomizeReceiveTimeMSec = new RandomizeParameter(RandomizeReceiveTimeMSecKey, 0L, 5000L);
		#endregion

		/// <summary>
		/// Max length for host collection name.
		/// </summary>
		public const int MaxHostCollectionNameLength = 64;

		#region Keys (Resource Collection)
		/// <summary>
		/// JSON	Resource Collection
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1709")]
		internal const String JsonKeyHostCollection = "HostCollection";
		/// <summary>
		/// JSON "Name" sub key.
		/// </summary>
		private const String JsonSubKeyName = "Name";
		/// <summary>
		/// JSON "DnsTimeMSec" sub key.
		/// </summary>
		private const String JsonSubKeyDnsTimeMSec = "Dns";
		/// <summary>
		/// JSON "ConnectTimeMSec" sub key.
		/// </summary>
		private const String JsonSubKeyConnectTimeMSec = "Connect";
		/// <summary>
		/// JSON "SslTimeMSec" sub key.
		/// </summary>
		private const String JsonSubKeySslTimeMSec = "Ssl";
		/// <summary>
		/// JSON "SendTimeMSec" sub key.
		/// </summary>
		private const String JsonSubKeySendTimeMSec = "Send";
		/// <summary>
		/// JSON "WaitTimeMSec" sub key.
		/// </summary>
		private const String JsonSubKeyWaitTimeMSec = "Wait";
		/// <summary>
		/// JSON "ReceiveTimeMSec" sub key.
		/// </summary>
		private const String JsonSubKeyReceiveTimeMSec = "Load";
		/// <summary>
		/// JSON	Resource Collection		Version
		/// </summary>
		private const String JsonKeyVersionHostCollectionAbbr = "V";
		/// <summary>
		/// JSON	Resource Collection		Connect Time (MS)
		/// </summary>
		private const String JsonKeyConnectTimeMSecAbbr = "CT";
		/// <summary>
		/// JSON	Resource Collection		DNS Time (MS)
		/// </summary>
		private const String JsonKeyDnsTimeMSecAbbr = "DT";
		/// <summary>
		/// JSON	Resource Collection		Name
		/// </summary>
		private const String JsonKeyNameAbbr = "N";
		/// <summary>
		/// JSON	Resource Collection		Receive Time (MS):
		/// </summary>
		private const String JsonKeyReceiveTimeMSecAbbr = "RT";
		/// <summary>
		///	JSON	Resource Collection		Send Time (MS)
		/// </summary>
		private const String JsonKeySendTimeMSecAbbr = "ST";
		/// <summary>
		/// JSON	Resource Collection		SSL Time (MS)
		/// </summary>
		private const String JsonKeySslTimeMSecAbbr = "SslT";
		/// <summary>
		/// JSON	Resource Collection		Wait Time (MS)
		/// </summary>
		private const String JsonKeyWaitTimeMSecAbbr = "WT";
		#endregion

		#region Member ByteKey
		/// <summary>
		/// ProtoBuf	ByteKey	Resource Version.  Version 1 stored host info (now stored at resource collection level).
		/// </summary>
		private const byte ByteKeyVersionHostCollection = 0;
		/// <summary>
		/// ProtoBuf	ByteKey	Resource Collection		Connect Time (MS)
		/// </summary>
		private const byte ByteKeyConnectTimeMSec = 1;
		/// <summary>
		/// ProtoBuf	ByteKey	Resource Collection		DNS Time (MS)
		/// </summary>
		private const byte ByteKeyDnsTimeMSec = 2;
		/// <summary>
		/// ProtoBuf	ByteKey	Resource Collection		Name
		/// </summary>
		private const byte ByteKeyName = 3;
		/// <summary>
		/// ProtoBuf	ByteKey	Resource Collection		Receive Time (MS)
		/// </summary>
		private const byte ByteKeyReceiveTimeMSec = 4;
		/// <summary>
		/// ProtoBuf	ByteKey	Resource Collection		Send Time (MS)
		/// </summary>
		private const byte ByteKeySendTimeMSec = 5;
		/// <summary>
		/// ProtoBuf	ByteKey	Resource Collection		SSL Time (MS)
		/// </summary>
		private const byte ByteKeySslTimeMSec = 6;
		/// <summary>
		/// ProtoBuf	ByteKey	Resource Collection		Wait Time (MS)
		/// </summary>
		private const byte ByteKeyWaitTimeMSec = 7;
		#endregion

		/// <summary>
		/// Max name length.  Max amount to store.  If it's too long it will be truncated.
		/// </summary>
		private const byte NameMaxLength = 255;

		/// <summary>
		/// Store name by hash.
		/// </summary>
		private bool _storeNameByHash;
		/// <summary>
		/// Host name for collection (e.g. Collection ID).  
		/// Could be host name or other string for an agent or public source.
		/// </summary>
		private String _name;
		/// <summary>
		/// Time for DNS.
		/// </summary>
		private int _dnsTimeMSec;
		/// <summary>
		/// Time for connect.
		/// </summary>
		private int _connectTimeMSec;
		/// <summary>
		/// Time for SSL.
		/// </summary>
		private int? _sslTimeMSec;
		/// <summary>
		/// Time to send.
		/// </summary>
		private int _sendTimeMSec;
		/// <summary>
		/// Time to wait for response.
		/// </summary>
		private int _waitTimeMSec;
		/// <summary>
		/// Time to receive.
		/// </summary>
		private int _receiveTimeMSec;

		/// <summary>
		/// DJB2 hash of the name.
		/// </summary>
		private ulong? _hostHashDJB2;
		/// <summary>
		/// Read from binary.
		/// </summary>
		private bool _isBinary;

		/// <summary>
		/// Load time set via override.
		/// </summary>
		private int? _loadTimeMSecOverride;

		/// <summary>
		/// Host collection data version.
		/// </summary>
		private byte _versionHostCollection = CurrentVersionValueHostCollection;

		/// <summary>
		/// Gets or sets connection time in milliseconds.
		/// </summary>
		[
		CPMember(ByteKeyConnectTimeMSec, JsonKey = JsonKeyConnectTimeMSecAbbr)
		]
		[DataMember]
		public int ConnectTimeMSec
		{
			get { return _connectTimeMSec; }
			set { _connectTimeMSec = value; }
		}

		/// <summary>
		/// Gets normalized connection time in milliseconds.  This is appropriate for performance summaries.
		/// </summary>
		public int ConnectTimeMSecNormalized
		{
			get { return BaseWaterfallMetric.GetNormalizedMSec(_connectTimeMSec); }
		}

		/// <summary>
		/// Gets or sets DNS time in milliseconds.
		/// </summary>
		[
		CPMember(ByteKeyDnsTimeMSec, JsonKey = JsonKeyDnsTimeMSecAbbr)
		]
		[DataMember]
		public int DnsTimeMSec
		{
			get { return _dnsTimeMSec; }
			set { _dnsTimeMSec = value; }
		}

		/// <summary>
		/// Gets normalized DNS time in milliseconds.  This is appropriate for performance summaries.
		/// </summary>
		public int DnsTimeMSecNormalized
		{
			get { return BaseWaterfallMetric.GetNormalizedMSec(_dnsTimeMSec); }
		}

		/// <summary>
		/// Gets host name hash - case-insensitive DJB2.
		/// </summary>
		public ulong HostHashDJB2
		{
			get { return _hostHashDJB2 ?? 0uL; }
		}

		/// <summary>
		/// Gets or sets load time in milliseconds.
		/// </summary>
		[DataMember]
		public int LoadTimeMSec
		{
			// Load time is the sum of the six phases, with a missing SSL time counting as zero,
			// unless an override is set. The setter ignores its value, so assigning to this
			// property has no effect; use LoadTimeMSecOverride instead.
			get { return _loadTimeMSecOverride ?? BaseWaterfallMetric.GetDenormalizedSumMSec(new int[] { _dnsTimeMSec, _connectTimeMSec, _sslTimeMSec ?? 0, _sendTimeMSec, _waitTimeMSec, _receiveTimeMSec }); }
			set { }
		}

		/// <summary>
		/// Gets normalized load time in milliseconds.  This is appropriate for performance summaries.
		/// </summary>
		public int LoadTimeMSecNormalized
		{
			get { return BaseWaterfallMetric.GetNormalizedMSec(LoadTimeMSec); }
		}

		/// <summary>
		/// Gets or sets load time in milliseconds.
		/// </summary>
		public int? LoadTimeMSecOverride
		{
			get { return _loadTimeMSecOverride; }
			set { _loadTimeMSecOverride = value; }
		}

		/// <summary>
		/// Gets or sets host name for collection (e.g. Collection ID).  
		/// Could be host name or other string for an agent or public source.
		/// </summary>
		[DataMember]
		public String Name
		{
			get { return _name; }
			set
			{
				// Setting an equal value leaves the name and hash as they are; a new name is
				// normalized and, when hashing is on, the hash is refreshed and the version is
				// raised to current.
				if (!String.Equals(_name, value))
				{
					_name = GetHostCollectionName(value);

					if (_storeNameByHash)
					{
						UpdateNameHash(true, true);
					}
				}
			}
		}

		/// <summary>
		/// Raw name for compatibility between versions.  Use Name for access.
		/// </summary>
		[
		CPMember(ByteKeyName, JsonKey = JsonKeyNameAbbr, Max = NameMaxLength)
		]
		public String NameForSerialization
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Gets or sets receive time in milliseconds.
		/// </summary>
		[
		CPMember(ByteKeyReceiveTimeMSec, JsonKey = JsonKeyReceiveTimeMSecAbbr)
		]
		[DataMember]
		public int ReceiveTimeMSec
		{
			get { return _receiveTimeMSec; }
			set { _receiveTimeMSec = value; }
		}

		/// <summary>
		/// Gets normalized receive time in milliseconds.  This is appropriate for performance summaries.
		/// </summary>
		public int ReceiveTimeMSecNormalized
		{
			get { return BaseWaterfallMetric.GetNormalizedMSec(_receiveTimeMSec); }
		}

		/// <summary>
		/// Gets or sets time to send in milliseconds.
		/// </summary>
		[
		CPMember(ByteKeySendTimeMSec, JsonKey = JsonKeySendTimeMSecAbbr)
		]
		[DataMember]
		public int SendTimeMSec
		{
			get { return _sendTimeMSec; }
			set { _sendTimeMSec = value; }
		}

		/// <summary>
		/// Gets normalized send time in milliseconds.  This is appropriate for performance summaries.
		/// </summary>
		public int SendTimeMSecNormalized
		{
			get { return BaseWaterfallMetric.GetNormalizedMSec(_sendTimeMSec); }
		}

		/// <summary>
		/// Gets or sets whether to store the name by hash.
		/// </summary>
		public bool StoreNameByHash
		{
			get { return _storeNameByHash; }
			set { _storeNameByHash = value; }
		}

		/// <summary>
		/// Gets or sets ssl time in milliseconds.
		/// </summary>
		[
		CPMember(ByteKeySslTimeMSec, JsonKey = JsonKeySslTimeMSecAbbr)
		]
		[DataMember]
		public int? SslTimeMSec
		{
			get { return _sslTimeMSec; }
			set { _sslTimeMSec = value; }
		}

		/// <summary>
		/// Gets normalized ssl time in milliseconds.  This is appropriate for performance summaries.
		/// </summary>
		public int SslTimeMSecNormalized
		{
			get { return BaseWaterfallMetric.GetNormalizedMSec(_sslTimeMSec ?? 0); }
		}

		/// <summary>
		/// Gets or sets host collection data version.
		/// </summary>
		[
		CPMember(ByteKeyVersionHostCollection, CurrentVersion = CurrentVersionValueHostCollection, JsonKey = JsonKeyVersionHostCollectionAbbr)
		]
		[IgnoreDataMember]
		public byte VersionHostCollection
		{
			get { return _versionHostCollection; }
			// Incoming versions are checked against the current version; unit tests use
			// VersionHostCollectionForUnitTest to set a value without that check.
			set { _versionHostCollection = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueHostCollection); }
		}

		/// <summary>
		/// Version access just for use in unit tests.
		/// </summary>
		public byte VersionHostCollectionForUnitTest
		{
			get { return _versionHostCollection; }
			set { _versionHostCollection = value; }
		}

		/// <summary>
		/// Gets wait and receive time in milliseconds summed together.
		/// </summary>
		public int WaitReceiveTimeMSec
		{
			get { return BaseWaterfallMetric.GetDenormalizedSumMSec(new int[] { _waitTimeMSec, _receiveTimeMSec }); }
		}

		/// <summary>
		/// Gets normalized wait and receive time in milliseconds summed together.
		/// </summary>
		public int WaitReceiveTimeMSecNormalized
		{
			get { return BaseWaterfallMetric.GetNormalizedMSec(WaitReceiveTimeMSec); }
		}

		/// <summary>
		/// Gets or sets wait time in milliseconds.
		/// </summary>
		[
		CPMember(ByteKeyWaitTimeMSec, JsonKey = JsonKeyWaitTimeMSecAbbr)
		]
		[DataMember]
		public int WaitTimeMSec
		{
			get { return _waitTimeMSec; }
			set { _waitTimeMSec = value; }
		}

		/// <summary>
		/// Gets normalized wait time in milliseconds.  This is appropriate for performance summaries.
		/// </summary>
		public int WaitTimeMSecNormalized
		{
			get { return BaseWaterfallMetric.GetNormalizedMSec(_waitTimeMSec); }
		}

		/// <summary>
		/// Gets current version of JSON format - for overloading.
		/// </summary>
		public override byte JsonVersion { get { return 1; } }

		/// <summary>
		/// Gets or sets the key.
		/// </summary>
		public override Object Key { get { return KeyString; } }

		/// <summary>
		/// Gets or sets the string key.
		/// </summary>
		public String KeyString { get { return _name ?? String.Empty; } }

		/// <summary>
		/// Gets indexes like Country, Test Type, etc.
		/// </summary>
		public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
		{
			get
			{
				List<AvailableLightCustomReportNonDateKey> listToReturn = new List<AvailableLightCustomReportNonDateKey>();
				// first so this will be primary/default result
				listToReturn.Add(AvailableLightCustomReportNonDateKey.SyntheticNodeHostCollection);
				listToReturn.AddRange(base.RegisteredDimensions);
				return listToReturn;
			}
		}

		/// <summary>
		/// Gets indexes like Country, Test Type, etc.
		/// </summary>
		public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
		{
			get
			{
				List<AvailablePartitionTestReportMetricType> listToReturn = new List<AvailablePartitionTestReportMetricType>();
				// first so this will be primary/default result
				listToReturn.Add(AvailablePartitionTestReportMetricType.TimeConnect);
				listToReturn.Add(AvailablePartitionTestReportMetricType.TimeDns);
				listToReturn.Add(AvailablePartitionTestReportMetricType.TimeReceive);
				listToReturn.Add(AvailablePartitionTestReportMetricType.TimeSend);
				listToReturn.Add(AvailablePartitionTestReportMetricType.TimeSslNegotiate);
				listToReturn.Add(AvailablePartitionTestReportMetricType.TimeLoad);
				listToReturn.Add(AvailablePartitionTestReportMetricType.TimeWait);
				listToReturn.Add(AvailablePartitionTestReportMetricType.TimeWaitReceive);

				listToReturn.AddRange(base.RegisteredMetrics);
				return listToReturn;
			}
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public SyntheticNodeHostCollectionData()
		{
		}

		/// <summary>
		/// Standard constructor with host name as initializer function.
		/// </summary>
		public SyntheticNodeHostCollectionData(String name)
		{
			Name = name;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		public SyntheticNodeHostCollectionData(SyntheticNodeHostCollectionData copyFrom)
			: base(copyFrom)
		{
			// _isBinary and _loadTimeMSecOverride are not copied, so a copy starts with neither.
			_connectTimeMSec = copyFrom._connectTimeMSec;
			_dnsTimeMSec = copyFrom._dnsTimeMSec;
			_name = copyFrom._name;
			_storeNameByHash = copyFrom._storeNameByHash;
			_hostHashDJB2 = copyFrom._hostHashDJB2;
			_receiveTimeMSec = copyFrom._receiveTimeMSec;
			_sslTimeMSec = copyFrom._sslTimeMSec;
			_sendTimeMSec = copyFrom._sendTimeMSec;
			_versionHostCollection = copyFrom._versionHostCollection;
			_waitTimeMSec = copyFrom._waitTimeMSec;
		}

		/// <summary>
		/// Gets the randomization info (see property code for context).
		/// </summary>
		/// <param name="version">Version for which parameters should be set.</param>
		/// <param name="parameters">Input parameters.</param>
		/// <returns>Normalized parameters.</returns>
		public static IDictionary<String, RandomizeParameter> GetVersionParameters(
			 byte version,
			 IDictionary<String, RandomizeParameter> parameters)
		{
			// The base parameters are resolved for base version 5 before the host collection
			// version is applied.
			parameters = BaseZoneData.GetVersionParameters(5, parameters);

			return RandomizeUtility.GetVersionParameters(
				version,
				parameters,
				CurrentVersionValueHostCollection,
				RandomizeVersionHostCollectionKey);
		}

		/// <summary>
		/// Gets a normalized host collection name from a Uri.
		/// </summary>
		/// <param name="uri">Uri.</param>
		/// <returns>Normalized name.</returns>
		public static String GetHostCollectionName(Uri uri)
		{
			return GetHostCollectionName(uri.Authority);
		}

		/// <summary>
		/// Gets a normalized host collection name from a full hostname.
		/// </summary>
		/// <param name="name">Host name.</param>
		/// <returns>Normalized name.</returns>
		[SuppressMessage("Microsoft.Design", "CA1057")]
		public static String GetHostCollectionName(String name)
		{
			// A null or empty name yields an empty string, never null.
			String result = String.Empty;

			if (!String.IsNullOrEmpty(name))
			{
				// look for ending of hostname.  usually this leaves example1005.net, for example
				if (name.Length <= MaxHostCollectionNameLength)
				{
					result = name;
				}
				else
				{
					// need to trim apex
					name = name.Substring(name.Length - MaxHostCollectionNameLength);
					int index = name.IndexOf('.');

					// A dot that is absent or sits at the very end leaves the 64 character tail as
					// it is.
					if (0 <= index && index < name.Length-1)
					{
						result = name.Substring(index);
					}
					else
					{
						result = name;
					}
				}

				// Every result, whether short or cut, passes through host name validation.
				result = (BaseSyntheticNodeRawData.ValidateHostName(result));
			}

			return result;
		}

		#region BaseMonitorableResultEntry Overrides
		/// <summary>
		/// Compare to another object.
		/// </summary>
		/// <param name="other">Object to compare with.</param>
		/// <returns>0 if equal, -1 if less than, + 1 if greater than, or, sorting info for UI.</returns>
		public override Int32 CompareTo(Object other)
		{
			SyntheticNodeHostCollectionData otherObj = other as SyntheticNodeHostCollectionData;

			if (otherObj != null)
			{
				return CompareTo(otherObj);
			}

			// A null or foreign object always sorts before this one.
			return -1;
		}

		/// <summary>
		/// See IComparable of SyntheticNodeHostCollectionData.
		/// </summary>
		/// <param name="other">Object to compare to.</param>
		/// <returns>Greater or less than 0.</returns>
		public int CompareTo(SyntheticNodeHostCollectionData other)
		{
			// Names are compared ignoring case, which matches the case-insensitive hash.
			int result = String.Compare(_name, other._name, true);
			return result;
		}

		/// <summary>
		/// Converts to a string.
		/// </summary>
		/// <returns>Host as a string.</returns>
		public override String ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendFormat(CultureInfo.InvariantCulture, "{0} - {1}", !String.IsNullOrEmpty(_name) ? _name : "(OTHER)", base.ToString());

			if (_dnsTimeMSec != 0)
			{
				builder.AppendFormat(CultureInfo.InvariantCulture, ", dns={0}", BaseWaterfallMetric.GetTimingString(_dnsTimeMSec, true));
			}

			if (_connectTimeMSec != 0)
			{
				builder.AppendFormat(CultureInfo.InvariantCulture, ", conn={0}", BaseWaterfallMetric.GetTimingString(_connectTimeMSec, true));
			}

			if (_sslTimeMSec.HasValue)
			{
				builder.AppendFormat(CultureInfo.InvariantCulture, ", ssl={0}", BaseWaterfallMetric.GetTimingString(_sslTimeMSec.Value, true));
			}

			builder.AppendFormat(CultureInfo.InvariantCulture, ", send={0}, wait={1}", BaseWaterfallMetric.GetTimingString(_sendTimeMSec, true), BaseWaterfallMetric.GetTimingString(_waitTimeMSec, true));

			if (_receiveTimeMSec != 0)
			{
				builder.AppendFormat(CultureInfo.InvariantCulture, ", recv={0}", BaseWaterfallMetric.GetTimingString(_receiveTimeMSec, true));
			}

			return builder.ToString();
		}

		/// <summary>
		/// Gets a shallow copy.
		/// </summary>
		/// <returns>A shallow copy.</returns>
		public override Object Clone()
		{
			return new SyntheticNodeHostCollectionData(this);
		}
		#endregion

		#region Binary Input / Output
		/// <summary>
		/// Writes result in bytes.
		/// </summary>
		/// <param name="writer">Binary writer to use.</param>
		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);

			// The version byte is written first and gates the rest: version 2 and up adds the hash
			// flag (and the hash when set), and only versions above 2 append send time.
			// ReadNoEndOfRecord must mirror this order exactly.
			writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionHostCollection, CurrentVersionValueHostCollection));

			if (_versionHostCollection >= 2)
			{
				writer.Write(_storeNameByHash);

				if (_storeNameByHash)
				{
					writer.Write(_hostHashDJB2.GetValueOrDefault());
				}
			}

			// The name is written only when it is not replaced by the hash; a version 1 record
			// always carries the name.
			if (_versionHostCollection < 2 || !_storeNameByHash)
			{
				BinaryFileUtility.WriteVarString1(writer, _name);
			}

			writer.Write(_dnsTimeMSec);
			writer.Write(_connectTimeMSec);
			writer.WriteNullable(_sslTimeMSec);
			writer.Write(_waitTimeMSec);
			writer.Write(_receiveTimeMSec);

			// Send time goes last, so older records that lack it still read correctly up to the
			// receive field.
			if (_versionHostCollection > 2)
			{
				writer.Write(_sendTimeMSec);
			}
		}

		/// <summary>
		/// Reads result in bytes.
		/// </summary>
		/// <param name="reader">Binary reader to use.</param>
		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);

			_isBinary = true;

			// Fields absent from older versions are reset before reading, so a reused instance
			// never keeps values from an earlier record.
			_versionHostCollection = reader.ReadByte();
			_sendTimeMSec = 0;
			_storeNameByHash = false;
			_hostHashDJB2 = null;
			_name = null;

			if (_versionHostCollection >= 2)
			{
				_storeNameByHash = reader.ReadBoolean();

				if (_storeNameByHash)
				{
					_hostHashDJB2 = reader.ReadUInt64();
				}
			}

			// A record that stores the name by hash carries no name, so _name stays null on that
			// path.
			if (_versionHostCollection < 2 || !_storeNameByHash)
			{
				BinaryFileUtility.ReadVarString1(reader, ref _name);

				// name can never be null
				if (_name == null)
				{
					_name = String.Empty;
				}
				else
				{
					// Fills the hash from the name only when no hash is set yet, and keeps the
					// version that was just read.
					UpdateNameHash(false, false);
				}
			}

			_dnsTimeMSec = reader.ReadInt32();
			_connectTimeMSec = reader.ReadInt32();
			BinaryFileUtility.ReadNullable(reader, out _sslTimeMSec);
			_waitTimeMSec = reader.ReadInt32();
			_receiveTimeMSec = reader.ReadInt32();

			// Only versions above 2 carry send time; for older records it stays at the zero set
			// above.
			if (_versionHostCollection > 2)
			{
				_sendTimeMSec = reader.ReadInt32();
			}
		}
		#endregion

		#region JSON Input / Output
		/// <summary>
		/// Writes result in JSON.
		/// </summary>
		/// <param name="writer">Dictionary object to use.</param>
		public override void Write(out JsonObject writer)
		{
			Dictionary<String, JsonObject> dictionary = new Dictionary<String, JsonObject>();
			writer = new JsonObject(dictionary);
			Write(dictionary);
		}

		/// <summary>
		/// Writes result in JSON.
		/// </summary>
		/// <param name="dictionary">Dictionary object to use.</param>
		public override void Write(IDictionary<String, JsonObject> dictionary)
		{
			// A null name, as left by PrepareForCache on a hashed record, is written as an empty
			// key.
			IDictionary<String, JsonObject> thisDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, KeyString);

			base.Write(thisDictionary);

			JsonObject timingDictionaryObject;

			// Timings are added only when the base writer created a timings dictionary. DNS is
			// always written, and the other phases only when they are non-zero or, for SSL, when
			// present.
			if (thisDictionary.TryGetValue(JsonKeyTimings, out timingDictionaryObject))
			{
				if (timingDictionaryObject.IsDictionary)
				{
					var timingDictionary = timingDictionaryObject.DictionaryObject;
					timingDictionary[JsonSubKeyDnsTimeMSec] = new JsonObject(_dnsTimeMSec);

					if (_connectTimeMSec != 0)
					{
						timingDictionary[JsonSubKeyConnectTimeMSec] = new JsonObject(_connectTimeMSec);
					}

					if (_sslTimeMSec.HasValue)
					{
						timingDictionary[JsonSubKeySslTimeMSec] = new JsonObject(_sslTimeMSec.Value);
					}

					if (_sendTimeMSec != 0)
					{
						timingDictionary[JsonSubKeySendTimeMSec] = new JsonObject(_sendTimeMSec);
					}

					if (_waitTimeMSec != 0)
					{
						timingDictionary[JsonSubKeyWaitTimeMSec] = new JsonObject(_waitTimeMSec);
					}

					if (_receiveTimeMSec != 0)
					{
						timingDictionary[JsonSubKeyReceiveTimeMSec] = new JsonObject(_receiveTimeMSec);
					}
				}
			}
		}

		/// <summary>
		/// Reads result in JSON.
		/// </summary>
		/// <param name="dictionary">Dictionary to read from.</param>
		public override void Read(IDictionary<String, JsonObject> dictionary)
		{
			// Only the first entry is read; its key becomes the name, and the loop stops whether
			// or not the value is a dictionary.
			Clear();

			if (dictionary != null && 0 < dictionary.Count)
			{
				IDictionary<String, JsonObject> thisDictionary;

				foreach (var pair in dictionary)
				{
					Name = pair.Key;
					thisDictionary = pair.Value.DictionaryObject;

					if (thisDictionary == null)
					{
						break;
					}

					// real read path
					ReadDictionary(thisDictionary);
					break;
				}
			}
		}

		/// <summary>
		/// Reads from a JSON dictionary.
		/// </summary>
		/// <param name="dictionary">JSON dictionary.</param>
		public override void ReadDictionary(IDictionary<String, JsonObject> dictionary)
		{
			base.ReadDictionary(dictionary);

			JsonObject jsonObject;
			IDictionary<String, JsonObject> timingDictionary = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);

			if (timingDictionary != null)
			{
				if (timingDictionary.TryGetValue(JsonSubKeyDnsTimeMSec, out jsonObject))
				{
					if (jsonObject.IsInteger)
					{
						// Non-integer values are ignored and leave the cleared default in place.
						_dnsTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, int.MaxValue, int.MinValue);
					}
				}

				if (timingDictionary.TryGetValue(JsonSubKeyConnectTimeMSec, out jsonObject))
				{
					if (jsonObject.IsInteger)
					{
						_connectTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, int.MaxValue, int.MinValue);
					}
				}

				if (timingDictionary.TryGetValue(JsonSubKeySslTimeMSec, out jsonObject))
				{
					if (jsonObject.IsInteger)
					{
						_sslTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, int.MaxValue, int.MinValue);
					}
				}

				if (timingDictionary.TryGetValue(JsonSubKeySendTimeMSec, out jsonObject))
				{
					if (jsonObject.IsInteger)
					{
						_sendTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, int.MaxValue, int.MinValue);
					}
				}

				if (timingDictionary.TryGetValue(JsonSubKeyWaitTimeMSec, out jsonObject))
				{
					if (jsonObject.IsInteger)
					{
						_waitTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, int.MaxValue, int.MinValue);
					}
				}

				if (timingDictionary.TryGetValue(JsonSubKeyReceiveTimeMSec, out jsonObject))
				{
					if (jsonObject.IsInteger)
					{
						_receiveTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, int.MaxValue, int.MinValue);
					}
				}
			}
		}
		#endregion

		#region XML Read and Write
		/// <summary>
		/// Writes result in XML.
		/// </summary>
		/// <param name="parent">Host collection node.</param>
		/// <param name="document">XmlDocument to use to create node.</param>
		public override void Write(XmlNode parent, XmlDocument document)
		{
			XmlNode hostCollectionNode = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyHostCollection, false);

			XmlUtility.GetXmlAttributeForWritingValue(hostCollectionNode, document, JsonSubKeyName.LowercaseFirstCharacter(), _name);

			base.Write(hostCollectionNode, document);

			// Timings are written only when the base write produced a timings node; a missing node
			// skips them silently.
			XmlNode timingsNode = hostCollectionNode.GetXmlNodeForReading(JsonKeyTimings);

			if (timingsNode != null)
			{
				XmlUtility.GetXmlNodeForWritingValue(timingsNode, document, JsonSubKeyDnsTimeMSec, _dnsTimeMSec);

				if (_connectTimeMSec != 0)
				{
					XmlUtility.GetXmlNodeForWritingValue(timingsNode, document, JsonSubKeyConnectTimeMSec, _connectTimeMSec);
				}

				if (_sslTimeMSec.HasValue)
				{
					XmlUtility.GetXmlNodeForWritingValue(timingsNode, document, JsonSubKeySslTimeMSec, _sslTimeMSec);
				}

				if (_sendTimeMSec != 0)
				{
					XmlUtility.GetXmlNodeForWritingValue(timingsNode, document, JsonSubKeySendTimeMSec, _sendTimeMSec);
				}

				if (_waitTimeMSec != 0)
				{
					XmlUtility.GetXmlNodeForWritingValue(timingsNode, document, JsonSubKeyWaitTimeMSec, _waitTimeMSec);
				}

				if (_receiveTimeMSec != 0)
				{
					XmlUtility.GetXmlNodeForWritingValue(timingsNode, document, JsonSubKeyReceiveTimeMSec, _receiveTimeMSec);
				}
			}
		}

		/// <summary>
		/// Reads result in XML.
		/// </summary>
		/// <param name="parent">Host collection node.</param>
		public override void Read(XmlNode parent)
		{
			Clear();

			XmlNode hostCollectionNode = parent.GetXmlNodeForReading(JsonKeyHostCollection);

			if (hostCollectionNode != null)
			{
				ReadNode(hostCollectionNode);
			}
		}

		/// <summary>
		/// Reads result in XML.
		/// </summary>
		/// <param name="parent">Host collection node.</param>
		public override void ReadNode(XmlNode parent)
		{
			base.ReadNode(parent);

			XmlNode attributeNode = parent.GetXmlAttributeForReading(JsonSubKeyName.LowercaseFirstCharacter());
			// A missing name attribute becomes an empty name, applied through Name so it is
			// normalized.
			Name = attributeNode != null ? attributeNode.Value : String.Empty;

			XmlNode timingsNode = parent.GetXmlNodeForReading(JsonKeyTimings);

			if (timingsNode != null)
			{
				XmlNode timingNode;

				timingNode = timingsNode.GetXmlNodeForReading(JsonSubKeyDnsTimeMSec);
				if (timingNode != null)
				{
					_dnsTimeMSec = timingNode.GetXmlNodeInt();
				}

				timingNode = timingsNode.GetXmlNodeForReading(JsonSubKeyConnectTimeMSec);
				if (timingNode != null)
				{
					_connectTimeMSec = timingNode.GetXmlNodeInt();
				}

				timingNode = timingsNode.GetXmlNodeForReading(JsonSubKeySslTimeMSec);
				if (timingNode != null)
				{
					_sslTimeMSec = timingNode.GetXmlNodeInt();
				}

				timingNode = timingsNode.GetXmlNodeForReading(JsonSubKeySendTimeMSec);
				if (timingNode != null)
				{
					_sendTimeMSec = timingNode.GetXmlNodeInt();
				}

				timingNode = timingsNode.GetXmlNodeForReading(JsonSubKeyWaitTimeMSec);
				if (timingNode != null)
				{
					_waitTimeMSec = timingNode.GetXmlNodeInt();
				}

				timingNode = timingsNode.GetXmlNodeForReading(JsonSubKeyReceiveTimeMSec);
				if (timingNode != null)
				{
					_receiveTimeMSec = timingNode.GetXmlNodeInt();
				}
			}
		}
		#endregion

		#region Internal Comparison and Randomization
		/// <summary>
		/// Compares to other stored result.
		/// </summary>
		/// <param name="other">Other host collection.</param>
		/// <returns>Whether they are the same.</returns>
		public bool Equals(SyntheticNodeHostCollectionData other)
		{
			// When either side came from binary, a hashed name may have been dropped, so the name
			// comparison is skipped for hashed records and the hash flag and hash are compared
			// instead.
			bool isSameVersion = _isBinary || other._isBinary;

			// The version is compared only when both sides came from binary, because JSON and XML
			// do not carry this version.
			return
				 base.Equals(other) &&
				 _connectTimeMSec.Equals(other._connectTimeMSec) &&
				 _dnsTimeMSec.Equals(other._dnsTimeMSec) &&
				 (isSameVersion && _storeNameByHash || String.Equals(_name, other._name)) &&
				 _receiveTimeMSec.Equals(other._receiveTimeMSec) &&
				 _sslTimeMSec.Equals(other._sslTimeMSec) &&
				 _sendTimeMSec.Equals(other._sendTimeMSec) &&
				 (!IsReadFromBinary || !other.IsReadFromBinary || _versionHostCollection.Equals(other._versionHostCollection)) &&
				 _waitTimeMSec.Equals(other._waitTimeMSec) &&
				 (!isSameVersion || _storeNameByHash.Equals(other._storeNameByHash) && (!_storeNameByHash || _hostHashDJB2.Equals(other._hostHashDJB2)));
		}

		/// <summary>
		/// Gets random data.
		/// </summary>
		/// <param name="parameters">RandomizeParameters indexed by context.</param>
		public override void Randomize(IDictionary<String, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);

			// The version is set before the hash and send time below, because both depend on it.
			VersionHostCollection = RandomizeUtility.RandomByte(parameters, RandomizeVersionHostCollection);
			Name = RandomizeUtility.RandomString(parameters, RandomizeName);
			_dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
			_connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
			_receiveTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeReceiveTimeMSec);
			_waitTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeWaitTimeMSec);

			// SSL time is set only on the weighted coin flip; otherwise it keeps its earlier
			// value.
			if (RandomizeUtility.RandomBoolean(parameters, RandomizeIsSsl))
			{
				_sslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);
			}

			_hostHashDJB2 = null;
			_storeNameByHash = false;

			if (_versionHostCollection >= 2)
			{
				_storeNameByHash = RandomizeUtility.RandomBoolean(parameters, RandomizeStoreNameByHash);

				if (_storeNameByHash)
				{
					// Hashing a name raises the version to current, so the send time check that
					// follows runs with the updated version.
					UpdateNameHash();
				}

				// version just for testing - real version needs to resolve resources
				if (_versionHostCollection > 2)
				{
					_sendTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSendTimeMSec);
				}
			}
		}

		/// <summary>
		/// Clears for object re-use.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			// explicitly don't clear version since this isn't cleared in from cache

			_name = String.Empty;

			_isBinary = false;

			_storeNameByHash = false;
			_hostHashDJB2 = null;

			ClearTimings();
		}

		/// <summary>
		/// Add performance data.
		/// </summary>
		/// <param name="data">Other data.</param>
		public override void Aggregate(BaseZoneData data)
		{
			SyntheticNodeHostCollectionData other = data as SyntheticNodeHostCollectionData;

			if (other != null)
			{
				base.Aggregate(data);
				_dnsTimeMSec += other._dnsTimeMSec;
				_connectTimeMSec += other._connectTimeMSec;

				// A missing SSL time on the other record leaves this one unchanged, so SSL stays
				// null unless some record had it.
				if (other._sslTimeMSec.HasValue)
				{
					// Sums can overflow int without any check.
					_sslTimeMSec = (_sslTimeMSec ?? 0) + other._sslTimeMSec.Value;
				}

				_sendTimeMSec += other._sendTimeMSec;
				_waitTimeMSec += other._waitTimeMSec;
				_receiveTimeMSec += other._receiveTimeMSec;
			}
		}

		/// <summary>
		/// Clears timing information for re-using an existing object.
		/// </summary>
		public void ClearTimings()
		{
			_dnsTimeMSec = 0;
			_connectTimeMSec = 0;
			_sslTimeMSec = null;
			_sendTimeMSec = 0;
			_waitTimeMSec = 0;
			_receiveTimeMSec = 0;
		}
		#region IPartitionTestReportable
		/// <summary>
		/// Gets level data for the specified part.
		/// </summary>
		/// <param name="metricType">Metric to get.</param>
		/// <param name="helperData">Reporting helper data if available.</param>
		/// <returns>Result.</returns>
		public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			double? value = null;

			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.TimeConnect:
					value = BaseWaterfallMetric.GetNormalizedMSec(_connectTimeMSec);
					break;

				case AvailablePartitionTestReportMetricType.TimeDns:
					value = BaseWaterfallMetric.GetNormalizedMSec(_dnsTimeMSec);
					break;

				case AvailablePartitionTestReportMetricType.TimeReceive:
					value = BaseWaterfallMetric.GetNormalizedMSec(_receiveTimeMSec);
					break;

				case AvailablePartitionTestReportMetricType.TimeSend:
					value = BaseWaterfallMetric.GetNormalizedMSec(_sendTimeMSec);
					break;

				case AvailablePartitionTestReportMetricType.TimeSslNegotiate:
					if (_sslTimeMSec.HasValue)
					{
						value = BaseWaterfallMetric.GetNormalizedMSec(_sslTimeMSec.Value);
					}
					// With no SSL time the result is null rather than zero.
					break;

				case AvailablePartitionTestReportMetricType.TimeLoad:
					value = BaseWaterfallMetric.GetNormalizedMSec(LoadTimeMSec);
					break;

				case AvailablePartitionTestReportMetricType.TimeWait:
					value = BaseWaterfallMetric.GetNormalizedMSec(_waitTimeMSec);
					break;

				case AvailablePartitionTestReportMetricType.TimeWaitReceive:
					value = BaseWaterfallMetric.GetNormalizedMSec(WaitReceiveTimeMSec);
					break;

				default:
					value = base.GetMetricValue(metricType, helperData);
					break;
			}

			return value;
		}

		/// <summary>
		/// Gets level data for the specified part.
		/// </summary>
		/// <param name="measurement">Measurement object.</param>
		/// <param name="metricType">Metric to get.</param>
		/// <param name="helperData">Reporting helper data if available.</param>
		/// <returns>Result.</returns>
		public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			bool rv = true;

			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.TimeConnect:
					measurement.Aggregate(BaseWaterfallMetric.GetNormalizedMSec(_connectTimeMSec));
					break;

				case AvailablePartitionTestReportMetricType.TimeDns:
					measurement.Aggregate(BaseWaterfallMetric.GetNormalizedMSec(_dnsTimeMSec));
					break;

				case AvailablePartitionTestReportMetricType.TimeReceive:
					measurement.Aggregate(BaseWaterfallMetric.GetNormalizedMSec(_receiveTimeMSec));
					break;

				case AvailablePartitionTestReportMetricType.TimeSend:
					measurement.Aggregate(BaseWaterfallMetric.GetNormalizedMSec(_sendTimeMSec));
					break;

				case AvailablePartitionTestReportMetricType.TimeSslNegotiate:
					if (_sslTimeMSec.HasValue)
					{
						measurement.Aggregate(BaseWaterfallMetric.GetNormalizedMSec(_sslTimeMSec.Value));
					}
					else
					{
						// false tells the caller that nothing was added for a missing SSL time.
						rv = false;
					}
					break;

				case AvailablePartitionTestReportMetricType.TimeLoad:
					measurement.Aggregate(BaseWaterfallMetric.GetNormalizedMSec(LoadTimeMSec));
					break;

				case AvailablePartitionTestReportMetricType.TimeWait:
					measurement.Aggregate(BaseWaterfallMetric.GetNormalizedMSec(_waitTimeMSec));
					break;

				case AvailablePartitionTestReportMetricType.TimeWaitReceive:
					measurement.Aggregate(BaseWaterfallMetric.GetNormalizedMSec(WaitReceiveTimeMSec));
					break;

				default:
					rv = base.AggregateMeasurement(measurement, metricType, helperData);
					break;
			}

			return rv;
		}

		/// <summary>
		/// Gets key for a standard level for this type.
		/// </summary>
		/// <param name="filter">Filter with level information.</param>
		/// <param name="delGenerateObject">Delegate to optionally generate a key or null if not known - typically if it's based on metric type.</param>
		/// <returns>Key which is meaningful for comparisons, often an Int32.</returns>
		public override Object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
		{
			Object retVal = null;

			if (filter.FilterType == AvailableLightCustomReportNonDateKey.SyntheticNodeHostCollection)
			{
				if (!String.IsNullOrEmpty(_name))
				{
					retVal = _name;
				}
				else
				{
					// An empty name falls back to the delegate, and then to an empty string, so
					// the key is never null.
					retVal = delGenerateObject(this, filter) ?? String.Empty;
				}
			}
			else
			{
				retVal = base.GetDimensionKey(filter, delGenerateObject);
			}

			return retVal;
		}
		#endregion

		#region IMonitorableResultEntry
		/// <summary>
		/// Handles replacement of substitution macros as used most notably in feeder.  For general reporting extension, please use delMacro version.
		/// </summary>
		/// <param name="keyword">Macro keyword.</param>
		/// <param name="parameters">Macro parameters.</param>
		/// <param name="result">Result for match.</param>
		/// <returns>Whether it was handled or not.</returns>
		public override bool HandleMacros(String keyword, String[] parameters, out String result)
		{
			return HandleMacros(keyword, parameters, out result, HandleMacros);
		}

		/// <summary>
		/// Handles replacement of substitution macros as used most notably in feeder.  For general reporting extension, please use delMacro version.
		/// </summary>
		/// <param name="keyword">Macro keyword.</param>
		/// <param name="parameters">Macro parameters.</param>
		/// <param name="result">Result for match.</param>
		/// <param name="delMacro">Macro delegate for base class support.</param>
		/// <returns>Whether it was handled or not.</returns>
		public override bool HandleMacros(String keyword, String[] parameters, out String result, StringUtility.MacroDelegate delMacro)
		{
			result = null;
			// Keywords match without regard to case.
			keyword = keyword.ToLowerInvariant();

			switch (keyword)
			{
				case "name":
					result = _name ?? String.Empty;
					break;

				case "timingconnect":
					result = _connectTimeMSec.ToString();
					break;

				case "timingdns":
					result = _dnsTimeMSec.ToString();
					break;

				// "timingload" returns receive time, not LoadTimeMSec, because it maps to the JSON
				// "Load" key.
				case "timingload":
					result = _receiveTimeMSec.ToString();
					break;

				case "timingsend":
					result = _sendTimeMSec.ToString();
					break;

				case "timingssl":
					result = _sslTimeMSec.HasValue ? _sslTimeMSec.Value.ToString() : String.Empty;
					break;

				case "timingwait":
					result = _waitTimeMSec.ToString();
					break;
			}

			// do after in general case
			if (result == null)
			{
				// Only keywords not handled here fall through to the base class.
				base.HandleMacros(keyword, parameters, out result, delMacro);
			}

			return result != null;
		}

		/// <summary>
		/// Validates the current version.
		/// </summary>
		public override void ValidateVersion()
		{
			base.ValidateVersion();
			BinaryFileUtility.ValidateVersion(this, nameof(VersionHostCollection), VersionHostCollection, CurrentVersionValueHostCollection);
		}

		/// <summary>
		/// Gets header key.
		/// </summary>
		/// <param name="format">Format in which to export (e.g. HTML, text, Excel, PDF).</param>
		/// <returns>Header key.</returns>
		protected override String GetMonitorHeaderKey(MonitorFormat format)
		{
			return JsonSubKeyName;
		}

		/// <summary>
		/// Gets header additional column.
		/// </summary>
		/// <param name="format">Format in which to export (e.g. HTML, text, Excel, PDF).</param>
		/// <returns>Header additional.</returns>
		protected override String GetMonitorHeaderAdditional(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();

			writer
				.Th("DNS<br/>Time")
				.Th("Connect<br/>Time")
				.Th("SSL<br/>Time")
				.Th("Send<br/>Time")
				.Th("Wait<br/>Time")
				.Th("Receive<br/>Time")
				;

			return writer.ToString();
		}

		/// <summary>
		/// Gets content key.
		/// </summary>
		/// <param name="format">Format in which to export (e.g. HTML, text, Excel, PDF).</param>
		/// <returns>Content key.</returns>
		protected override String GetMonitorContentKey(MonitorFormat format)
		{
			if (String.IsNullOrEmpty(_name))
			{
				return "&nbsp;";
			}

			return _name;
		}

		/// <summary>
		/// Gets content additional column.
		/// </summary>
		/// <param name="format">Format in which to export (e.g. HTML, text, Excel, PDF).</param>
		/// <returns>ContentAdditional.</returns>
		protected override String GetMonitorContentAdditional(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();

			writer
				.Td(BaseWaterfallMetric.GetTimingString(_dnsTimeMSec, false, false) ?? "&nbsp;", "right")
				.Td(BaseWaterfallMetric.GetTimingString(_connectTimeMSec, false, false) ?? "&nbsp;", "right")
				.Td((_sslTimeMSec.HasValue ? BaseWaterfallMetric.GetTimingString(_sslTimeMSec.Value, false, false) : "&nbsp;"), "right")
				.Td(BaseWaterfallMetric.GetTimingString(_sendTimeMSec, false, false) ?? "&nbsp;", "right")
				.Td(BaseWaterfallMetric.GetTimingString(_waitTimeMSec, false, false) ?? "&nbsp;", "right")
				.Td(BaseWaterfallMetric.GetTimingString(_receiveTimeMSec, false, false) ?? "&nbsp;", "right")
				;

			return writer.ToString();
		}
#endregion

		/// <summary>
		/// Handles result loaded from cache into server-side results format.
		/// </summary>
		/// <param name="metric">Result for which performance data should be loaded.</param>
		protected override void FinalizeResult(SyntheticNodeWaterfallMetric metric)
		{
			base.FinalizeResult(metric);

			_dnsTimeMSec = BaseWaterfallMetric.GetDenormalizedSumMSec(new[] { _dnsTimeMSec, metric.DnsTimeMSec });
			_connectTimeMSec = BaseWaterfallMetric.GetDenormalizedSumMSec(new[] { _connectTimeMSec, metric.ConnectTimeMSec });

			// A zero SSL time in the metric leaves this one unchanged, so a null SSL time stays
			// null.
			if (metric.SslTimeMSec != 0)
			{
				_sslTimeMSec = BaseWaterfallMetric.GetDenormalizedSumMSec(new[] { _sslTimeMSec ?? 0, metric.SslTimeMSec });
			}

			_sendTimeMSec = BaseWaterfallMetric.GetDenormalizedSumMSec(new[] { _sendTimeMSec, metric.SendTimeMSec });
			_waitTimeMSec = BaseWaterfallMetric.GetDenormalizedSumMSec(new[] { _waitTimeMSec, metric.WaitTimeMSec });
			_receiveTimeMSec = BaseWaterfallMetric.GetDenormalizedSumMSec(new[] { _receiveTimeMSec, metric.ReceiveTimeMSec });
		}

		/// <summary>
		/// Prepare for cache.
		/// </summary>
		internal void PrepareForCache()
		{
			// A name is dropped only when a hash is present to stand in for it; Name and KeyString
			// then return null and empty.
			if (_storeNameByHash && _hostHashDJB2.HasValue)
			{
				_name = null;
			}
		}

		/// <summary>
		/// Updates name hash - typically called when name changes or hash requested when name not available.
		/// </summary>
		internal void UpdateNameHash(bool forceUpdate = false, bool updateVersion = true)
		{
			// Without force, a hash is computed only when none is set and a name exists, so an
			// empty name never produces a hash.
			if (forceUpdate || _hostHashDJB2.GetValueOrDefault() == 0uL && !String.IsNullOrEmpty(_name))
			{
				_hostHashDJB2 = HashUtility.DJB2_64(_name);

				if (updateVersion)
				{
					_versionHostCollection = CurrentVersionValueHostCollection;
				}
			}
		}

		/// <summary>
		/// Adjust name after deserializing - ProtoBuf uses values set - e.g. empty name with hash set.
		/// </summary>
		/// <param name="_">Streaming context.</param>
		[OnDeserialized]
		public void AdjustName(StreamingContext _)
		{
			// For hashed records the name may still be missing, so it is left null; otherwise a
			// missing name becomes empty and the hash is filled in without changing the version.
			if (!_storeNameByHash)
			{
				if (_name == null)
				{
					_name = String.Empty;
				}
				else
				{
					UpdateNameHash(false, false);
				}
			}
		}
		#endregion
	}
}
