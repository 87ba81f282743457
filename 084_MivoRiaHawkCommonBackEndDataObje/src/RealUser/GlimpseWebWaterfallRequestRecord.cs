/*
 * Holds one request row of a waterfall record: timings for each phase in milliseconds, sizes, URL
 * parts, HTTP method, bit flags, and lists of product, product type, provider and zone IDs. The
 * same fields pass through four forms that must stay in step: a versioned binary layout, a JSON
 * dictionary with short keys, HTML or JSON monitor rows, and report aggregation values. Derived
 * timings such as first byte and server response are sums of the nullable phase fields, built by
 * GetSummedTimingMSec. Randomize fills the fields from the static RandomizeParameter table and
 * gates the version-2 fields on Version, as the binary Read and Write do.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CC = MivoRia.Common.Core.Configuration;
using CR = MivoRia.Common.Core.Randomize;
using Util = MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
	/// <summary>
	/// Data-contract serialization includes only members marked DataMember. BitFlags is excluded
	/// with IgnoreDataMember, and its bits appear instead through IsAjax, IsAsync and IsSsl. The
	/// derived timing properties and PageUrl have no DataMember attribute.
	/// </summary>
	[System.Runtime.Serialization.DataContract]
	public class GlimpseWebWaterfallRequestRecord : BaseVersionedData, ICloneable, IEquatable<GlimpseWebWaterfallRequestRecord>,
		IInvalidInput, IJsonReaderDictionary, IJsonReaderWriter, IJsonReader, IJsonWriter, IJsonWriterDictionary,
		CR.IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered
	{
		#region Random Behavior

		#region Version

		/// <summary>
		/// Version is drawn from 1 to 30. Randomize, Write and Read add the request type and
		/// transfer size only when the version is above 1, so most drawn versions include those
		/// fields.
		/// </summary>
		private static readonly CR.RandomizeParameter RandomizeVersion =
			new CR.RandomizeParameter(RandomizeVersionKey, 1, 30);

		/// <summary>
		/// The keys are consts and are fixed at compile time. The static readonly parameters above
		/// can therefore use keys declared further down, even though static field initializers run
		/// in text order.
		/// </summary>
		private const string RandomizeVersionKey = ClassName + ".Version";

		private const string RandomizeCollectionCountKey = ClassName + ".DnsTimeMSec";

		#endregion

		#region Counts

		/// <summary>
		/// The count parameters bound how many elements RandomizeNumericList puts in each ID list.
		/// Each one is passed together with the matching ID value range from the IDs region.
		/// </summary>
		private static readonly CR.RandomizeParameter RandomizeCountProductIds =
			new CR.RandomizeParameter(RandomizeCountProductIdsKey, 1, 5);

		private const string RandomizeCountProductIdsKey = ClassName + ".CountProductIds";

		private static readonly CR.RandomizeParameter RandomizeCountProductTypeIds =
			new CR.RandomizeParameter(RandomizeCountProductTypeIdsKey, 1, 5);

		private const string RandomizeCountProductTypeIdsKey = ClassName + ".CountProductTypeIds";

		private static readonly CR.RandomizeParameter RandomizeCountProviderIds =
			new CR.RandomizeParameter(RandomizeCountProviderIdsKey, 1, 5);

		private const string RandomizeCountProviderIdsKey = ClassName + ".CountProviderIds";

		private static readonly CR.RandomizeParameter RandomizeCountZoneIds =
			new CR.RandomizeParameter(RandomizeCountZoneIdsKey, 1, 5);

		private const string RandomizeCountZoneIdsKey = ClassName + ".CountZoneIds";

		#endregion

		#region Timings

		/// <summary>
		/// Every timing parameter draws from 0 up to DefaultRandomizeMaxWaitTime. Randomize turns a
		/// result of 0 or below into null for each nullable timing, so a randomized timing is
		/// either absent or positive.
		/// </summary>
		private static readonly CR.RandomizeParameter RandomizeDnsTimeMSec =
			new CR.RandomizeParameter(RandomizeDnsTimeMSecKey, 0,
										DefaultRandomizeMaxWaitTime);

		private const string RandomizeDnsTimeMSecKey = ClassName + ".DnsTimeMSec";

		private static readonly CR.RandomizeParameter RandomizeDurationTimeMSec =
			new CR.RandomizeParameter(RandomizeDurationTimeMSecKey, 0,
										DefaultRandomizeMaxWaitTime);

		private const string RandomizeDurationTimeMSecKey = ClassName + ".DurationTimeMSec";

		private static readonly CR.RandomizeParameter RandomizeFullConnectTimeMSec =
			new CR.RandomizeParameter(RandomizeFullConnectTimeMSecKey, 0,
										DefaultRandomizeMaxWaitTime);

		private const string RandomizeFullConnectTimeMSecKey = ClassName + ".FullConnectTimeMSec";

		private static readonly CR.RandomizeParameter RandomizeLoadTimeMSec =
			new CR.RandomizeParameter(RandomizeLoadTimeMSecKey, 0,
										DefaultRandomizeMaxWaitTime);

		private const string RandomizeLoadTimeMSecKey = ClassName + ".LoadTimeMSec";

		private static readonly CR.RandomizeParameter RandomizeRedirectTimeMSec =
			new CR.RandomizeParameter(RandomizeRedirectTimeMSecKey, 0,
										DefaultRandomizeMaxWaitTime);

		private const string RandomizeRedirectTimeMSecKey = ClassName + ".RedirectTimeMSec";

		private static readonly CR.RandomizeParameter RandomizeSslTimeMSec =
			new CR.RandomizeParameter(RandomizeSslTimeMSecKey, 0,
										DefaultRandomizeMaxWaitTime);

		private const string RandomizeSslTimeMSecKey = ClassName + ".SslTimeMSec";

		private static readonly CR.RandomizeParameter RandomizeStartTimeMSec =
			new CR.RandomizeParameter(RandomizeStartTimeMSecKey, 0,
										DefaultRandomizeMaxWaitTime);

		private const string RandomizeStartTimeMSecKey = ClassName + ".StartTimeMSec";

		private static readonly CR.RandomizeParameter RandomizeWaitTimeMSec =
			new CR.RandomizeParameter(RandomizeWaitTimeMSecKey, 0,
										DefaultRandomizeMaxWaitTime);

		private const string RandomizeWaitTimeMSecKey = ClassName + ".WaitTimeMSec";

		#endregion

		#region HTTP Method

		/// <summary>
		/// The method is drawn as an int and stored in _httpMethod. HttpMethod and the HTML row
		/// cast that int to WinHttpMethod.
		/// </summary>
		private static readonly CR.RandomizeParameter RandomizeHttpMethod =
			new CR.RandomizeParameter(RandomizeHttpMethodKey, 0, 1);

		private const string RandomizeHttpMethodKey = ClassName + ".HttpMethod";
		/// <summary>
		/// This const is shared as the upper bound by all eight timing parameters, StartTimeMSec
		/// included.
		/// </summary>
		private const int DefaultRandomizeMaxWaitTime = 30000;

		#endregion

		#region Flags

		/// <summary>
		/// These 0..1 parameters are read through RandomBoolean. IsAsync is drawn only after IsAjax
		/// comes up true, which keeps the same shape as the single "ia" JSON key.
		/// </summary>
		private static readonly CR.RandomizeParameter RandomizeIsAjax =
			new CR.RandomizeParameter(RandomizeIsAjaxKey, 0, 1);

		private const string RandomizeIsAjaxKey = ClassName + ".IsAjax";

		private static readonly CR.RandomizeParameter RandomizeIsAsync =
			new CR.RandomizeParameter(RandomizeIsAsyncKey, 0, 1);

		private const string RandomizeIsAsyncKey = ClassName + ".IsAsync";

		private static readonly CR.RandomizeParameter RandomizeIsSsl =
			new CR.RandomizeParameter(RandomizeIsSslKey, 0, 1);

		private const string RandomizeIsSslKey = ClassName + ".IsSsl";

		#endregion

		#region Port Number

		/// <summary>
		/// This parameter decides whether a port is drawn at all. When it is false, _portNumber
		/// keeps the null that Clear gave it, and PageUrl adds no port.
		/// </summary>
		private static readonly CR.RandomizeParameter RandomizeHasPortNumber =
			new CR.RandomizeParameter(RandomizeHasPortNumberKey, 0, 0, 0, 0, 1);

		private const string RandomizeHasPortNumberKey = ClassName + ".HasPortNumber";

		/// <summary>
		/// The range 1024..ushort.MaxValue fits the ushort? field without overflow.
		/// </summary>
		private static readonly CR.RandomizeParameter RandomizePortNumber =
			new CR.RandomizeParameter(RandomizePortNumberKey, 1024, ushort.MaxValue);

		private const string RandomizePortNumberKey = ClassName + ".PortNumber";

		#endregion

		#region IDs

		/// <summary>
		/// Each ID list element is drawn from 1 to 5000. A list's length comes from the matching
		/// count parameter.
		/// </summary>
		private static readonly CR.RandomizeParameter RandomizeProductIds =
			new CR.RandomizeParameter(RandomizeProductIdsKey, 1, 5000);

		private const string RandomizeProductIdsKey = ClassName + ".ProductIds";

		private static readonly CR.RandomizeParameter RandomizeProductTypeIds =
			new CR.RandomizeParameter(RandomizeProductTypeIdsKey, 1,
										5000);

		private const string RandomizeProductTypeIdsKey = ClassName + ".ProductTypeIds";

		private static readonly CR.RandomizeParameter RandomizeProviderIds =
			new CR.RandomizeParameter(RandomizeProviderTypeIdsKey, 1,
										5000);

		private const string RandomizeProviderTypeIdsKey = ClassName + ".ProviderTypeIds";

		private static readonly CR.RandomizeParameter RandomizeZoneIds =
			new CR.RandomizeParameter(RandomizeZoneIdsKey, 1, 5000);

		private const string RandomizeZoneIdsKey = ClassName + ".ZoneIds";

		#endregion

		#region URL

		/// <summary>
		/// Host and path are lowercase alphanumeric strings of 8 to 16 characters. Randomize puts
		/// "/" in front of the path.
		/// </summary>
		private static readonly CR.RandomizeParameter RandomizeUrlHost =
			new CR.AlphaNumericStringRandomizeParameter(RandomizeUrlHostKey, CR.RandomizeStringCase.Lowercase, 8, 16);

		private const string RandomizeUrlHostKey = ClassName + ".UrlHost";

		private static readonly CR.RandomizeParameter RandomizeUrlPath =
			new CR.AlphaNumericStringRandomizeParameter(RandomizeUrlPathKey, CR.RandomizeStringCase.Lowercase, 8, 16);

		private const string RandomizeUrlPathKey = ClassName + ".UrlPath";

		#endregion

		#region Response Size

		/// <summary>
		/// Response size starts at 1, but send size below can draw 0. Randomize turns 0 into null
		/// for both.
		/// </summary>
		private static readonly CR.RandomizeParameter RandomizeResponseSize =
			new CR.RandomizeParameter(RandomizeResponseSizeKey, 1,
										4000000);

		private const string RandomizeResponseSizeKey = ClassName + ".ResponseSize";

		#endregion

		#region Send Size

		private static readonly CR.RandomizeParameter RandomizeSendSize =
			new CR.RandomizeParameter(RandomizeSendSizeKey, 0, 3000000);

		private const string RandomizeSendSizeKey = ClassName + ".SendSize";

		#endregion

		#region Available Waterfall Data Request Type

		/// <summary>
		/// The drawn value is converted to the enum with Enum.ToObject. Its range starts at 1, so
		/// it never collides with the 0 byte that binary Read maps back to null.
		/// </summary>
		private static readonly CR.RandomizeParameter RandomizeAvailableWaterfallDataRequestType =
			new CR.RandomizeParameter(RandomizeAvailableWaterfallDataRequestTypeKey, 1, 4);

		private const string RandomizeAvailableWaterfallDataRequestTypeKey = ClassName + ".AvailableWaterfallDataRequestType";

		#endregion

		#region Transfer Size

		/// <summary>
		/// Transfer size is drawn only when Version is above 1, matching the binary gate.
		/// </summary>
		private static readonly CR.RandomizeParameter RandomizeTransferSize =
			new CR.RandomizeParameter(RandomizeTransferSizeKey, 1,
										uint.MaxValue);

		private const string RandomizeTransferSizeKey = ClassName + ".TransferSize";

		#endregion

		#endregion
		/// <summary>
		/// These keys are shared by the JSON Read and Write. Changing a value changes the stored
		/// format, and Read would no longer find the field in data written with the old key.
		/// </summary>
		public const string JsonKeyProductIds = "pi";
		public const string JsonKeyProviderIds = "pv";
		public const string JsonKeyProductTypeIds = "pti";
		public const string JsonKeyZoneIds = "z";
		/// <summary>
		/// The Parameter* constants are also JSON keys. The other keys, such as "fc", "dn" and
		/// "wt", are literals that Read and Write must repeat in pairs.
		/// </summary>
		public const string ParameterAvailableWaterfallDataRequestType = "ty";
		public const string ParameterIsSsl = "pr";
		public const string ParameterStartTime = "st";
		public const string ParameterTransferSize = "ts";
		public const string ParameterUrlHost = "h";
		public const string ParameterUrlPath = "u";
		/// <summary>
		/// Reports version 2. Fields written after the version check in Write exist only when
		/// Version is above 1.
		/// </summary>
		public override byte CurrentVersion => CurrentVersionValue;
		public const byte CurrentVersionValue = 2;
		private const string ClassName = "GlimpseWebWaterfallRequestRecord";
		/// <summary>
		/// Write stores the flags as one byte and Read casts that byte back, so every value must
		/// fit in eight bits.
		/// </summary>
		[Flags]
		public enum Flags
		{
			None = 0,
			IsAsync = 0x1,
			IsAjax = 0x2,
			IsSsl = 0x4
		}

		#region Data

		/// <summary>
		/// Holds the IsAsync, IsAjax and IsSsl bits, which are set and read through SetFlags and
		/// GetFlags.
		/// </summary>
		private Flags _bitFlags;
		/// <summary>
		/// A null timing means the phase was not reported. The summing helpers skip null values
		/// instead of treating them as zero.
		/// </summary>
		private int? _dnsTimeMSec;
		private int? _durationTimeMSec;
		private int? _connectTimeMSec;
		private int? _httpMethod;
		private int? _loadTimeMSec;
		private ushort? _portNumber;
		private int? _redirectTimeMSec;
		private int? _responseSize;
		private int? _sendSize;
		private int? _sslTimeMSec;
		/// <summary>
		/// The only timing that is not nullable. JSON Write passes 0 as its default, and Clear
		/// resets it to 0.
		/// </summary>
		private int _startTimeMSec;
		private uint? _transferSize;
		private string _urlHost;
		private string _urlPath;
		private int? _waitTimeMSec;
		/// <summary>
		/// Null when no type is known. The binary form writes null as a 0 byte.
		/// </summary>
		private AvailableWaterfallDataRequestType? _availableWaterfallDataRequestType;
		/// <summary>
		/// The four ID lists may be null. The code here null-checks them where it iterates or
		/// searches them.
		/// </summary>
		private List<int> _productIds;
		private List<int> _productTypeIds;
		private List<int> _providerIds;
		private List<int> _zoneIds;
		/// <summary>
		/// Set to true by the JSON Read and to false by the binary Read. Equals uses it to decide
		/// whether base equality takes part.
		/// </summary>
		private bool _readFromJson;

		#endregion

		#region Constructors

		/// <summary>
		/// Leaves every field at its default: flags None, nullable values null, lists null.
		/// </summary>
		public GlimpseWebWaterfallRequestRecord() { }

		/// <summary>
		/// Copies the values field by field. The lists are assigned by reference, so the copy and
		/// the source share the same List instances, and changing one list shows in both records.
		/// </summary>
		public GlimpseWebWaterfallRequestRecord(GlimpseWebWaterfallRequestRecord other)
			: base(other)
		{
			_dnsTimeMSec = other._dnsTimeMSec;
			_durationTimeMSec = other._durationTimeMSec;
			_connectTimeMSec = other._connectTimeMSec;
			_httpMethod = other._httpMethod;
			_bitFlags = other._bitFlags;
			_loadTimeMSec = other._loadTimeMSec;
			_portNumber = other._portNumber;
			_productIds = other._productIds;
			_productTypeIds = other._productTypeIds;
			_providerIds = other._providerIds;
			_redirectTimeMSec = other._redirectTimeMSec;
			_responseSize = other._responseSize;
			_sslTimeMSec = other._sslTimeMSec;
			_startTimeMSec = other._startTimeMSec;
			_sendSize = other._sendSize;
			_transferSize = other._transferSize;
			_urlHost = other._urlHost;
			_urlPath = other._urlPath;
			_waitTimeMSec = other._waitTimeMSec;
			_availableWaterfallDataRequestType = other._availableWaterfallDataRequestType;
			_zoneIds = other._zoneIds;
		}

		/// <summary>
		/// Reads the JSON content first and then overrides the ID lists from the arguments. Either
		/// argument may be null, and a null argument leaves what the JSON supplied.
		/// </summary>
		public GlimpseWebWaterfallRequestRecord(string domain, IDictionary<string, JsonObject> content,
			List<int> zones, ICollection<FeederGlimpseProviderProduct> providers)
			: base()
		{
			Read(domain, content);

			// When the zone list holds this value, the same value is also added to the product,
			// provider and type ID sets.
			const int zoneNumberId = -2;
			// A non-null zones list replaces any "z" list that Read just loaded.
			if (zones != null)
			{
				_zoneIds = zones;
			}

			// Non-null providers replace all three ID lists read from JSON, even when the
			// collection is empty. An empty collection gives empty lists.
			if (providers != null)
			{
				// The HashSets drop duplicates. For example, providers (Id 7, provider 3, type 1)
				// and (Id 8, provider 3, type 1) give products {7, 8}, providers {3} and types
				// {1}. The list order follows HashSet enumeration, which is unspecified.
				var productIds = new HashSet<int>();
				var providerIds = new HashSet<int>();
				var typeIds = new HashSet<int>();
				foreach (var provider in providers)
				{
					productIds.Add(provider.Id);
					providerIds.Add(provider.ProviderId);
					typeIds.Add(provider.ProviderTypeId);
				}

				// This check runs after the zones assignment, so it sees either the passed zones
				// or the "z" list from JSON.
				if (_zoneIds?.Contains(zoneNumberId) ?? false)
				{
					productIds.Add(zoneNumberId);
					providerIds.Add(zoneNumberId);
					typeIds.Add(zoneNumberId);
				}

				_productIds = Enumerable.ToList(productIds);
				_providerIds = Enumerable.ToList(providerIds);
				_productTypeIds = Enumerable.ToList(typeIds);
			}
		}

		#endregion

		#region Properties

		[System.Runtime.Serialization.DataMember]
		public AvailableWaterfallDataRequestType? AvailableWaterfallDataRequestType
		{
			get { return _availableWaterfallDataRequestType; }
			set { _availableWaterfallDataRequestType = value; }
		}

		[System.Runtime.Serialization.DataMember]
		public int? ConnectTimeMSec
		{
			get { return _connectTimeMSec; }
			set { _connectTimeMSec = value; }
		}

		[System.Runtime.Serialization.DataMember]
		public int? DnsTimeMSec
		{
			get { return _dnsTimeMSec; }
			set { _dnsTimeMSec = value; }
		}

		[System.Runtime.Serialization.DataMember]
		public int? DurationTimeMSec
		{
			get { return _durationTimeMSec; }
			set { _durationTimeMSec = value; }
		}

		/// <summary>
		/// Sums DNS, connect, SSL and wait time, skipping nulls. For example, dns 10, connect null,
		/// ssl 5 and wait 40 give 55, and all four null give null.
		/// </summary>
		public int? FirstByteTimeMSec
		{
			get
			{
				return GetSummedTimingMSec(_dnsTimeMSec, _connectTimeMSec, _sslTimeMSec, _waitTimeMSec);
			}
		}

		/// <summary>
		/// Excluded from data-contract serialization. The same bits travel through the three bool
		/// members below.
		/// </summary>
		[System.Runtime.Serialization.IgnoreDataMember]
		public Flags BitFlags
		{
			get { return _bitFlags; }
			set { _bitFlags = value; }
		}

		[System.Runtime.Serialization.DataMember]
		public int? Method
		{
			get { return _httpMethod; }
			set { _httpMethod = value; }
		}

		/// <summary>
		/// The getter maps a null method to 0 before the cast. The setter always stores a non-null
		/// value. Method and HttpMethod are both DataMembers over the same field.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public WinHttpMethod HttpMethod
		{
			get { return (WinHttpMethod)(_httpMethod ?? 0); }
			set { _httpMethod = (int)value; }
		}

		/// <summary>
		/// Each of these bool properties sets or clears exactly one bit in _bitFlags and leaves the
		/// others alone.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public bool IsAjax
		{
			get { return GetFlags(Flags.IsAjax); }
			set { SetFlags(Flags.IsAjax, value); }
		}

		[System.Runtime.Serialization.DataMember]
		public bool IsAsync
		{
			get { return GetFlags(Flags.IsAsync); }
			set { SetFlags(Flags.IsAsync, value); }
		}

		[System.Runtime.Serialization.DataMember]
		public bool IsSsl
		{
			get { return GetFlags(Flags.IsSsl); }
			set { SetFlags(Flags.IsSsl, value); }
		}

		[System.Runtime.Serialization.DataMember]
		public List<int> Products
		{
			get { return _productIds; }
			set { _productIds = value; }
		}

		[System.Runtime.Serialization.DataMember]
		public List<int> ProductTypes
		{
			get { return _productTypeIds; }
			set { _productTypeIds = value; }
		}

		[System.Runtime.Serialization.DataMember]
		public List<int> Providers
		{
			get { return _providerIds; }
			set { _providerIds = value; }
		}

		[System.Runtime.Serialization.DataMember]
		public int? LoadTimeMSec
		{
			get
			{
				return _loadTimeMSec;
			}
			set
			{
				_loadTimeMSec = value;
			}
		}
		[System.Runtime.Serialization.DataMember]
		public ushort? PortNumber
		{
			get
			{
				return _portNumber;
			}
			set
			{
				_portNumber = value;
			}
		}

		[System.Runtime.Serialization.DataMember]
		public int? RedirectTimeMSec
		{
			get
			{
				return _redirectTimeMSec;
			}
			set
			{
				_redirectTimeMSec = value;
			}
		}

		[System.Runtime.Serialization.DataMember]
		public int? ResponseSize
		{
			get
			{
				return _responseSize;
			}
			set
			{
				_responseSize = value;
			}
		}

		[System.Runtime.Serialization.DataMember]
		public int? SendSize
		{
			get
			{
				return _sendSize;
			}
			set
			{
				_sendSize = value;
			}
		}

		/// <summary>
		/// Sums connect, SSL, wait and load time, leaving out DNS and redirect. For example,
		/// connect 20, ssl null, wait 40 and load 15 give 75.
		/// </summary>
		public int? ServerResponseTimeMSec
		{
			get
			{
				return GetSummedTimingMSec(_connectTimeMSec, _sslTimeMSec, _waitTimeMSec, _loadTimeMSec);
			}
		}

		[System.Runtime.Serialization.DataMember]
		public int? SslTimeMSec
		{
			get { return _sslTimeMSec; }
			set { _sslTimeMSec = value; }
		}

		[System.Runtime.Serialization.DataMember]
		public int StartTimeMSec
		{
			get { return _startTimeMSec; }
			set { _startTimeMSec = value; }
		}

		[System.Runtime.Serialization.DataMember]
		public uint? TransferSize
		{
			get
			{
				return _transferSize;
			}
			set
			{
				_transferSize = value;
			}
		}

		/// <summary>
		/// The setter goes through ConfigParameter.SetMember with 255 and the randomize key. The
		/// binary and JSON Read and Randomize assign _urlHost directly and do not pass through it.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string UrlHost
		{
			get { return _urlHost; }
			set { CC.ConfigParameter.SetMember(ref _urlHost, value, 255, RandomizeUrlHostKey); }
		}

		[System.Runtime.Serialization.DataMember]
		public string UrlPath
		{
			get { return _urlPath; }
			set { CC.ConfigParameter.SetMember(ref _urlPath, value, 255, RandomizeUrlPathKey); }
		}

		/// <summary>
		/// Builds the scheme from IsSsl, then the host, then ":" and the port only when a port is
		/// set, then the path. Nothing is inserted between host or port and path, so the path must
		/// carry its own leading "/".
		/// </summary>
		public string PageUrl
		{
			get
			{
				return $"http{(IsSsl ? "s" : string.Empty)}://{_urlHost}{(_portNumber.HasValue ? ":" + _portNumber : string.Empty)}{_urlPath}";
			}
		}

		[System.Runtime.Serialization.DataMember]
		public List<int> Zones
		{
			get { return _zoneIds; }
			set { _zoneIds = value; }
		}

		/// <summary>
		/// Sums wait and load time. For example, wait 40 and load null give 40, and both null give
		/// null.
		/// </summary>
		public int? WaitReceiveTimeMSec
		{
			get
			{
				return GetSummedTimingMSec(_waitTimeMSec, _loadTimeMSec);
			}
		}

		[System.Runtime.Serialization.DataMember]
		public int? WaitTimeMSec
		{
			get
			{
				return _waitTimeMSec;
			}
			set
			{
				_waitTimeMSec = value;
			}
		}

		/// <summary>
		/// Clear resets HasInvalidInput to false. The Validate helpers called in the JSON Read
		/// receive this record along with a label.
		/// </summary>
		public bool HasInvalidInput { get; set; }
		public string InvalidDataLabel { get; set; }

		public string LabelPrefix => "web-request";
		/// <summary>
		/// Builds a new list on every get: Domain, URL and URLPage, which GetDimensionKey handles
		/// itself, plus the dimensions of the details record. A new GlimpseDetailsRecord supplies
		/// those when DetailsRecord is null.
		/// </summary>
		public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
		{
			get
			{
				var retval = new List<AvailableLightCustomReportNonDateKey>
						 {
							 AvailableLightCustomReportNonDateKey.Domain,
							 AvailableLightCustomReportNonDateKey.URL,
							 AvailableLightCustomReportNonDateKey.URLPage
						 };
				retval.AddRange((DetailsRecord ?? new GlimpseDetailsRecord()).RegisteredDimensions);

				return retval;
			}
		}
		/// <summary>
		/// Builds a new list on every get. Each of the 16 metrics listed has a case in both
		/// GetMetricValue and AggregateMeasurement, so a metric added here needs a case in both.
		/// </summary>
		public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
		{
			get
			{
				var retval = new List<AvailablePartitionTestReportMetricType>
						 {
							 AvailablePartitionTestReportMetricType.RespSize,
							 AvailablePartitionTestReportMetricType.TransferSize,
							 AvailablePartitionTestReportMetricType.ContentSize,
							 AvailablePartitionTestReportMetricType.SentSize,
							 AvailablePartitionTestReportMetricType.ConnectTime,
							 AvailablePartitionTestReportMetricType.DnsTime,
							 AvailablePartitionTestReportMetricType.AvailRequests,
							 AvailablePartitionTestReportMetricType.AvailRequestsSession,
							 AvailablePartitionTestReportMetricType.LoadTime,
							 AvailablePartitionTestReportMetricType.RedirectTime,
							 AvailablePartitionTestReportMetricType.ResponseTime,
							 AvailablePartitionTestReportMetricType.SslTime,
							 AvailablePartitionTestReportMetricType.FirstByte,
							 AvailablePartitionTestReportMetricType.TotalTestTime,
							 AvailablePartitionTestReportMetricType.WaitRevTime,
							 AvailablePartitionTestReportMetricType.WaitTime
						 };
				return retval;
			}
		}

		/// <summary>
		/// Has no DataMember attribute and is not part of the binary or JSON forms.
		/// RegisteredDimensions and the default branch of GetDimensionKey read it.
		/// </summary>
		public GlimpseDetailsRecord DetailsRecord { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Passes this class's current version and version key to the shared RandomizeUtility
		/// helper.
		/// </summary>
		public static IDictionary<string, CR.RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, CR.RandomizeParameter> parameters)
		{
			return CR.RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue,
				RandomizeVersionKey);
		}

		/// <summary>
		/// Uses the copy constructor, so the clone shares its ID lists with this record.
		/// </summary>
		public object Clone()
		{
			return new GlimpseWebWaterfallRequestRecord(this);
		}

		/// <summary>
		/// Expects a non-null other, because other._readFromJson is read before any other check.
		/// When either record came from JSON, base equality is skipped and only the fields declared
		/// here are compared.
		/// </summary>
		public bool Equals(GlimpseWebWaterfallRequestRecord other)
		{
			bool notReadFromJson = _readFromJson || other._readFromJson;
			var retval = (notReadFromJson || base.Equals(other)) &&
						 Util.ObjectUtility.Equals(_dnsTimeMSec, other._dnsTimeMSec) &&
						 Util.ObjectUtility.Equals(_durationTimeMSec, other._durationTimeMSec) &&
						 Util.ObjectUtility.Equals(_connectTimeMSec, other._connectTimeMSec) &&
						 _httpMethod.Equals(other._httpMethod) &&
						 _bitFlags.Equals(other._bitFlags) &&
						 Util.ObjectUtility.Equals(_loadTimeMSec, other._loadTimeMSec) &&
						 Util.ObjectUtility.Equals(_portNumber, other._portNumber) &&
						 Util.ObjectUtility.Equals(_redirectTimeMSec, other._redirectTimeMSec) &&
						 Util.ObjectUtility.Equals(_responseSize, other._responseSize) &&
						 Util.ObjectUtility.Equals(_sslTimeMSec, other._sslTimeMSec) &&
						 _startTimeMSec.Equals(other._startTimeMSec) &&
						 Util.ObjectUtility.Equals(_sendSize, other._sendSize) &&
						 Util.ObjectUtility.Equals(_transferSize, other._transferSize) &&
						 Equals(_urlHost, other._urlHost) &&
						 Equals(_urlPath, other._urlPath) &&
						 Util.ObjectUtility.Equals(_waitTimeMSec, other._waitTimeMSec) &&
						 _availableWaterfallDataRequestType.Equals(other._availableWaterfallDataRequestType) &&
						 Util.ObjectUtility.Equals(_productIds, other._productIds, false) &&
						 Util.ObjectUtility.Equals(_productTypeIds, other._productTypeIds, false) &&
						 Util.ObjectUtility.Equals(_providerIds, other._providerIds, false) &&
						 Util.ObjectUtility.Equals(_zoneIds, other._zoneIds, false);
			return retval;
		}

		/// <summary>
		/// Adds up the given nullable values and returns null when none has a value. A null array
		/// or an empty array also gives null, because the count falls to 0.
		/// </summary>
		public static int? GetSummedTimingMSec(params int?[] values)
		{
			int? retval = null;
			int count = values?.Length ?? 0;
			for (var index = 0; index < count; index++)
			{
				var value = values[index];
				// The total starts only at the first present value, so a null total means every
				// input was missing, not that the inputs added up to zero.
				if (value.HasValue)
					retval = (retval ?? 0) + value.Value;
			}
			return retval;
		}

		/// <summary>
		/// The order of the writes below is the binary format. Read must consume the same fields in
		/// the same order and with the same version gate.
		/// </summary>
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			writer.Write(_startTimeMSec);
			BinaryFileUtility.WriteVarString1(writer, _urlHost);
			BinaryFileUtility.WriteVarString1(writer, _urlPath);
			BinaryFileUtility.WriteNullable(writer, _portNumber);
			BinaryFileUtility.WriteNullable(writer, _httpMethod);
			// The whole flag set is written as one byte.
			writer.Write((byte)_bitFlags);
			BinaryFileUtility.WriteNullable(writer, _dnsTimeMSec);
			BinaryFileUtility.WriteNullable(writer, _connectTimeMSec);
			BinaryFileUtility.WriteNullable(writer, _sslTimeMSec);
			BinaryFileUtility.WriteNullable(writer, _waitTimeMSec);
			BinaryFileUtility.WriteNullable(writer, _loadTimeMSec);
			BinaryFileUtility.WriteNullable(writer, _redirectTimeMSec);
			BinaryFileUtility.WriteNullable(writer, _durationTimeMSec);
			BinaryFileUtility.WriteNullable(writer, _responseSize);
			BinaryFileUtility.WriteNullable(writer, _sendSize);
			BinaryFileUtility.WriteIntCollection2(writer, _productIds);
			BinaryFileUtility.WriteIntCollection2(writer, _productTypeIds);
			BinaryFileUtility.WriteIntCollection2(writer, _providerIds);
			BinaryFileUtility.WriteIntCollection2(writer, _zoneIds);
			// Version is the record's own value and may have been set by Randomize or a reader. At
			// 1 or below, the request type and transfer size are not written at all.
			byte version = Version;
			if (1 < version)
			{
				{
					// A null request type is written as 0. Read turns 0 back into null.
					writer.Write((byte)(_availableWaterfallDataRequestType ?? 0));
					BinaryFileUtility.WriteNullable(writer, _transferSize);
				}
			}
			// Closes the record, and Read's matching ReadEndOfRecord call consumes it.
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		/// <summary>
		/// Clears _readFromJson first, so Equals includes base equality for binary-loaded records.
		/// </summary>
		public override void Read(BinaryReader reader)
		{
			_readFromJson = false;
			base.Read(reader);
			_startTimeMSec = reader.ReadInt32();
			BinaryFileUtility.ReadVarString1(reader, ref _urlHost);
			BinaryFileUtility.ReadVarString1(reader, ref _urlPath);
			BinaryFileUtility.ReadNullable(reader, out _portNumber);
			BinaryFileUtility.ReadNullable(reader, out _httpMethod);
			_bitFlags = (Flags)reader.ReadByte();
			BinaryFileUtility.ReadNullable(reader, out _dnsTimeMSec);
			BinaryFileUtility.ReadNullable(reader, out _connectTimeMSec);
			BinaryFileUtility.ReadNullable(reader, out _sslTimeMSec);
			BinaryFileUtility.ReadNullable(reader, out _waitTimeMSec);
			BinaryFileUtility.ReadNullable(reader, out _loadTimeMSec);
			BinaryFileUtility.ReadNullable(reader, out _redirectTimeMSec);
			BinaryFileUtility.ReadNullable(reader, out _durationTimeMSec);
			BinaryFileUtility.ReadNullable(reader, out _responseSize);
			BinaryFileUtility.ReadNullable(reader, out _sendSize);
			_productIds = BinaryFileUtility.ReadIntList2(reader);
			_productTypeIds = BinaryFileUtility.ReadIntList2(reader);
			_providerIds = BinaryFileUtility.ReadIntList2(reader);
			_zoneIds = BinaryFileUtility.ReadIntList2(reader);
			// Version is read after base.Read has run, so any value that base.Read sets decides
			// whether the trailing fields are read.
			byte version = Version;
			if (1 < version)
			{
				{
					byte value = reader.ReadByte();
					// A 0 byte becomes null. Any other byte is cast to the enum, and a C# enum
					// cast accepts values that are not defined members.
					_availableWaterfallDataRequestType = (0 < value) ? ((AvailableWaterfallDataRequestType?)value) : null;
					BinaryFileUtility.ReadNullable(reader, out _transferSize);
				}
			}
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		/// <summary>
		/// Takes the domain from the "h" key when present, otherwise passes null. The private Read
		/// then reads "h" again from the same dictionary.
		/// </summary>
		public override void Read(IDictionary<string, JsonObject> reader)
		{
			JsonObject jsonObject;
			string domain = null;
			if (reader.TryGetValue(ParameterUrlHost, out jsonObject))
			{
				domain = jsonObject.StringObject;
			}
			Read(domain, reader);
		}

		/// <summary>
		/// Only keys that are present change fields, and missing keys leave earlier values in
		/// place. The domain is assigned first, so an "h" entry in content overrides it.
		/// </summary>
		private void Read(string domain, IDictionary<string, JsonObject> content)
		{
			_readFromJson = true;
			_urlHost = domain;
			JsonObject jsonObject;
			if (content.TryGetValue("fc", out jsonObject))
			{
				_connectTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "connect", this, 300000);
			}
			if (content.TryGetValue("dn", out jsonObject))
			{
				_dnsTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "dns", this, 300000);
			}
			if (content.TryGetValue("dr", out jsonObject))
			{
				_durationTimeMSec =
					GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "duration", this, 300000);
			}
			if (content.TryGetValue("md", out jsonObject))
			{
				_httpMethod = (int)jsonObject.IntegerObject;
			}
			// The presence of "ia" marks the request as Ajax, and its boolean value sets IsAsync.
			// For example, {"ia": true} sets both flags, while {"ia": false} sets only IsAjax.
			// Write emits the same shape.
			bool? isAjax = null;
			if (content.TryGetValue("ia", out jsonObject))
			{
				isAjax = jsonObject.BooleanObject;
			}
			if (isAjax != null)
			{
				IsAjax = true;
				if (isAjax.Value)
				{
					IsAsync = true;
				}
			}
			// Only ever sets the SSL bit. A false value leaves any existing bit unchanged.
			if (content.TryGetValue(ParameterIsSsl, out jsonObject))
			{
				if (jsonObject.BooleanObject)
					IsSsl = true;
			}
			if (content.TryGetValue("ld", out jsonObject))
			{
				_loadTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "load", this, 300000);
			}
			if (content.TryGetValue("pt", out jsonObject))
			{
				_portNumber = GlimpseDetailsRecord.ValidateUShortNullable(jsonObject, "port", this);
			}
			// Each ID list is replaced only when its value is a JSON array. A non-array value
			// leaves the previous list in place.
			if (content.TryGetValue(JsonKeyProductIds, out jsonObject))
			{
				if (jsonObject.IsArray)
					_productIds = Enumerable.ToList(jsonObject.ArrayObject.Select(x => (int)x.IntegerObject));
			}
			if (content.TryGetValue(JsonKeyProductTypeIds, out jsonObject))
			{
				if (jsonObject.IsArray)
					_productTypeIds = Enumerable.ToList(jsonObject.ArrayObject.Select(x => (int)x.IntegerObject));
			}
			if (content.TryGetValue(JsonKeyProviderIds, out jsonObject))
			{
				if (jsonObject.IsArray)
					_providerIds = Enumerable.ToList(jsonObject.ArrayObject.Select(x => (int)x.IntegerObject));
			}
			if (content.TryGetValue("rd", out jsonObject))
			{
				_redirectTimeMSec =
					GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "redirect", this, 300000);
			}
			if (content.TryGetValue("rs", out jsonObject))
			{
				_responseSize = GlimpseDetailsRecord.ValidateIntNullable(jsonObject, "response-size", this);
			}
			if (content.TryGetValue("ss", out jsonObject))
			{
				_sendSize = GlimpseDetailsRecord.ValidateIntNullable(jsonObject, "send-size", this);
			}
			if (content.TryGetValue("ssl", out jsonObject))
			{
				_sslTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "ssl", this, 300000);
			}
			if (content.TryGetValue(ParameterStartTime, out jsonObject))
			{
				// Start time uses the int validator that is not nullable, because the field cannot
				// hold null.
				_startTimeMSec = GlimpseDetailsRecord.ValidateInt(jsonObject, "time-start", this);
			}
			if (content.TryGetValue(ParameterTransferSize, out jsonObject))
			{
				_transferSize = GlimpseDetailsRecord.ValidateUInt(jsonObject, "transfer-size", this);
			}
			// Overrides the domain argument, including one passed by the provider-aware
			// constructor.
			if (content.TryGetValue(ParameterUrlHost, out jsonObject))
			{
				_urlHost = jsonObject.StringObject;
			}
			if (content.TryGetValue(ParameterUrlPath, out jsonObject))
			{
				_urlPath = jsonObject.StringObject;
			}

			if (content.TryGetValue("wt", out jsonObject))
			{
				_waitTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "wait", this, 300000);
			}
			// The validated int is cast to the enum without a range check.
			if (content.TryGetValue(ParameterAvailableWaterfallDataRequestType, out jsonObject))
			{
				_availableWaterfallDataRequestType = (AvailableWaterfallDataRequestType?)
					GlimpseDetailsRecord.ValidateIntNullable(jsonObject, "available-waterfall-data-request-type", this);
			}
			if (content.TryGetValue(JsonKeyZoneIds, out jsonObject))
			{
				if (jsonObject.IsArray)
					_zoneIds = Enumerable.ToList(jsonObject.ArrayObject.Select(x => (int)x.IntegerObject));
			}
		}

		/// <summary>
		/// Writes the full form, including the host and the four ID lists.
		/// </summary>
		public override void Write(IDictionary<string, JsonObject> writer)
		{
			Write(writer, false);
		}

		/// <summary>
		/// Passing true leaves out the host and all ID lists. Every other key is always handed to
		/// the builder.
		/// </summary>
		public void Write(IDictionary<string, JsonObject> writer, bool useTrieForWaterfall)
		{
			var builder = new JsonSerializationBuilder(writer);
			builder.AddEntry(ParameterStartTime, _startTimeMSec, 0)
				.AddEntry(ParameterUrlPath, _urlPath)
				.AddEntry("pt", _portNumber, null)
				.AddEntry("md", _httpMethod, null)
				.AddEntry(ParameterIsSsl, IsSsl, false)
				.AddEntry("dn", _dnsTimeMSec, null)
				.AddEntry("fc", _connectTimeMSec, null)
				.AddEntry("ssl", _sslTimeMSec, null)
				.AddEntry("wt", _waitTimeMSec, null)
				.AddEntry("ld", _loadTimeMSec, null)
				.AddEntry("rd", _redirectTimeMSec, null)
				.AddEntry("dr", _durationTimeMSec, null)
				.AddEntry("rs", _responseSize, null)
				.AddEntry("ss", _sendSize, null)
				.AddEntry(ParameterTransferSize, _transferSize, null)
				.AddEntry(ParameterAvailableWaterfallDataRequestType, (int?)_availableWaterfallDataRequestType, null);

			if (!useTrieForWaterfall)
			{
				builder.AddEntry(ParameterUrlHost, _urlHost, null)
					.AddEntry(JsonKeyProductIds, _productIds)
					.AddEntry(JsonKeyProductTypeIds, _productTypeIds)
					.AddEntry(JsonKeyProviderIds, _providerIds)
					.AddEntry(JsonKeyZoneIds, _zoneIds);
			}

			// "ia" is written only for Ajax requests, with IsAsync as its value. The JSON Read
			// decodes that exact pair.
			if (IsAjax)
				writer["ia"] = new JsonObject(IsAsync);
		}

		/// <summary>
		/// The pivoted form is the same as the plain monitor content.
		/// </summary>
		public string GetMonitorContentPivoted(MonitorFormat format)
		{
			return GetMonitorContent(format);
		}

		/// <summary>
		/// Only HTML and JSON produce output. Csv and any other format return an empty string.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format)
		{
			string retval;
			switch (format)
			{
				case MonitorFormat.Html:
					retval = GetHtmlMonitorContent();
					break;
				case MonitorFormat.Json:
					retval = GetJsonMonitorContent();
					break;
				case MonitorFormat.Csv:
				default:
					retval = string.Empty;
					break;
			}
			return retval;
		}

		/// <summary>
		/// Produces a header only for HTML. Its 19 columns are in the same order as the cells
		/// written by GetHtmlMonitorContent, so the two must change together.
		/// </summary>
		public override string GetMonitorHeader(MonitorFormat format)
		{
			switch (format)
			{
				case MonitorFormat.Html:
					var header = new HtmlWriter();
					header.Table()
						.Tr()
						.Th("Start<br/>Time<br/>(msec)")
						.Th("URL")
						.Th("HTTP<br/>Method")
						.Th("Flags")
						.Th("DNS<br/>Time<br/>(msec)")
						.Th("Connect<br/>Time<br/>(msec)")
						.Th("SSL<br/>Time<br/>(msec)")
						.Th("Wait<br/>Time<br/>(msec)")
						.Th("Load<br/>Time<br/>(msec)")
						.Th("Redirect<br/>Time<br/>(msec)")
						.Th("Duration<br/>Time<br/>(msec)")
						.Th("Response<br/>Size")
						.Th("Send<br/>Size")
						.Th("Transfer<br/>Size")
						.Th("Waterfall<br/>Data<br/>Request<br/>Type")
						.Th("Product<br/>IDs")
						.Th("Provider<br/>IDs")
						.Th("Product<br/>Type<br/>IDs")
						.Th("Zone<br/>IDs")
						.TrEnd();

					return header.ToString();
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Writes 15 scalar cells, then four ID cells in the order product, provider, product type,
		/// zone. Each ID cell is opened with Td() and closed with TdEnd.
		/// </summary>
		private string GetHtmlMonitorContent()
		{
			var content = new HtmlWriter();
			content.Tr()
				.Td(_startTimeMSec)
				.Td(PageUrl)
				.Td((WinHttpMethod)(_httpMethod ?? 0))
				.Td(EnumerationUtility.GetBitFlagsString<Flags>((long)_bitFlags, false, true))
				.Td(_dnsTimeMSec)
				.Td(_connectTimeMSec)
				.Td(_sslTimeMSec)
				.Td(_waitTimeMSec)
				.Td(_loadTimeMSec)
				.Td(_redirectTimeMSec)
				.Td(_durationTimeMSec)
				.Td(_responseSize)
				.Td(_sendSize)
				.Td(_transferSize)
				.Td(_availableWaterfallDataRequestType)
				.Td();

			// Each ID becomes a monitor anchor for its feeder job, separated by Br. A null list
			// gives an empty cell.
			int count = _productIds?.Count ?? 0;
			for (int index = 0; index < count; index++)
			{
				if (0 < index)
					content.Br();
				content.Append(MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseProviderProductJob.Instance,
					_productIds[index]));
			}

			content.TdEnd().Td();
			count = _providerIds?.Count ?? 0;
			for (int index = 0; index < count; index++)
			{
				if (0 < index)
					content.Br();
				content.Append(MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseProviderJob.Instance,
					_providerIds[index]));
			}

			content.TdEnd().Td();
			count = _productTypeIds?.Count ?? 0;
			for (int index = 0; index < count; index++)
			{
				if (0 < index)
					content.Br();
				content.Append(MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseProviderTypeJob.Instance,
					_productTypeIds[index]));
			}

			content.TdEnd().Td();
			count = _zoneIds?.Count ?? 0;
			for (int index = 0; index < count; index++)
			{
				if (0 < index)
					content.Br();
				content.Append(MonitorQuerySingleton.GetMonitorAnchor(FeederContentZoneJob.Instance, _zoneIds[index]));
			}

			content.TdEnd().TrEnd();
			return content.ToString();
		}

		/// <summary>
		/// Uses readable key names instead of the short storage keys. It includes the composed
		/// PageUrl but no ID lists.
		/// </summary>
		private string GetJsonMonitorContent()
		{
			var jsonDictionary = new Dictionary<string, JsonObject>();
			var jsonBuilder = new JsonSerializationBuilder(jsonDictionary);
			jsonBuilder.AddEntry("StartTime", _startTimeMSec, 0)
				.AddEntry("HttpMethod", _httpMethod)
				.AddEntry("Flags", (int)_bitFlags, 0)
				.AddEntry("URL", PageUrl)
				.AddEntry("DnsTime", _dnsTimeMSec)
				.AddEntry("ConnectTime", _connectTimeMSec)
				.AddEntry("SSLTime", _sslTimeMSec)
			  .AddEntry("Wait-Time", _waitTimeMSec)
				.AddEntry("LoadTime", _loadTimeMSec)
				.AddEntry("RedirectTime", _redirectTimeMSec)
				.AddEntry("DurationTime", _durationTimeMSec)
				.AddEntry("ResponseSize", _responseSize)
				.AddEntry("SendSize", _sendSize)
				.AddEntry("TransferSize", _transferSize)
				.AddEntry("AvailableWaterfallDataRequestType", (int?)_availableWaterfallDataRequestType);

			return jsonBuilder.ToString();
		}
		#endregion

		#region Randomize Methods

		/// <summary>
		/// Clear runs first, so the flags start at None and any field that is not drawn stays at
		/// its cleared value.
		/// </summary>
		public void Randomize(IDictionary<string, CR.RandomizeParameter> parameters)
		{
			Clear();

			// Version is drawn before everything else because the version-2 gate at the end reads
			// it.
			Version = CR.RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_dnsTimeMSec = CR.RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
			// The same pattern repeats for each nullable timing and size: a drawn value of 0 or
			// below becomes null.
			if ((_dnsTimeMSec ?? 0) <= 0)
				_dnsTimeMSec = null;
			_durationTimeMSec = CR.RandomizeUtility.RandomInt(parameters, RandomizeDurationTimeMSec);
			if ((_durationTimeMSec ?? 0) <= 0)
				_durationTimeMSec = null;
			_connectTimeMSec = CR.RandomizeUtility.RandomInt(parameters, RandomizeFullConnectTimeMSec);
			if ((_connectTimeMSec ?? 0) <= 0)
				_connectTimeMSec = null;
			_httpMethod = CR.RandomizeUtility.RandomInt(parameters, RandomizeHttpMethod);
			// IsAsync is drawn only for Ajax requests, matching the single "ia" JSON key that
			// carries both flags.
			if (CR.RandomizeUtility.RandomBoolean(parameters, RandomizeIsAjax))
			{
				IsAjax = true;
				IsAsync = CR.RandomizeUtility.RandomBoolean(parameters, RandomizeIsAsync);
			}

			if (CR.RandomizeUtility.RandomBoolean(parameters, RandomizeIsSsl))
				IsSsl = true;
			_loadTimeMSec = CR.RandomizeUtility.RandomInt(parameters, RandomizeLoadTimeMSec);
			if ((_loadTimeMSec ?? 0) <= 0)
				_loadTimeMSec = null;
			if (CR.RandomizeUtility.RandomBoolean(parameters, RandomizeHasPortNumber))
			{
				_portNumber = CR.RandomizeUtility.RandomUShort(parameters, RandomizePortNumber);
				// A drawn port of 0 is stored as null, so PageUrl never shows ":0".
				if (((int?)_portNumber ?? 0) == 0)
					_portNumber = null;
			}
			CR.RandomizeUtility.RandomizeNumericList(ref _productIds,
				CR.RandomizeUtility.TryGetValue(parameters, RandomizeProductIds),
				CR.RandomizeUtility.TryGetValue(parameters, RandomizeCountProductIds));
			CR.RandomizeUtility.RandomizeNumericList(ref _productTypeIds,
				CR.RandomizeUtility.TryGetValue(parameters, RandomizeProductTypeIds),
				CR.RandomizeUtility.TryGetValue(parameters, RandomizeCountProductTypeIds));
			CR.RandomizeUtility.RandomizeNumericList(ref _providerIds,
				CR.RandomizeUtility.TryGetValue(parameters, RandomizeProviderIds),
				CR.RandomizeUtility.TryGetValue(parameters, RandomizeCountProviderIds));
			_redirectTimeMSec = CR.RandomizeUtility.RandomInt(parameters, RandomizeRedirectTimeMSec);
			if ((_redirectTimeMSec ?? 0) <= 0)
				_redirectTimeMSec = null;
			_responseSize = CR.RandomizeUtility.RandomInt(parameters, RandomizeResponseSize);
			if ((_responseSize ?? 0) <= 0)
				_responseSize = null;
			_sslTimeMSec = CR.RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);
			if ((_sslTimeMSec ?? 0) <= 0)
				_sslTimeMSec = null;
			_startTimeMSec = CR.RandomizeUtility.RandomInt(parameters, RandomizeStartTimeMSec);
			_sendSize = CR.RandomizeUtility.RandomInt(parameters, RandomizeSendSize);
			if ((_sendSize ?? 0) <= 0)
				_sendSize = null;
			_urlHost = CR.RandomizeUtility.RandomString(parameters, RandomizeUrlHost);
			// The leading "/" is what separates host or port from path when PageUrl concatenates
			// them.
			_urlPath = "/" + CR.RandomizeUtility.RandomString(parameters, RandomizeUrlPath);
			_waitTimeMSec = CR.RandomizeUtility.RandomInt(parameters, RandomizeWaitTimeMSec);
			if ((_waitTimeMSec ?? 0) <= 0)
				_waitTimeMSec = null;
			CR.RandomizeUtility.RandomizeNumericList(ref _zoneIds,
				CR.RandomizeUtility.TryGetValue(parameters, RandomizeZoneIds),
				CR.RandomizeUtility.TryGetValue(parameters, RandomizeCountZoneIds));

			byte version = Version;
			// The same gate as the binary Write and Read, so a randomized record round-trips
			// through the binary form.
			if (1 < version)
			{
				{
					_availableWaterfallDataRequestType = (AvailableWaterfallDataRequestType)Enum.ToObject(typeof(AvailableWaterfallDataRequestType), CR.RandomizeUtility.RandomInt(parameters, RandomizeAvailableWaterfallDataRequestType));
					_transferSize = CR.RandomizeUtility.RandomUInt(parameters, RandomizeTransferSize);
				}
			}
		}

		/// <summary>
		/// Host and path reset to empty strings, not null, and the start time resets to 0. The
		/// remaining nullable values and lists reset to null.
		/// </summary>
		private void Clear()
		{
			HasInvalidInput = false;
			_bitFlags = Flags.None;
			_dnsTimeMSec = null;
			_durationTimeMSec = null;
			_connectTimeMSec = null;
			_httpMethod = null;
			_loadTimeMSec = null;
			_portNumber = null;
			_productIds = null;
			_productTypeIds = null;
			_providerIds = null;
			_redirectTimeMSec = null;
			_responseSize = null;
			_sslTimeMSec = 0;
			_startTimeMSec = 0;
			_sendSize = null;
			_transferSize = null;
			_urlHost = string.Empty;
			_urlPath = string.Empty;
			_waitTimeMSec = null;
			_availableWaterfallDataRequestType = null;
			_zoneIds = null;
		}
		#endregion

		#region IJsonReaderWriter Methods

		/// <summary>
		/// Reads the dictionary held by the JsonObject through the public JSON Read.
		/// </summary>
		public void Read(JsonObject reader)
		{
			Read(reader.DictionaryObject);
		}

		/// <summary>
		/// Wraps a new dictionary in a JsonObject and fills it with the full form, host and ID
		/// lists included.
		/// </summary>
		public void Write(out JsonObject writer)
		{
			writer = new JsonObject(new Dictionary<string, JsonObject>());
			Write(writer.DictionaryObject);
		}
		#endregion

		#region IReportAggregationData Methods

		/// <summary>
		/// Domain returns the raw host. URL and URLPage both return the composed PageUrl. Any other
		/// filter goes to DetailsRecord.WebRecord and gives null when either one is missing.
		/// </summary>
		public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
		{
			object retval = null;
			switch (filter.FilterType)
			{
				case AvailableLightCustomReportNonDateKey.Domain:
					retval = _urlHost;
					break;
				case AvailableLightCustomReportNonDateKey.URL:
				case AvailableLightCustomReportNonDateKey.URLPage:
					retval = PageUrl;
					break;
				default:
					retval = DetailsRecord?.WebRecord?.GetDimensionKey(filter, delGenerateObject);
					break;
			}
			return retval;
		}

		/// <summary>
		/// Converts the field or derived sum for the metric to double?. A missing value stays null,
		/// and any metric without a case returns null.
		/// </summary>
		public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			double? retval = null;
			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.RespSize:
				case AvailablePartitionTestReportMetricType.ContentSize:
				case AvailablePartitionTestReportMetricType.TransferSize:
					var responseSize = _responseSize;
					retval = (responseSize == null) ? (double?)null : (double)responseSize;
					break;
				case AvailablePartitionTestReportMetricType.SentSize:
					var sendSize = _sendSize;
					retval = (sendSize == null) ? (double?)null : (double)sendSize;
					break;
				case AvailablePartitionTestReportMetricType.ConnectTime:
					var connectTimeMSec = _connectTimeMSec;
					retval = (connectTimeMSec == null) ? (double?)null : (double)connectTimeMSec;
					break;
				case AvailablePartitionTestReportMetricType.DnsTime:
					var dnsTimeMSec = _dnsTimeMSec;
					retval = (dnsTimeMSec == null) ? (double?)null : (double)dnsTimeMSec;
					break;
				case AvailablePartitionTestReportMetricType.AvailRequests:
				case AvailablePartitionTestReportMetricType.AvailRequestsSession:
					// Each record counts as one request, so summing this value over records counts
					// requests.
					retval = 1;
					break;
				case AvailablePartitionTestReportMetricType.LoadTime:
					var loadTimeMSec = _loadTimeMSec;
					retval = (loadTimeMSec == null) ? (double?)null : (double)loadTimeMSec;
					break;
				case AvailablePartitionTestReportMetricType.RedirectTime:
					var redirectTimeMSec = _redirectTimeMSec;
					retval = (redirectTimeMSec == null) ? (double?)null : (double)redirectTimeMSec;
					break;
				case AvailablePartitionTestReportMetricType.ResponseTime:
					var serverResponseTimeMSec = ServerResponseTimeMSec;
					retval = (serverResponseTimeMSec == null) ? (double?)null : (double)serverResponseTimeMSec;
					break;
				case AvailablePartitionTestReportMetricType.SslTime:
					var sslTimeMSec = _sslTimeMSec;
					retval = (sslTimeMSec == null) ? (double?)null : (double)sslTimeMSec;
					break;
				case AvailablePartitionTestReportMetricType.FirstByte:
					var firstByteTimeMSec = FirstByteTimeMSec;
					retval = (firstByteTimeMSec == null) ? (double?)null : (double)firstByteTimeMSec;
					break;
				case AvailablePartitionTestReportMetricType.TotalTestTime:
					var durationTimeMSec = _durationTimeMSec;
					retval = (durationTimeMSec == null) ? (double?)null : (double)durationTimeMSec;
					break;
				case AvailablePartitionTestReportMetricType.WaitRevTime:
					var waitReceiveTimeMSec = WaitReceiveTimeMSec;
					retval = (waitReceiveTimeMSec == null) ? (double?)null : (double)waitReceiveTimeMSec;
					break;
				case AvailablePartitionTestReportMetricType.WaitTime:
					var waitTimeMSec = _waitTimeMSec;
					retval = (waitTimeMSec == null) ? (double?)null : (double)waitTimeMSec;
					break;
			}
			return retval;
		}

		/// <summary>
		/// Uses the same mapping from metric to value as GetMetricValue, but passes the raw value
		/// to the GlimpseDetailsRecord helpers. Any metric without a case returns false.
		/// </summary>
		public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			var retval = false;
			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.RespSize:
				case AvailablePartitionTestReportMetricType.ContentSize:
				case AvailablePartitionTestReportMetricType.TransferSize:
					retval = GlimpseDetailsRecord.AggregateMeasurement(measurement, _responseSize, helperData);
					break;
				case AvailablePartitionTestReportMetricType.SentSize:
					retval = GlimpseDetailsRecord.AggregateMeasurement(measurement, _sendSize, helperData);
					break;
				case AvailablePartitionTestReportMetricType.ConnectTime:
					retval = GlimpseDetailsRecord.AggregateMeasurement(measurement, _connectTimeMSec, helperData);
					break;
				case AvailablePartitionTestReportMetricType.DnsTime:
					retval = GlimpseDetailsRecord.AggregateMeasurement(measurement, _dnsTimeMSec, helperData);
					break;
				case AvailablePartitionTestReportMetricType.AvailRequests:
				case AvailablePartitionTestReportMetricType.AvailRequestsSession:
					// Request metrics increment a counter instead of aggregating a value.
					retval = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData);
					break;
				case AvailablePartitionTestReportMetricType.LoadTime:
					retval = GlimpseDetailsRecord.AggregateMeasurement(measurement, _loadTimeMSec, helperData);
					break;
				case AvailablePartitionTestReportMetricType.RedirectTime:
					retval = GlimpseDetailsRecord.AggregateMeasurement(measurement, _redirectTimeMSec, helperData);
					break;
				case AvailablePartitionTestReportMetricType.ResponseTime:
					retval = GlimpseDetailsRecord.AggregateMeasurement(measurement, ServerResponseTimeMSec, helperData);
					break;
				case AvailablePartitionTestReportMetricType.SslTime:
					retval = GlimpseDetailsRecord.AggregateMeasurement(measurement, _sslTimeMSec, helperData);
					break;
				case AvailablePartitionTestReportMetricType.FirstByte:
					retval = GlimpseDetailsRecord.AggregateMeasurement(measurement, FirstByteTimeMSec, helperData);
					break;
				case AvailablePartitionTestReportMetricType.TotalTestTime:
					retval = GlimpseDetailsRecord.AggregateMeasurement(measurement, _durationTimeMSec, helperData);
					break;
				case AvailablePartitionTestReportMetricType.WaitRevTime:
					retval = GlimpseDetailsRecord.AggregateMeasurement(measurement, WaitReceiveTimeMSec, helperData);
					break;
				case AvailablePartitionTestReportMetricType.WaitTime:
					retval = GlimpseDetailsRecord.AggregateMeasurement(measurement, _waitTimeMSec, helperData);
					break;
			}
			return retval;
		}

		#endregion

		#region Data Methods

		/// <summary>
		/// Returns true when any of the given bits is set. For example, IsAjax | IsSsl with only
		/// IsSsl set gives true.
		/// </summary>
		public bool GetFlags(Flags flags)
		{
			return (0 < (_bitFlags & flags));
		}

		/// <summary>
		/// Sets the given bits when add is true and clears them when it is false. Other bits are
		/// left alone.
		/// </summary>
		public void SetFlags(Flags flags, bool add)
		{
			if (add)
				_bitFlags |= flags;
			else
				_bitFlags &= ~flags;
		}
		#endregion
	}
}
