/*
 * Holds the result of one endpoint bandwidth test: download and upload speed, an error code, a
 * site, and location ids. It answers report dimension and metric queries. JSON output goes under
 * the key "bn" in one of two forms: a compact DTO with city and country names, or every member
 * plus a "NonDto" flag. Read uses that flag to pick the matching path, then recomputes SiteHash
 * from the site and revalidates both speeds. Binary output writes the base data and then the
 * byte-keyed members. Dimensions it does not handle itself are passed to the attached
 * GlimpseDetailsRecord.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    [CPDataContract((ushort)30, AllowSchemaGeneration = false)]
    public class GlimpseEndpointBandwidthRecord : BaseVersionedDataAutoMember,
                                                  IComparable<GlimpseEndpointBandwidthRecord>, IEquatable<GlimpseEndpointBandwidthRecord>, IGlimpseEndpointRecord
    {
        #region Constants

        public const byte          CurrentVersionValue = 1;

        public const string        ClassName           = "GlimpseEndpointBandwidthRecord";
        public const string        JsonKeyBandwidth    = "bn";
        /// <summary>
        /// Each byte key tags one member below through its CPMember attribute, and the byte-key
        /// writes and reads in Write(BinaryWriter) and Read(BinaryReader) use these tags.
        /// </summary>
        private const byte         ByteKeyCityId       = 1;
        private const byte         ByteKeyContinentId  = 2;
        private const byte         ByteKeyCountryId    = 3;
        private const byte         ByteKeyDownloadMbps = 4;
        private const byte         ByteKeyErrorCode    = 5;
        private const byte         ByteKeyRegionId     = 6;
        private const byte         ByteKeySite         = 7;
        private const byte         ByteKeySiteHash     = 8;
        private const byte         ByteKeyUploadMbps   = 9;

        /// <summary>
        /// Marker key that the non-DTO JSON form adds with the value true; Read(IDictionary) checks
        /// it to choose between DTO and full-member deserialization.
        /// </summary>
        private const string SerializedWithoutDtoKey = "NonDto";

        /// <summary>
        /// Dimensions this record resolves itself in GetDimensionKey; RegisteredDimensions adds the
        /// details record's static dimensions to this set.
        /// </summary>
        private static readonly HashSet<AvailableLightCustomReportNonDateKey>
            SetDimensionKeys
                = new HashSet<AvailableLightCustomReportNonDateKey>
                      {
                          ReportDimensionKey.Site,
                          ReportDimensionKey.SourceIP,
                          ReportDimensionKey.SourceIPCountry,
                          ReportDimensionKey.ErrorCode,
                          ReportDimensionKey.ErrorCategory,
                          ReportDimensionKey.EndpointGlimpseSource,
                          ReportDimensionKey.SourceCity,
                          ReportDimensionKey.SourceContinent,
                          ReportDimensionKey.SourceCountry,
                          ReportDimensionKey.SourceRegion,
                          ReportDimensionKey.GlimpseMonitor
                      };

        #endregion

        #region Properties

        #region IGlimpseEndpointRecord Properties

        [CPMember(ByteKeyErrorCode)]
        public AvailableBandwidthErrorCode ErrorCode { get; set; }

        #endregion IGlimpseEndpointRecord Properties

        [CPMember(ByteKeyCityId)]
        public int CityId { get; set; }

        [CPMember(ByteKeyContinentId)]
        public byte ContinentId { get; set; }

        [CPMember(ByteKeyCountryId)]
        public short CountryId { get; set; }

        [CPMember(ByteKeyDownloadMbps, RndMinValue = 1)]
        public float? DownloadMbps { get; set; }

        private string _site;
        [CPMember(ByteKeySite, RndHasValuePercentage = 100)]
        public string Site
        {
            get => _site;
            set
            {
                // Assignments through the property go through ConfigParameter.SetMember with the
                // limit 255 and a label. Clear and PrepareForCache write _site directly, and
                // CompareTo and GetDimensionKey read it directly, so those paths skip this setter.
                ConfigParameter.SetMember(ref _site, value, 255,
                                          "GlimpseEndpointBandwidthRecord.Site", ConfigParameter.SetMemberOptions.None);
            }
        }

        /// <summary>
        /// SiteHash is excluded from randomizing because Randomize and the JSON Read both recompute
        /// it from _site with DJB2_64. Binary reads do not recompute it; they restore it from its
        /// own byte key.
        /// </summary>
        [CPMember(ByteKeySiteHash, DoRandomize = false)]
        public ulong SiteHash { get; set; }

        [CPMember(ByteKeyRegionId)]
        public int RegionId { get; set; }

        [CPMember(ByteKeyUploadMbps, RndMinValue = 1)]
        public float? UploadMbps { get; set; }

        #region IMonitorContent Properties

        /// <summary>
        /// The record has no IP address, so this returns null.
        /// </summary>
        public IPAddressStruct? Address => null;

        #endregion
        
        #region BaseVersionedDataAutoMember Overrides

        public override byte CurrentVersion => CurrentVersionValue;

        #endregion // BaseVersionedDataAutoMember Overrides

        #region IGlimpseEndpointRecord Properties

        public int ErrorCodeValue => (int) ErrorCode;

        /// <summary>
        /// Any code other than Success maps to Other, so the error category holds only two values.
        /// </summary>
        public AvailableSyntheticErrorType ErrorType => HasError ? AvailableSyntheticErrorType.Other : AvailableSyntheticErrorType.NoError;

        public IPAddressStruct? FinalAddress => null;

        public bool HasError => ErrorCode != AvailableBandwidthErrorCode.Success;

        public bool HasInvalidInput { get; set; }

        public string Host => null;

        /// <summary>
        /// Falls back to 0 when no details record is attached.
        /// </summary>
        public long InstantaneousId => DetailsRecord?.InstantaenousId ?? 0;

        public string InvalidDataLabel { get; set; }

        #endregion IGlimpseEndpointRecord Properties

        #region IMonitorContent Properties

        public string          LabelPrefix    => "bandwidth";
        public AvailableMonitorType MonitorType    => AvailableMonitorType.EndpointBandwidth;
        /// <summary>
        /// Builds a new list on each call: first this record's own dimension set, then the details
        /// record's static dimensions.
        /// </summary>
        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                List<AvailableLightCustomReportNonDateKey>
                    list = new List<AvailableLightCustomReportNonDateKey>(SetDimensionKeys);
                list.AddRange(GlimpseDetailsRecord.RegisteredDimensionsStatic);
                return list;
            }
        }

        /// <summary>
        /// Returns a new list on each call. Each metric listed here has a case in
        /// AggregateMeasurement and GetMetricValue.
        /// </summary>
        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics =>
            new List<AvailablePartitionTestReportMetricType>
                {
                    ReportDimensionMetricKey.AvailabilityPercent,
                    ReportDimensionMetricKey.Download,
                    ReportDimensionMetricKey.ErrorCountTarget,
                    ReportDimensionMetricKey.TotalTests,
                    ReportDimensionMetricKey.Failure,
                    ReportDimensionMetricKey.Unavailability,
                    ReportDimensionMetricKey.Upload
                };

        /// <summary>
        /// The record has no URL, so the URL members return 0 or null.
        /// </summary>
        public ulong UrlHashDJB2 => 0;
        public string Url        => null;
        public string WebUrl     => null;

        #endregion IMonitorContent Properties

        /// <summary>
        /// Chooses which JSON form Write(IDictionary) produces. It carries no CPMember attribute.
        /// </summary>
        public bool                    SerializeUsingDto { get; set; }
        /// <summary>
        /// Supplies InstantaneousId and answers any dimension this record does not handle itself.
        /// Clear leaves it as it is.
        /// </summary>
        public GlimpseDetailsRecord DetailsRecord     { get; set; }

        #endregion

        #region Constructors

        public GlimpseEndpointBandwidthRecord()
        {
        }

        public GlimpseEndpointBandwidthRecord(GlimpseDetailsRecord detailsRecord)
        {
            DetailsRecord = detailsRecord;
        }

        public GlimpseEndpointBandwidthRecord(GlimpseEndpointBandwidthRecord copyFrom) : base(copyFrom)
        {
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Returns a dictionary of equivalent versioned randomize parameters. This looks up to see if any randomize parameters are registered for
        /// a specific version. If nothing is found for a version, it defaults to the version defined as 'CurrentVersionValue'. Each child class will
        /// have key steps of looking for 'version' key (should match the concrete class's specific name for that key) and a root string as well. The root
        /// string will vary depending on class relationship. This allows the deserializer to determine if anything has been specified for a version and correct root.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="parameters">Parameters as specified in properties.txt</param>
        public new static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
            => RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, ClassName + ".Version");

        #endregion Static Methods

        #region Member Methods

        #region IGlimpseEndpointRecord Member Methods

        public bool Equals(IGlimpseEndpointRecord other)
        {
            // A record of any other IGlimpseEndpointRecord type is never equal to this one.
            return other is GlimpseEndpointBandwidthRecord record ? Equals(record) : false;
        }

        #endregion IGlimpseEndpointRecord Member Methods

        #region IComparable<GlimpseEndpointBandwidthRecord> Member Methods

        public int CompareTo(object other)
        {
            // A non-record argument, null included, returns -1, which places this record before
            // it.
            return other is GlimpseEndpointBandwidthRecord ? CompareTo((GlimpseEndpointBandwidthRecord) other) : -1;
        }

        /// <summary>
        /// The typed overload reads other._site, so other must not be null. It orders by site first
        /// and then by CityId. For example, ("a", city 5) against ("a", city 9) ties on site, and
        /// 5.CompareTo(9) gives a negative result.
        /// </summary>
        public int CompareTo(GlimpseEndpointBandwidthRecord other)
        {
            // String.Compare sorts a null site before any non-null site, so records whose site was
            // dropped by PrepareForCache come first.
            int comparison = String.Compare(_site, other._site);

            if (comparison == 0)
                comparison = CityId.CompareTo(other.CityId);

            return comparison;
        }

        #endregion IComparable<GlimpseEndpointBandwidthRecord> Member Methods

        #region IEquatable<GlimpseEndpointBandwidthRecord> Member Methods

        public bool Equals(GlimpseEndpointBandwidthRecord other) => this.AutoMemberEquals(other);

        #endregion IEquatable<GlimpseEndpointBandwidthRecord> Member Methods

        #region IJsonWriter method overrides

        public void Write(out JsonObject writer)
        {
            // The result is a JSON object whose only key is "bn", written by Write(IDictionary).
            Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
            Write(dictionary);
            writer = new JsonObject(dictionary);
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // The DTO form carries city and country as a name and an abbreviation instead of ids,
            // and it leaves out SiteHash, RegionId and ContinentId.
            if (SerializeUsingDto)
            {
                writer[JsonKeyBandwidth] = SerializationLinker<GlimpseEndpointBandwidthRecordDto>.SerializeJson(GetDto());
            }
            else
            {
                JsonObject jsonObject =
                    SerializationLinker<GlimpseEndpointBandwidthRecord>.SerializeJson(this);

                // Read(IDictionary) looks for this flag to tell this full-member form from the DTO
                // form.
                jsonObject.DictionaryObject[SerializedWithoutDtoKey] = new JsonObject(true);

                writer[JsonKeyBandwidth] = jsonObject;
            }
        }

        #endregion

        #region IJsonReader method overrides

        public void Read(JsonObject json)
        {
            // JSON that is not a dictionary resets the record instead of leaving the old values in
            // place.
            if (json.IsDictionary)
                Read(json.DictionaryObject);
            else
                Clear();
        }

        public void Read(IDictionary<string, JsonObject> reader, bool doClear)
        {
            // Read(IDictionary) returns without touching any member when "bn" is missing, so
            // without doClear the earlier values would survive.
            if (doClear)
                Clear();

            Read(reader);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // A missing or non-dictionary "bn" entry leaves the record unchanged, and SiteHash and
            // the speeds are not revisited either.
            if (!reader.TryGetValue(JsonKeyBandwidth, out JsonObject jsonValue) || !jsonValue.IsDictionary)
                return;

            IDictionary<string, JsonObject> dictionary = jsonValue.DictionaryObject;

            // First check if we have our SerializedWithoutDTO check. This will only be present
            // when the data was serialized without a DTO (not delivered from the server)
            if (!dictionary.TryGetValue(SerializedWithoutDtoKey, out JsonObject scratch) ||
                !scratch.BooleanObject)
            {
                // Starts as null and is filled in by the deserializer through ref before
                // SetFromDto copies it into this record.
                GlimpseEndpointBandwidthRecordDto dto = null;

                SerializationLinker<GlimpseEndpointBandwidthRecordDto>.DeserializeJson(dictionary, ref dto);
                SetFromDto(dto);
            }
            else
            {
                // C# does not allow this to be passed by ref inside a class, so a local copy of
                // the reference is passed in its place.
                GlimpseEndpointBandwidthRecord refThis = this;
                
                SerializationLinker<GlimpseEndpointBandwidthRecord>.DeserializeJson(dictionary, ref refThis);
            }

            // Recomputed after both paths so that the hash always follows the site, even for DTO
            // input, which carries no hash.
            SiteHash = HashUtility.DJB2_64(_site);

            // The shared validator receives each speed, a label and this record, and its result
            // replaces the stored value.
            DownloadMbps = GlimpseDetailsRecord.ValidateFloatNullable(DownloadMbps, "download-mbps", this);
            UploadMbps = GlimpseDetailsRecord.ValidateFloatNullable(UploadMbps, "upload-mbps", this);
        }

        #endregion

        #region IBinaryWriter method overrides

        public override void Write(BinaryWriter writer)
        {
            // The base data goes first and the byte-keyed members second; Read(BinaryReader) has
            // to consume them in the same order.
            base.Write(writer);
            // Use the class linker to write only the bytekeys
            SerializationLinker<GlimpseEndpointBandwidthRecord>.SerializeByteKeys(writer, this);
        }

        #endregion IBinaryWriter method overrides

        #region IBinaryReader method overrides

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // Use the class linker to read only the bytekeys
            GlimpseEndpointBandwidthRecord refThis = this;

            SerializationLinker<GlimpseEndpointBandwidthRecord>.DeserializeByteKeys(reader, ref refThis);
        }

        #endregion IBinaryReader method overrides

        #region IRandomize method overrides

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // The hash is recomputed after base randomizing has set the site, because SiteHash
            // itself has DoRandomize = false.
            SiteHash = HashUtility.DJB2_64(_site);
        }

        #endregion IRandomize method overrides

        /// <summary>
        /// The details record and the invalid-input members are left as they are; download, upload,
        /// location, error and site are reset.
        /// </summary>
        public override void Clear()
        {
            DownloadMbps = null;
            UploadMbps = null;
            CityId = 0;
            RegionId = 0;
            CountryId = 0;
            ContinentId = 0;
            ErrorCode = AvailableBandwidthErrorCode.Success;
            // Writes the backing field, so the Site setter's SetMember call does not run here.
            _site = null;
            SiteHash = 0;
        }

        #region IGlimpseEndpointRecord Member Methods

        /// <summary>
        /// Drops the site string only when a hash exists. GetDimensionKey can then still produce
        /// the Site dimension through the delegate; with a zero hash the string is kept, because
        /// nothing else could supply it.
        /// </summary>
        public void PrepareForCache()
        {
            if (SiteHash != 0)
                _site = null;
        }

        public object GetDimensionKey(FeederAlertGroupItemFilter filter,
                                      FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object retVal = null;

            switch (filter.FilterType)
            {
                case ReportDimensionKey.Site:
                    // When the site text is gone, the delegate is asked for a value only if a hash
                    // remains. An empty site with a zero hash yields null.
                    if (String.IsNullOrEmpty(_site))
                    {
                        if (SiteHash > 0)
                            retVal = delGenerateObject(this, filter);
                    }
                    else
                    {
                        retVal = _site;
                    }
                    break;

                case ReportDimensionKey.SourceIP:
                // These dimensions need data outside this record, so the caller's delegate
                // produces them.
                case ReportDimensionKey.EndpointGlimpseSource:
                case ReportDimensionKey.GlimpseMonitor:
                case ReportDimensionKey.SourceIPCountry:
                    retVal = delGenerateObject(this, filter);
                    break;
                case ReportDimensionKey.ErrorCode:
                    retVal = GlimpseDetailsRecord.GetErrorCodeDimensionString(MonitorType, (int) ErrorCode);
                    break;
                case ReportDimensionKey.ErrorCategory:
                    // Returned as a byte, so the category is 0 or 1 according to the two values of
                    // ErrorType.
                    retVal = (byte) ErrorType;
                    break;
                case ReportDimensionKey.SourceCity:
                    // Non-text filters get the raw id, for example CityId 42. Text filters get the
                    // delegate's result, with an empty string in place of null.
                    if (!filter.IsFilterTextBasedOrDisplayAsFullText)
                        retVal = CityId;
                    else
                        retVal = delGenerateObject(this, filter) ?? String.Empty;
                    break;
                case ReportDimensionKey.SourceRegion:
                    if (!filter.IsFilterTextBasedOrDisplayAsFullText)
                        retVal = RegionId;
                    else
                        retVal = delGenerateObject(this, filter) ?? String.Empty;
                    break;
                case ReportDimensionKey.SourceCountry:
                    if (!filter.IsFilterTextBasedOrDisplayAsFullText)
                        retVal = CountryId;
                    else
                        retVal = delGenerateObject(this, filter) ?? String.Empty;
                    break;
                case ReportDimensionKey.SourceContinent:
                    if (!filter.IsFilterTextBasedOrDisplayAsFullText)
                        retVal = ContinentId;
                    else
                        retVal = delGenerateObject(this, filter) ?? String.Empty;
                    break;
                // Any other dimension goes to the details record with false as the last argument.
                // Without a details record the result is null.
                default:
                    if (DetailsRecord != null)
                        retVal = DetailsRecord.GetDimensionKey(filter, delGenerateObject, false);
                    break;
            }

            return retVal;
        }

        public bool AggregateMeasurement(IMeasurement            measurement,
                                         AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            switch (metricType)
            {
                case ReportDimensionMetricKey.AvailabilityPercent:
                    // Each record counts as one sample: 1 of 1 when it succeeded and 0 of 1 when
                    // it failed. This is the inverse of ErrorCountTarget below.
                    return GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, HasError ? 0 : 1, 1, helperData);

                case ReportDimensionMetricKey.Download:
                    // The speed is nullable, so what happens when it is missing is left to the
                    // shared aggregator.
                    return GlimpseDetailsRecord.AggregateMeasurement(measurement, DownloadMbps, helperData);

                case ReportDimensionMetricKey.ErrorCountTarget:
                    return GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, HasError ? 1 : 0, 1, helperData);

                case ReportDimensionMetricKey.TotalTests:
                    // Every record counts as one test, whatever its error state.
                    return GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData);

                case ReportDimensionMetricKey.Failure:
                case ReportDimensionMetricKey.Unavailability:
                    // Failure and Unavailability count the same thing here: one count per errored
                    // record.
                    return GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, HasError, helperData);

                case ReportDimensionMetricKey.Upload:
                    return GlimpseDetailsRecord.AggregateMeasurement(measurement, UploadMbps, helperData);
            }

            // Metrics outside RegisteredMetrics report false, meaning nothing was aggregated.
            return false;
        }

        /// <summary>
        /// Returns the same per-record values that AggregateMeasurement feeds in. It returns null
        /// for an unlisted metric and for a missing speed.
        /// </summary>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            switch (metricType)
            {
                case ReportDimensionMetricKey.AvailabilityPercent:
                    return HasError ? 0 : 1;

                case ReportDimensionMetricKey.Download:
                    return DownloadMbps;

                case ReportDimensionMetricKey.ErrorCountTarget:
                    return HasError ? 1 : 0;

                case ReportDimensionMetricKey.TotalTests:
                    return 1;

                case ReportDimensionMetricKey.Failure:
                case ReportDimensionMetricKey.Unavailability:
                    return HasError ? 1 : 0;

                case ReportDimensionMetricKey.Upload:
                    return UploadMbps;
            }

            return null;
        }

        #endregion IGlimpseEndpointRecord Member Methods

        #region Helpers

        /// <summary>
        /// Converts ids to readable names through the feeder lookups. A zero id, a missing lookup
        /// instance or an unknown id leaves the name null.
        /// </summary>
        public GlimpseEndpointBandwidthRecordDto GetDto()
        {
            GlimpseEndpointBandwidthRecordDto dto = new GlimpseEndpointBandwidthRecordDto();

            dto.Error = ErrorCode;
            dto.Download = DownloadMbps;
            dto.Upload = UploadMbps;
            dto.Site = Site;

            if (CityId > 0)
            {
                FeederCountryStateCity city = FeederCountryStateCityJob.Instance?[CityId];

                dto.City = city?.Name;
            }

            if (CountryId > 0)
            {
                FeederCountry country = FeederCountryJob.Instance?[CountryId];

                dto.Country = country?.Abbreviation;
            }

            return dto;
        }

        public void SetFromDto(GlimpseEndpointBandwidthRecordDto dto)
        {
            ErrorCode = dto.Error;
            DownloadMbps = dto.Download;
            UploadMbps = dto.Upload;
            // Assigned through the property, so SetMember's handling applies to DTO input as well.
            Site = dto.Site;

            // The country is looked up by the DTO's abbreviation, the same value GetDto writes.
            FeederCountry country = FeederCountryJob.Instance?.Find(dto.Country);

            if (country == null)
            {
                // Without a matching country, every location id is reset to 0.
                CityId = 0;
                RegionId = 0;
                CountryId = 0;
                ContinentId = 0;
            }
            else
            {
                CountryId = country.Id;
                ContinentId = country.ContinentId;

                // The city is searched only within the matched country. When none matches, CityId
                // and RegionId keep their previous values while CountryId and ContinentId are
                // updated.
                FeederCountryStateCity city = FeederCountryStateCityJob.Instance?.Find(country.Id, dto.City);

                if (city != null)
                {
                    CityId = city.Id;
                    RegionId = city.StateId;
                }
            }
        }

        #endregion

        #region Dto

        /// <summary>
        /// JSON-only transfer shape used when SerializeUsingDto is set. It disables byte-key
        /// serialization, so it never appears in the binary stream.
        /// </summary>
        [CPDataContract((ushort)31, AllowByteKeySerialization = false)]
        public class GlimpseEndpointBandwidthRecordDto : BaseVersionedDataAutoMember
        {
            #region Constants

            public const byte CurrentVersionValue = 1;

            #endregion Constants

            #region Properties

            [CPMember]
            public AvailableBandwidthErrorCode Error { get; set; }

            [CPMember]
            public string City { get; set; }

            [CPMember]
            public string Country { get; set; }

            [CPMember]
            public float? Download { get; set; }

            [CPMember(ByteKeySite, RndHasValuePercentage = 100)]
            public string Site { get; set; }

            [CPMember(ByteKeyUploadMbps, RndMinValue = 1)]
            public float? Upload { get; set; }

            #region BaseVersionedDataAutoMember Overrides

            public override byte CurrentVersion => CurrentVersionValue;

            #endregion // BaseVersionedDataAutoMember Overrides

            #endregion Properties
        }

        #endregion Dto

        #endregion
    }
}
