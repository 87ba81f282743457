using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser;

/// <summary>
/// Glimpse endpoint bandwidth record.
/// </summary>
[CPDataContract(30, AllowSchemaGeneration = false)]
public class GlimpseEndpointBandwidthRecord : BaseVersionedDataAutoMember, IComparable<GlimpseEndpointBandwidthRecord>, IEquatable<GlimpseEndpointBandwidthRecord>, IGlimpseEndpointRecord {
#region Constants
	/// <summary>
	/// Current version value.
	/// </summary>
	public const byte CurrentVersionValue = 1;

	/// <summary>
	/// Class name.
	/// </summary>
	public const string ClassName = "GlimpseEndpointBandwidthRecord";
	/// <summary>
	/// JSON key to access the bandwidth sub-object.
	/// </summary>
	public const string JsonKeyBandwidth = "bn";

	/// <summary>
	/// Byte key for the city id.
	/// </summary>
	private const byte ByteKeyCityId = 1;

	/// <summary>
	/// Byte key for the continent id.
	/// </summary>
	private const byte ByteKeyContinentId = 2;

	/// <summary>
	/// Byte key for the CountryId.
	/// </summary>
	private const byte ByteKeyCountryId = 3;

	/// <summary>
	/// Byte key for the download megabit per second.
	/// </summary>
	private const byte ByteKeyDownloadMbps = 4;

	/// <summary>
	/// Byte key for the error code.
	/// </summary>
	private const byte ByteKeyErrorCode = 5;

	/// <summary>
	/// Byte key for the RegionId.
	/// </summary>
	private const byte ByteKeyRegionId = 6;

	/// <summary>
	/// Byte key for the site.
	/// </summary>
	private const byte ByteKeySite = 7;

	/// <summary>
	/// Byte key for the site hash.
	/// </summary>
	private const byte ByteKeySiteHash = 8;

	/// <summary>
	/// Byte key for the upload megabit per second.
	/// </summary>
	private const byte ByteKeyUploadMbps = 9;

	/// <summary>
	/// Constant for an optimized serialization.
	/// </summary>
	private const string SerializedWithoutDtoKey = "NonDto";
#endregion

#region Privates
	/// <summary>
	/// Available dimensions.
	/// </summary>
	private static readonly HashSet<AvailableLightCustomReportNonDateKey> SetDimensionKeys = [
		AvailableLightCustomReportNonDateKey.Site,
		AvailableLightCustomReportNonDateKey.City,
		AvailableLightCustomReportNonDateKey.Region,
		AvailableLightCustomReportNonDateKey.ErrorCode,
		AvailableLightCustomReportNonDateKey.ErrorType,
		AvailableLightCustomReportNonDateKey.ErrorMessage,
		AvailableLightCustomReportNonDateKey.CityId,
		AvailableLightCustomReportNonDateKey.ContinentId,
		AvailableLightCustomReportNonDateKey.CountryId,
		AvailableLightCustomReportNonDateKey.RegionId,
		AvailableLightCustomReportNonDateKey.MonitorId,
	];

	/// <summary>
	/// Site.
	/// </summary>
	private string _site;
#endregion

#region Properties
	/// <summary>
	/// Gets or sets the error code.
	/// </summary>
	[CPMember(ByteKeyErrorCode)]
	public AvailableBandwidthErrorCode ErrorCode { get; set; }

	/// <summary>
	/// Gets or sets the CityId.
	/// </summary>
	[CPMember(ByteKeyCityId)]
	public int CityId { get; set; }
	/// <summary>
	/// Gets or sets the continent id.
	/// </summary>
	[CPMember(ByteKeyContinentId)]
	public byte ContinentId { get; set; }
	/// <summary>
	/// Gets or sets the CountryId.
	/// </summary>
	[CPMember(ByteKeyCountryId)]
	public short CountryId { get; set; }
	/// <summary>
	/// Gets or sets the download speed in megabits per second.
	/// </summary>
	[CPMember(ByteKeyDownloadMbps, RndMinValue = 1)]
	public float? DownloadMbps { get; set; }
	/// <summary>
	/// Gets or sets the site name.
	/// </summary>
	[CPMember(ByteKeySite, RndHasValuePercentage = 100)]
	public string Site {
		get => _site;
		set => ConfigParameter.SetMember(ref _site, value, 255, "GlimpseEndpointBandwidthRecord.Site");
	}

	/// <summary>
	/// Gets or sets the site hash.
	/// </summary>
	[CPMember(ByteKeySiteHash, DoRandomize = false)]
	public ulong SiteHash { get; set; }
	/// <summary>
	/// Gets or sets the RegionId.
	/// </summary>
	[CPMember(ByteKeyRegionId)]
	public int RegionId { get; set; }
	/// <summary>
	/// Gets or sets the upload speed in megabits per second.
	/// </summary>
	[CPMember(ByteKeyUploadMbps, RndMinValue = 1)]
	public float? UploadMbps { get; set; }

	/// <inheritdoc/>
	public IPAddressStruct? Address => null;

	/// <inheritdoc/>
	public override byte CurrentVersion => CurrentVersionValue;

	/// <inheritdoc/>
	public int ErrorCodeValue => (int)ErrorCode;
	/// <inheritdoc/>
	public AvailableSyntheticErrorType ErrorType => HasError ? AvailableSyntheticErrorType.Synthetic_Generic : AvailableSyntheticErrorType.Synthetic_NoError;
	/// <inheritdoc/>
	public IPAddressStruct? FinalAddress => null;
	/// <inheritdoc/>
	public bool HasError => AvailableBandwidthErrorCode.BandwidthNoError != ErrorCode;
	/// <inheritdoc/>
	public bool HasInvalidInput { get; set; }
	/// <inheritdoc/>
	public string? Host => null;
	/// <inheritdoc/>
	public long InstantaneousId => DetailsRecord?.InstantaenousId ?? 0;
	/// <inheritdoc/>
	public string? InvalidDataLabel { get; set; }

	/// <inheritdoc/>
	public string LabelPrefix => "bandwidth";

	/// <inheritdoc/>
	public AvailableMonitorType MonitorType => AvailableMonitorType.Bandwidth;

	/// <inheritdoc/>
	public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions {
		get {
			// A new list is built on each call from the local keys followed by the details record
			// keys, so callers may change it without affecting other callers.
			List<AvailableLightCustomReportNonDateKey> result = [ .. SetDimensionKeys, .. GlimpseDetailsRecord.RegisteredDimensionsStatic];
			return result;
		}
	}

	/// <inheritdoc/>
	public List<AvailablePartitionTestReportMetricType> RegisteredMetrics => [
		AvailablePartitionTestReportMetricType.Availability_Percentage,
		AvailablePartitionTestReportMetricType.Download_Mbps,
		AvailablePartitionTestReportMetricType.Error_Percentage,
		AvailablePartitionTestReportMetricType.NR_Executions,
		AvailablePartitionTestReportMetricType.NR_Executions_With_Data,
		AvailablePartitionTestReportMetricType.NR_Invalid_Errors,
		AvailablePartitionTestReportMetricType.Upload_Mbps,
	];

	/// <inheritdoc/>
	public ulong UrlHashDJB2 => 0;
	/// <inheritdoc/>
	public string? Url => null;
	/// <inheritdoc/>
	public string? WebUrl => null;

	/// <summary>
	/// Gets or sets a flag to ignore the 'old' invisible field serializers.
	/// </summary>
	public bool SerializeUsingDto { get; set; }
	/// <summary>
	/// Details record, if already set.
	/// </summary>
	public GlimpseDetailsRecord? DetailsRecord { get; set; }
#endregion

#region Lifecycle
	/// <summary>
	/// Constructor.
	/// </summary>
	public GlimpseEndpointBandwidthRecord() {
		// no op
	}
	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="detailsRecord">Details record.</param>
	public GlimpseEndpointBandwidthRecord(GlimpseDetailsRecord detailsRecord) {
		DetailsRecord = detailsRecord;
	}
	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="copyFrom">Existing record to copy from.</param>
	public GlimpseEndpointBandwidthRecord(GlimpseEndpointBandwidthRecord copyFrom) : base(copyFrom) {
		// no op
	}

	/// <inheritdoc/>
	public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
		return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, "GlimpseEndpointBandwidthRecord.Version");
	}
#endregion

#region IGlimpseEndpointRecord Interface
	/// <inheritdoc/>
	public bool Equals(IGlimpseEndpointRecord? other) {
		if (other is not GlimpseEndpointBandwidthRecord glimpseEndpointBandwidthRecord) {
			return false;
		}

		return Equals(glimpseEndpointBandwidthRecord);
	}

	/// <inheritdoc/>
	public bool Equals(GlimpseEndpointBandwidthRecord? other) {
		return ObjectUtility.AutoMemberEquals(this, other);
	}
#endregion

#region IComparable<GlimpseEndpointBandwidthRecord> Interface
	/// <inheritdoc/>
	public int CompareTo(object? other) {
		// A null or other-typed object always sorts after this record.
		if (other is not GlimpseEndpointBandwidthRecord otherEndpointRecord) {
			return -1;
		}

		return CompareTo(otherEndpointRecord);
	}

	/// <inheritdoc/>
	public int CompareTo(GlimpseEndpointBandwidthRecord? other) {
		// Records are ordered by site first and then by city id; a null argument throws here,
		// because other is dereferenced without a check.
		int hashCompare = string.Compare(_site, other!._site);
		if (0 == hashCompare) {
			hashCompare = CityId.CompareTo(other.CityId);
		}
		return hashCompare;
	}
#endregion

#region IJsonWriter Interface
	/// <inheritdoc/>
	public void Write(out JsonObject writer) {
		Dictionary<string, JsonObject> jsonKeyValues = [ ];
		Write(jsonKeyValues);

		writer = new JsonObject(jsonKeyValues);
	}

	/// <inheritdoc/>
	public override void Write(IDictionary<string, JsonObject> writer) {
		// In DTO mode the output holds only error, speeds, site, city name and country
		// abbreviation; no "NonDto" marker is written, so Read takes the DTO path for it.
		if (SerializeUsingDto) {
			writer[JsonKeyBandwidth] = SerializationLinker<GlimpseEndpointBandwidthRecordDto>.SerializeJson(GetDto());
		} else {
			var bandwidthJson = SerializationLinker<GlimpseEndpointBandwidthRecord>.SerializeJson(this);
			// This marker tells Read to use the full member deserializer for this payload.
			bandwidthJson.DictionaryObject[SerializedWithoutDtoKey] = new JsonObject(true);
			writer[JsonKeyBandwidth] = bandwidthJson;
		}
	}
#endregion

#region IJsonReader Interface
	/// <inheritdoc/>
	public void Read(JsonObject json) {
		if (!json.IsDictionary) {
			Clear();
		} else {
			Read(json.DictionaryObject);
		}
	}

	/// <inheritdoc/>
	public void Read(IDictionary<string, JsonObject> reader, bool doClear) {
		if (doClear) {
			Clear();
		}

		Read(reader);
	}

	/// <inheritdoc/>
	public override void Read(IDictionary<string, JsonObject> reader) {
		// Returning without touching any field means a missing or non-object "bn" entry leaves the
		// record as it was, so callers that need a fresh record should use the overload with
		// doClear set.
		if (!reader.TryGetValue(JsonKeyBandwidth, out var bandwidthObject)) {
			return;
		}

		if (!bandwidthObject.IsDictionary) {
			return;
		}

		var bandwidthDict = bandwidthObject.DictionaryObject;
		// The "NonDto" marker written by Write selects the full member serializer; any payload
		// without it, or with it set to false, is treated as the compact DTO form.
		if (bandwidthDict.TryGetValue(SerializedWithoutDtoKey, out var withoutDtoObject) && withoutDtoObject.BooleanObject) {
			var thisObject = this;
			SerializationLinker<GlimpseEndpointBandwidthRecord>.DeserializeJson(bandwidthDict, ref thisObject);
		} else {
			GlimpseEndpointBandwidthRecordDto? dto = null;
			SerializationLinker<GlimpseEndpointBandwidthRecordDto>.DeserializeJson(bandwidthDict, ref dto);
			SetFromDto(dto);
		}

		// SiteHash is never read from JSON; it is always recomputed from the site string, so the
		// hash matches the site that was just loaded.
		SiteHash = HashUtility.DJB2_64(_site);

		// Both speeds go through the shared validation after loading, whichever JSON form was
		// read.
		DownloadMbps = GlimpseDetailsRecord.ValidateFloatNullable(DownloadMbps, "download-mbps", this);
		UploadMbps = GlimpseDetailsRecord.ValidateFloatNullable(UploadMbps, "upload-mbps", this);
	}
#endregion

#region IBinaryWriter Interface
	/// <inheritdoc/>
	public override void Write(BinaryWriter writer) {
		base.Write(writer);

		SerializationLinker<GlimpseEndpointBandwidthRecord>.SerializeByteKeys(writer, this);
	}
#endregion

#region IBinaryReader Interface
	/// <inheritdoc/>
	public override void Read(BinaryReader reader) {
		base.Read(reader);

		var thisObject = this;
		SerializationLinker<GlimpseEndpointBandwidthRecord>.DeserializeByteKeys(reader, ref thisObject);
	}
#endregion

#region IRandomize Interface
	/// <inheritdoc/>
	public override void Randomize(IDictionary<string, RandomizeParameter>? parameters) {
		// The hash is computed after the base randomization so that it reflects the randomized
		// site, which may be null.
		base.Randomize(parameters);

		// allow site to be null value
		SiteHash = HashUtility.DJB2_64(_site);
	}
#endregion

#region IBaseVersionedData Interface
	/// <inheritdoc/>
	public override void Clear() {
		// DownloadMbps and UploadMbps are reset as well, so a cleared record reports no speeds.
		DownloadMbps = null;
		UploadMbps = null;
		CityId = 0;
		RegionId = 0;
		CountryId = 0;
		ContinentId = 0;

		ErrorCode = AvailableBandwidthErrorCode.BandwidthNoError;

		_site = null;
		SiteHash = 0;
	}
#endregion

#region IGlimpseEndpointRecord Interface
	/// <inheritdoc/>
	public void PrepareForCache() {
		// remove the site string (if hash)
		if (0 < SiteHash) {
			_site = null;
		}
	}

	/// <inheritdoc/>
	public object? GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject) {
		object? result = null;
		switch (filter.FilterType) {
			// A site string takes priority; the delegate is used only when the string has been
			// removed but a hash is still present, and otherwise the result stays null.
			case AvailableLightCustomReportNonDateKey.Site: {
				if (!string.IsNullOrEmpty(_site)) {
					result = _site;
				} else if (0 < SiteHash) {
					result = delGenerateObject(this, filter);
				}
				break;
			}
			case AvailableLightCustomReportNonDateKey.City:
			case AvailableLightCustomReportNonDateKey.Region:
			case AvailableLightCustomReportNonDateKey.ErrorMessage:
			case AvailableLightCustomReportNonDateKey.MonitorId: {
				result = delGenerateObject(this, filter);
				break;
			}
			case AvailableLightCustomReportNonDateKey.ErrorCode: {
				result = GlimpseDetailsRecord.GetErrorCodeDimensionString(MonitorType, ErrorCodeValue);
				break;
			}
			case AvailableLightCustomReportNonDateKey.ErrorType: {
				result = (byte)ErrorType;
				break;
			}
			case AvailableLightCustomReportNonDateKey.CityId: {
				// Numeric filters get the raw id; text filters get the generated name, with an
				// empty string when none is produced, so the key is never null in that mode.
				if (!filter.IsFilterTextBasedOrDisplayAsFullText) {
					result = CityId;
				} else {
					result = delGenerateObject(this, filter) ?? string.Empty;
				}
				break;
			}
			case AvailableLightCustomReportNonDateKey.RegionId: {
				if (!filter.IsFilterTextBasedOrDisplayAsFullText) {
					result = RegionId;
				} else {
					result = delGenerateObject(this, filter) ?? string.Empty;
				}
				break;
			}
			case AvailableLightCustomReportNonDateKey.CountryId: {
				if (!filter.IsFilterTextBasedOrDisplayAsFullText) {
					result = CountryId;
				} else {
					result = delGenerateObject(this, filter) ?? string.Empty;
				}
				break;
			}
			case AvailableLightCustomReportNonDateKey.ContinentId: {
				if (!filter.IsFilterTextBasedOrDisplayAsFullText) {
					result = ContinentId;
				} else {
					result = delGenerateObject(this, filter) ?? string.Empty;
				}
				break;
			}
			default: {
				// Any dimension not handled here goes to the attached details record, giving null
				// when no details record is set.
				result = DetailsRecord?.GetDimensionKey(filter, delGenerateObject);
				break;
			}
		}

		return result;
	}

	/// <inheritdoc/>
	public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData) {
		switch (metricType) {
			case AvailablePartitionTestReportMetricType.Availability_Percentage: {
				// Each execution adds a weight of 1, with 1 for success and 0 for failure; for
				// example 3 successes out of 4 give 75 percent.
				return GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, HasError ? 0 : 1, 1, helperData);
			}
			case AvailablePartitionTestReportMetricType.Download_Mbps: {
				return GlimpseDetailsRecord.AggregateMeasurement(measurement, DownloadMbps, helperData);
			}
			case AvailablePartitionTestReportMetricType.Error_Percentage: {
				return GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, HasError ? 1 : 0, 1, helperData);
			}
			case AvailablePartitionTestReportMetricType.NR_Executions: {
				return GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData);
			}
			case AvailablePartitionTestReportMetricType.NR_Executions_With_Data:
			case AvailablePartitionTestReportMetricType.NR_Invalid_Errors: {
				// Both counters count only failed executions for this record type.
				return GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, HasError, helperData);
			}
			case AvailablePartitionTestReportMetricType.Upload_Mbps: {
				return GlimpseDetailsRecord.AggregateMeasurement(measurement, UploadMbps, helperData);
			}
			default: {
				return false;
			}
		}
	}

	/// <inheritdoc/>
	public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData) {
		switch (metricType) {
			case AvailablePartitionTestReportMetricType.Availability_Percentage: {
				return HasError ? 0 : 1;
			}
			case AvailablePartitionTestReportMetricType.Download_Mbps: {
				return DownloadMbps;
			}
			case AvailablePartitionTestReportMetricType.Error_Percentage: {
				return HasError ? 1 : 0;
			}
			case AvailablePartitionTestReportMetricType.NR_Executions: {
				return 1;
			}
			case AvailablePartitionTestReportMetricType.NR_Executions_With_Data:
			case AvailablePartitionTestReportMetricType.NR_Invalid_Errors: {
				// This must match AggregateMeasurement so that single values and aggregates agree.
				return HasError ? 1 : 0;
			}
			case AvailablePartitionTestReportMetricType.Upload_Mbps: {
				return UploadMbps;
			}
			default: {
				return null;
			}
		}
	}
#endregion

#region DTO Methods
	/// <summary>
	/// Gets the current object as a data transmission object (for JSON serialization).
	/// </summary>
	/// <returns>DTO root.</returns>
	public GlimpseEndpointBandwidthRecordDto GetDto() {
		// The DTO carries names rather than ids, so RegionId and ContinentId are not transmitted
		// and are restored from the country and city lookups in SetFromDto.
		GlimpseEndpointBandwidthRecordDto result = new() {
			Error = ErrorCode,
			Download = DownloadMbps,
			Upload = UploadMbps,
			Site = Site,
		};

		// Only positive ids are looked up; the name or abbreviation stays null when the lookup job
		// is not available or the id is unknown.
		if (0 < CityId) {
			FeederCountryStateCity? city = FeederCountryStateCityJob.Instance?[CityId];
			result.City = city?.Name;
		}

		if (0 < CountryId) {
			FeederCountry? country = FeederCountryJob.Instance?[CountryId];
			result.Country = country?.Abbreviation;
		}

		return result;
	}

	/// <summary>
	/// Sets from an exising data transmission object (for JSON serialization).
	/// </summary>
	/// <param name="dto">DTO root to set from.</param>
	public void SetFromDto(GlimpseEndpointBandwidthRecordDto dto) {
		ErrorCode = dto.Error;
		DownloadMbps = dto.Download;
		UploadMbps = dto.Upload;
		// Site goes through the property setter, so the same length limit of 255 and member checks
		// apply as for any other assignment.
		Site = dto.Site;

		// When the country abbreviation is missing or unknown, or the country lookup job is not
		// running, all location ids are reset to zero instead of keeping stale values.
		FeederCountry? feederCountry = FeederCountryJob.Instance?.Find(dto.Country);
		if (null == feederCountry) {
			CityId = 0;
			RegionId = 0;
			CountryId = 0;
			ContinentId = 0;
			return;
		}

		CountryId = feederCountry.Id;
		ContinentId = feederCountry.ContinentId;

		// If the city is not found, CityId and RegionId keep their previous values while country
		// and continent are updated.
		FeederCountryStateCity? feederCity = FeederCountryStateCityJob.Instance?.Find(feederCountry.Id, dto.City);
		if (null != feederCity) {
			CityId = feederCity.Id;
			RegionId = feederCity.StateId;
			return;
		}
	}
#endregion

#region Related Classes
	/// <summary>
	/// Data transmission for this type of object (to JSON format).
	/// </summary>
	[CPDataContract(31, AllowByteKeySerialization = false)]
	public class GlimpseEndpointBandwidthRecordDto : BaseVersionedDataAutoMember {
		/// <summary>
		/// Current version value.
		/// </summary>
		public new const byte CurrentVersionValue = 1;

		/// <summary>
		/// Error code.
		/// </summary>
		[CPMember]
		public AvailableBandwidthErrorCode Error { get; set; }

		/// <summary>
		/// City name.
		/// </summary>
		[CPMember]
		public string? City { get; set; }
		/// <summary>
		/// Country abbreviation.
		/// </summary>
		[CPMember]
		public string? Country { get; set; }
		/// <summary>
		/// Download speed (in Mbps).
		/// </summary>
		[CPMember]
		public float? Download { get; set; }
		/// <summary>
		/// Site name.
		/// </summary>
		[CPMember(ByteKeySite, RndHasValuePercentage = 100)]
		public string? Site { get; set; }
		/// <summary>
		/// Upload speed (in Mbps).
		/// </summary>
		[CPMember(ByteKeyUploadMbps, RndMinValue = 1)]
		public float? Upload { get; set; }

		/// <inheritdoc/>
		public override byte CurrentVersion => CurrentVersionValue;
	}
#endregion
}
