/*
 * Holds one trace-route endpoint result as raw hop data, a summary derived from it, or both, plus
 * an optional details record that supplies user id, timestamp, monitor type and network device
 * type. Binary serialization writes both children, while JSON carries only the raw trace route
 * under "tr" and the network device type under "nd". Reporting calls (metrics, aggregation and
 * most dimensions) delegate to the summary, so they yield nothing until AssignTraceRouteSummary
 * has built one, or binary Read or Randomize has supplied it. Error and host properties check the
 * raw data first, then the summary, then a default.
 */
#region Includes
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.IO;
using System.Net;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Monitor;

using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
	{
	#region Classes
	/// <summary>
	/// Endpoint record for trace-route monitoring. Identity properties such as UserId, TimestampUtc
	/// and MonitorType read through _detailsRecord and fall back to fixed defaults when it is null.
	/// </summary>
	[Serializable()]
	[DataContract()]
	public class GlimpseTraceRouteRecord: BaseVersionedData
								, ICloneable, IComparable<GlimpseTraceRouteRecord>, IEquatable<IGlimpseEndpointRecord>
								, IEquatable<GlimpseTraceRouteRecord>, IGlimpseEndpointRecord
		{
		#region Constants
		/// <summary>
		/// The binary layout depends on Version: only version 2 writes and reads an extra reserved
		/// Int32 after the child objects.
		/// </summary>
		public const byte CurrentVersionValue = 3;
		/// <summary>
		/// JSON key for the raw trace-route dictionary; Write emits it and Read looks for it.
		/// </summary>
		public const string ParameterTraceRoute = "tr";
		public const string ParameterTraceRouteSummaryInternalCommunication = "tr/i";

		public const string ClassName = "GlimpseTraceRouteRecord";
		public const string RandomizeVersionKey = ClassName + ".Version";
		public const string RandomizeHasTraceRouteSummaryKey = ClassName + ".HasTraceRouteSummary";
		#endregion

		#region Randomize
		/// <summary>
		/// Randomize draws the record's Version from this parameter, which defaults to the current
		/// version.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		/// <summary>
		/// Randomize uses this flag to decide whether a record gets a summary or raw trace-route
		/// data, never both.
		/// </summary>
		private static readonly RandomizeParameter RandomizeHasTraceRouteSummary = new BooleanRandomizeParameter(RandomizeHasTraceRouteSummaryKey, 50);
		#endregion

		/// <summary>
		/// Filled once by the static constructor. Being a set, it drops duplicates between the
		/// fixed endpoint keys and the summary's dimensions.
		/// </summary>
		private static readonly System.Collections.Generic.HashSet<AvailableLightCustomReportNonDateKey> SetDimensionKeys;

		#region Private Fields
		private GlimpseTraceRouteSummaryRecord _traceRouteSummary;
		private TraceRouteData _traceRoute;
		private bool _readFromJson;

		private GlimpseDetailsRecord _detailsRecord = null;
		#endregion

		#region Constructors
		/// <summary>
		/// A throwaway default summary is built only to collect the dimensions it registers. That
		/// makes the static set cover every summary dimension without a summary instance existing.
		/// </summary>
		static GlimpseTraceRouteRecord()
			{
			SetDimensionKeys = new System.Collections.Generic.HashSet<AvailableLightCustomReportNonDateKey>();
			SetDimensionKeys.Add(AvailableLightCustomReportNonDateKey.GlimpseEndpointAddress);
			SetDimensionKeys.Add(AvailableLightCustomReportNonDateKey.GlimpseEndpointProtocolType);
			SetDimensionKeys.Add(AvailableLightCustomReportNonDateKey.GlimpseEndpointDomain);
			SetDimensionKeys.Add(AvailableLightCustomReportNonDateKey.ErrorCode);
			SetDimensionKeys.Add(AvailableLightCustomReportNonDateKey.ErrorType);
			SetDimensionKeys.Add(AvailableLightCustomReportNonDateKey.GlimpseEndpointConnectionType);
			SetDimensionKeys.Add(AvailableLightCustomReportNonDateKey.MonitorType);
			SetDimensionKeys.Add(AvailableLightCustomReportNonDateKey.Domain);

			var summary = new GlimpseTraceRouteSummaryRecord();
			var lstDimensions = summary.RegisteredDimensions;
			lstDimensions.ForEach(x => SetDimensionKeys.Add(x));
			}

		public GlimpseTraceRouteRecord()
			{
			}

		/// <summary>
		/// Stores the given details record by reference; it is not copied.
		/// </summary>
		public GlimpseTraceRouteRecord(GlimpseDetailsRecord detailsRecord)
			{
			_detailsRecord = detailsRecord;
			}

		/// <summary>
		/// Copy constructor. Both children are deep-copied through their own copy constructors.
		/// _readFromJson, HasInvalidInput and IsAlreadyProcessed are not copied, so a copy compares
		/// field by field in Equals.
		/// </summary>
		public GlimpseTraceRouteRecord(GlimpseDetailsRecord detailsRecord, GlimpseTraceRouteRecord copyFrom)
			: base(copyFrom)
			{
			_detailsRecord = detailsRecord;
			// With no details record, a new one is created, marked SyntheticTraceRoute and pointed
			// back at this copy. That gives the copy a consistent owner for MonitorType and the
			// other identity lookups.
			if (_detailsRecord == null)
				{
				_detailsRecord = new GlimpseDetailsRecord();
				_detailsRecord.MonitorType = AvailableMonitorType.SyntheticTraceRoute;
				_detailsRecord.EndpointRecord = this;
				}

			if (copyFrom._traceRoute != null)
				_traceRoute = new TraceRouteData(copyFrom._traceRoute);

			if (copyFrom._traceRouteSummary != null)
				_traceRouteSummary = new GlimpseTraceRouteSummaryRecord(copyFrom._traceRouteSummary, true);
			}
		#endregion

		#region Static Functions
		public static System.Collections.Generic.IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, System.Collections.Generic.IDictionary<string, RandomizeParameter> parameters)
			{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
			}

		/// <summary>
		/// Joins the user id, a '-' and the timestamp in TimeStamp14AsID form. For example, user 42
		/// yields "42-" followed by that timestamp string.
		/// </summary>
		public static string GetKeyRecordString(long userId, DateTime timestampUtc)
			{
			return string.Format("{0}{1}{2}", userId, '-', DateTimeUtility.GetString(timestampUtc, DateTimeUtility.Format.TimeStamp14AsID));
			}
		#endregion

		#region Virtual Functions
		/// <summary>
		/// The clone shares this record's details object instead of copying it. A fresh details
		/// record is created only when this one has none.
		/// </summary>
		public object Clone()
			{
			return new GlimpseTraceRouteRecord(this._detailsRecord, this);
			}

		/// <summary>
		/// Any argument that is not a GlimpseTraceRouteRecord, null included, returns -1, so this
		/// record sorts before it.
		/// </summary>
		public int CompareTo(object other)
			{
			var otherObject = other as GlimpseTraceRouteRecord;
			if (otherObject == null)
				return -1;

			return this.CompareTo(otherObject);
			}

		/// <summary>
		/// Only the raw trace route is compared; summaries are ignored. A record with raw data
		/// sorts before one without, and two records without raw data compare equal (0).
		/// </summary>
		public int CompareTo(GlimpseTraceRouteRecord other)
			{
			int compareValue = 0;

			if (_traceRoute != null)
				{
				if (other._traceRoute != null)
					compareValue = _traceRoute.CompareTo(other._traceRoute);
				else
					compareValue = -1;
				}
			else if (other._traceRoute != null)
				compareValue = 1;

			return compareValue;
			}
		#endregion

		#region Serialization
		#region IBinaryReaderWriter
		/// <summary>
		/// Order is base fields, raw trace route, summary, reserved slot (version 2 only), then end
		/// marker. Read must consume them in exactly this order.
		/// </summary>
		public override void Write(BinaryWriter writer)
			{
			base.Write(writer);

			BinaryFileUtility.WriteObject(writer, _traceRoute);
			BinaryFileUtility.WriteObject(writer, _traceRouteSummary);

			// reserved space
			if (Version == 2)
				writer.Write(0);

			BinaryFileUtility.WriteEndOfRecord(writer);
			}

		/// <summary>
		/// Clears _readFromJson so that Equals compares fields for binary-read records.
		/// </summary>
		public override void Read(BinaryReader reader)
			{
			_readFromJson = false;
			base.Read(reader);

			BinaryFileUtility.ReadObject<TraceRouteData>(reader, ref _traceRoute, false);
			BinaryFileUtility.ReadObject<GlimpseTraceRouteSummaryRecord>(reader, ref _traceRouteSummary, false);
			// The summary is deserialized without knowing its owner, so Parent is reattached here.
			if (_traceRouteSummary != null)
				_traceRouteSummary.Parent = this;

			// reserved space
			if (Version == 2)
				reader.ReadInt32();

			BinaryFileUtility.ReadEndOfRecord(reader);
			}
		#endregion

		#region JSON
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1308")]
		public void Write(out JsonObject writer)
			{
			// base.Write calls the base-class implementation, not the override below, so this path
			// adds no "nd" entry. The summary is never written to JSON, so a JSON round trip keeps
			// only the raw trace route.
			var j = new System.Collections.Generic.Dictionary<string, JsonObject>();
			writer = new JsonObject(j);
			base.Write(j);

			// for coding consistency purposes, the JSON name of TraceRouteData is m/tr
			if (_traceRoute != null)
				{
				var trDictionary = new System.Collections.Generic.Dictionary<string, JsonObject>(_traceRoute.DictionaryCapacity);
				_traceRoute.WriteWithKeyCasing(trDictionary, false);

				j[ParameterTraceRoute] = new JsonObject(trDictionary);
				}
			}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1308")]
		public override void Write(System.Collections.Generic.IDictionary<string, JsonObject> writer)
			{
			var sb = new JsonSerializationBuilder(writer);

			if (!writer.ContainsKey("nd"))
				sb.AddEntry("nd", (byte)NetworkDeviceType, (byte)AvailableGlimpseSonarNetworkDeviceType.Unknown);

			// for coding consistency purposes, the JSON name of TraceRouteData is m/tr
			if (_traceRoute != null)
				{
				var trDictionary = new System.Collections.Generic.Dictionary<string, JsonObject>(_traceRoute.DictionaryCapacity);
				_traceRoute.WriteWithKeyCasing(trDictionary, false);

				writer[ParameterTraceRoute] = new JsonObject(trDictionary);
				}
			}

		/// <summary>
		/// The dictionary is validated first, and the record is always cleared before reading.
		/// </summary>
		public void Read(JsonObject reader)
			{
			reader.ValidateDictionary();
			Read(reader.DictionaryObject, true);
			}

		public override void Read(System.Collections.Generic.IDictionary<string, JsonObject> reader)
			{
			this.Read(reader, true);
			}

		/// <summary>
		/// With doClear false, existing children remain unless "tr" replaces the raw data. Setting
		/// _readFromJson makes Equals treat this record as equal to any other.
		/// </summary>
		public void Read(System.Collections.Generic.IDictionary<string, JsonObject> reader, bool doClear)
			{
			if (doClear)
				this.Clear();

			_readFromJson = true;

			var deserializer = new JsonDeserializer(reader);

			// "nd" is applied only when a details record exists and its current value is Unknown,
			// so a known device type is never overwritten. A missing key reads as 0 and is cast
			// through byte.
			if (_detailsRecord != null)
				{
				var existValue = _detailsRecord.NetworkDeviceType;
				if (existValue == AvailableGlimpseSonarNetworkDeviceType.Unknown)
					_detailsRecord.NetworkDeviceType = (AvailableGlimpseSonarNetworkDeviceType)(byte)deserializer.GetInt("nd", 0);
				}

			JsonObject jsonObject;
			// _traceRoute is replaced only when "tr" is present and is a dictionary. Otherwise it
			// keeps its value, which is null after a clearing read.
			if (reader.TryGetValue(ParameterTraceRoute, out jsonObject) && (jsonObject.IsDictionary))
				{
				_traceRoute = new TraceRouteData();
				_traceRoute.ReadWithKeyCasing(jsonObject.DictionaryObject, false);
				}
			}
		#endregion
		#endregion

		#region Public Functions
		/// <summary>
		/// Leaves _detailsRecord and _readFromJson unchanged; only the invalid-input flag and both
		/// children are reset.
		/// </summary>
		public void Clear()
			{
			this.HasInvalidInput = false;

			_traceRoute = null;
			_traceRouteSummary = null;
			}

		/// <summary>
		/// Produces up to two key/value rows, summary first, and omits a row for a missing child.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format)
			{
			var writer = new HtmlWriter();
			if (_traceRouteSummary != null)
				{
				writer.TableKeyValueRecord("Trace-Route-Summary", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _traceRouteSummary));
				}

			if (_traceRoute != null)
				{
				writer.TableKeyValueRecord("Trace-Route", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _traceRoute));
				}
			return writer.ToString();
			}

		public bool Equals(IGlimpseEndpointRecord other)
			{
			var csOther = other as GlimpseTraceRouteRecord;
			return csOther != null && Equals(csOther);
			}

		public bool Equals(GlimpseTraceRouteRecord other)
			{
			// if one object was created from JSON, then everything must be equal
			// its not required to go through the whole list, since the GetAllDictionaryValues()
			// encapsulates all values and are the only one serialized when reading from json

			// PROBLEM: JSON, especially for the HEX string stores 7 characters.  The BinaryFileUtility uses 8.
			// therefore, serialized values are not equal
			var equalFromJson = _readFromJson || other._readFromJson;

			var isEqual = equalFromJson ||
							(
							base.Equals(other)
							&& ObjectUtility.Equals(_traceRouteSummary, other._traceRouteSummary)
							&& ObjectUtility.Equals(_traceRoute, other._traceRoute)
							);
			return isEqual;
			}

		/// <summary>
		/// Clear runs first, so after randomizing exactly one of the summary or the raw trace route
		/// is set and the other is null.
		/// </summary>
		public void Randomize(System.Collections.Generic.IDictionary<string, RandomizeParameter> parameters)
			{
			Clear();

			// retrieve the version
			this.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

			var version = this.Version;

			// trace route
			if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTraceRouteSummary))
				{
				_traceRouteSummary = RandomizeUtility.RandomizeObject<GlimpseTraceRouteSummaryRecord>(parameters);
				// A randomized summary is attached to this record as its parent, the same as after
				// a binary read.
				_traceRouteSummary.Parent = this;
				}
			else
				_traceRoute = RandomizeUtility.RandomizeObject<TraceRouteData>(parameters);
			}
		#endregion

		#region IInvalidInput
		public bool HasInvalidInput { get; set; }

		public IInvalidInput GetFirstInvalidInputData()
			{
			return this.HasInvalidInput ? this : null;
			}
		#endregion

		#region IReportAggregationData
		/// <summary>
		/// Returns false without aggregating when no summary exists; call AssignTraceRouteSummary
		/// beforehand for records holding only raw data.
		/// </summary>
		public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
			{
			return _traceRouteSummary == null ? false : _traceRouteSummary.AggregateMeasurement(measurement, metricType, helperData);
			}

		/// <summary>
		/// Yields null for every metric when no summary exists.
		/// </summary>
		public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
			{
			return _traceRouteSummary == null ? null : _traceRouteSummary.GetMetricValue(metricType, helperData);
			}
		#endregion

		#region IReportDimensionRegistered Properties
		/// <summary>
		/// Builds a new list on each call. It can hold duplicates, because the static set already
		/// includes the summary's dimensions and they are added again here.
		/// </summary>
		public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
			{
			get
				{
				var lstDimension = new List<AvailableLightCustomReportNonDateKey>(SetDimensionKeys);
				lstDimension.AddRange((_traceRouteSummary ?? new GlimpseTraceRouteSummaryRecord()).RegisteredDimensions);
				lstDimension.AddRange(GlimpseDetailsRecord.RegisteredDimensionsStatic);
				return lstDimension;
				}
			}

		public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
			{
			get
				{
				var lstMetrics = new List<AvailablePartitionTestReportMetricType>();

				// A default summary stands in when none exists, so the metric list is the same
				// whether or not the summary has been built.
				lstMetrics.AddRange((_traceRouteSummary ?? new GlimpseTraceRouteSummaryRecord()).RegisteredMetrics);
				return lstMetrics;
				}
			}
		#endregion

		#region IReportDimensionData
		/// <summary>
		/// Endpoint and connection keys go to the caller's delegate, while error, monitor-type and
		/// constant keys are answered here. Every other key is tried on the summary first and then
		/// on the details record, returning null if neither answers.
		/// </summary>
		public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
			{
			switch (filter.FilterType)
				{
				case AvailableLightCustomReportNonDateKey.GlimpseEndpointAddress:
				case AvailableLightCustomReportNonDateKey.GlimpseEndpointDomain:
					return delGenerateObject(this, filter);
				case AvailableLightCustomReportNonDateKey.ErrorCode:
					// Uses the details record's error-code dimension when present, otherwise the
					// boxed int of ErrorCode.
					return (_detailsRecord != null) ? _detailsRecord.ErrorCodeDimension : (object)this.ErrorCodeValue;
				case AvailableLightCustomReportNonDateKey.ErrorType:
					return (byte)this.ErrorType;
				case AvailableLightCustomReportNonDateKey.Domain:
				case AvailableLightCustomReportNonDateKey.GlimpseEndpointConnectionType:
					return delGenerateObject(this, filter);
				case AvailableLightCustomReportNonDateKey.MonitorType:
					return (byte)this.MonitorType;
				case AvailableLightCustomReportNonDateKey.GlimpseEndpointIsWeb:
					return true;
				case AvailableLightCustomReportNonDateKey.GlimpseEndpointProtocolType:
					return 12;
				case AvailableLightCustomReportNonDateKey.GlimpseInstantaneousId:
					{
					long instantaneousId = this.InstantaneousId;
					// A zero or negative id, including the 0 returned when no details record
					// exists, gives null rather than a key.
					return instantaneousId > 0 ? (object)instantaneousId : null;
					}
				default:
					object keyValue;
					keyValue = _traceRouteSummary?.GetDimensionKey(filter, delGenerateObject);
					if(keyValue is null)
						{
						keyValue = DetailsRecord?.GetDimensionKey(filter, delGenerateObject, false);
						}

					return keyValue;
				}
			}
		#endregion

		#region IGlimpseEndpointValue
		/// <summary>
		/// When HasError is false, the result is Success. With neither child present, HasError
		/// defaults to true, so the result is TraceRouteUnknown.
		/// </summary>
		public AvailableSyntheticErrorType ErrorType
			{
			get
				{
				if (!HasError)
					return AvailableSyntheticErrorType.Success;

				return _traceRoute?.ErrorType ?? _traceRouteSummary?.ErrorType ?? AvailableSyntheticErrorType.TraceRouteUnknown;
				}
			}

		public int ErrorCodeValue { get { return (int)ErrorCode; } }

		public AvailableTraceRouteErrorCode ErrorCode
			{
			get
				{
				return _traceRoute?.ErrorCode ?? _traceRouteSummary?.ErrorCode ?? AvailableTraceRouteErrorCode.Unknown;
				}
			}

		/// <summary>
		/// With no raw data and no summary, the record counts as failed.
		/// </summary>
		public bool HasError
			{
			get { return _traceRoute?.HasError ?? _traceRouteSummary?.HasError ?? true; }
			}

		public string Host
			{
			get { return _traceRoute?.Host ?? _traceRouteSummary?.Host; }
			}

		/// <summary>
		/// Comes only from the summary, so it is null for a record that has only raw data until
		/// AssignTraceRouteSummary runs.
		/// </summary>
		public IPAddressStruct? Address
			{
			get { return _traceRouteSummary?.Address; }
			}

		public IPAddressStruct? FinalAddress { get { return Address; } }
		#endregion

		#region IGlimpseEndpointRecord
		[DataMember]
		public TraceRouteData TraceRoute
			{
			get { return _traceRoute; }
			set { _traceRoute = value; }
			}

		[DataMember]
		public GlimpseTraceRouteSummaryRecord TraceRouteSummary
			{
			get { return _traceRouteSummary; }
			set { _traceRouteSummary = value; }
			}

		public string GlimpseKey { get { return _detailsRecord?.GlimpseKeyNonWeb; } }

		/// <summary>
		/// Returns 0 when there is no details record.
		/// </summary>
		public long InstantaneousId { get { return this.DetailsRecord?.InstantaenousId ?? 0; } }

		public string KeyRecordString { get { return GetKeyRecordString(this.UserId, TimestampUtc); } }

		public string LabelPrefix { get { return "trace-route"; } }
		#endregion

		#region IGlimpseEndpointInformation
		public IPAddress UserIPAddress { get { return _detailsRecord?.UserIPAddress; } }
		public AvailableMonitorType MonitorType { get { return _detailsRecord?.MonitorType ?? AvailableMonitorType.SyntheticTraceRoute; } }

		/// <summary>
		/// The setter does nothing when no details record exists, so the getter then still returns
		/// Unknown.
		/// </summary>
		public AvailableGlimpseSonarNetworkDeviceType NetworkDeviceType
			{
			get { return _detailsRecord?.NetworkDeviceType ?? AvailableGlimpseSonarNetworkDeviceType.Unknown; }
			set
				{
				if (_detailsRecord != null)
					_detailsRecord.NetworkDeviceType = value;
				}
			}

		/// <summary>
		/// Returns DateTime.MinValue without a details record, which also feeds KeyRecordString.
		/// </summary>
		public DateTime TimestampUtc { get { return _detailsRecord?.TimestampUtc ?? DateTime.MinValue; } }

		public long UserId { get { return _detailsRecord?.UserId ?? 0; } }
		#endregion

		#region IGlimpseEndpointToggleIsAlreadyProcessed
		public bool IsAlreadyProcessed { get; set; }
		#endregion

		#region IGlimpseEndpointValueInfo
		public string Url { get { return this.Host; } }
		public string WebUrl
			{
			get
				{
				string url = this.Host;
				return string.IsNullOrEmpty(url) ? (string)null : "http://" + url;
				}
			}

		public object Key { get { return this.KeyRecordString; } }
		public string InvalidDataLabel { get; set; }
		/// <summary>
		/// Always 0 for this record type.
		/// </summary>
		public ulong UrlHashDJB2 { get { return 0; } }
		#endregion

		#region IGlimpseEndpointValueDetails
		public GlimpseDetailsRecord DetailsRecord
			{
			get
				{
				return _detailsRecord;
				}
			set { _detailsRecord = value; }
			}
		#endregion

		#region Child Records
		/// <summary>
		/// Builds the summary from the raw trace route and links it to this record and its details.
		/// Without raw data, any existing summary is kept.
		/// </summary>
		public void AssignTraceRouteSummary(bool preventTruncatedUrls)
			{
			if (this._traceRoute != null)
				this._traceRouteSummary = new GlimpseTraceRouteSummaryRecord(this._traceRoute, this._detailsRecord, preventTruncatedUrls, this);
			}
		#endregion

		#region Synthetic Data
		/// <summary>
		/// Hops with NetworkDeviceId 0 are matched by address within the sonar group. On a match
		/// they receive the device id and type, and their name is cleared. Hops that already have
		/// an id only refresh their device type. Does nothing without raw data.
		/// </summary>
		public void AssignHopNetworkDeviceIds(int sonarGroupId, FeederGlimpseSonarNetworkDeviceJob sonarNetworkDeviceJob)
			{
			int totalReplyList = this._traceRoute?.CountPingReplyData ?? 0;
			for (int index = 0; index < totalReplyList; index++)
				{
				var hop = this._traceRoute.ListPingReplyData[index];
				if (hop.NetworkDeviceId == 0)
					{
					var networkDevice = sonarNetworkDeviceJob.GetMatchingNetworkDevice(sonarGroupId, hop.AddressStruct);
					if (networkDevice != null)
						{
						hop.NetworkDeviceId = networkDevice.Id;
						hop.NetworkDeviceType = networkDevice.SonarNetworkDeviceType;
						hop.NetworkDeviceName = null;
						}
					}
				else
					{
					var networkDevice = sonarNetworkDeviceJob[hop.NetworkDeviceId];
					if (networkDevice != null)
						hop.NetworkDeviceType = networkDevice.SonarNetworkDeviceType;
					}
				}
			}

		/// <summary>
		/// Delegates to the summary when one exists; the raw trace route is left untouched.
		/// </summary>
		public void PrepareForCache()
			{
			this._traceRouteSummary?.PrepareForCache();
			}
		#endregion

		#region IBaseVersioning properties
		/// <summary>
		/// Reports version 3 as the current version to the base versioning logic.
		/// </summary>
		public override byte CurrentVersion => CurrentVersionValue;
		#endregion
		}
	#endregion
	}
