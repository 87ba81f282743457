/*
 * Holds one geo filter that ties a stack map mapped service to an optional country and an optional
 * internet service region, and is serialized through data contract and protobuf attributes.
 * Instances are built from an AssociatedStackMapMappedServiceGeoFilter or copied through the base
 * class. Equality works over the auto members. IsFiltered tests a synthetic location against the
 * filter, and GetInternetServiceRegionId resolves the region, deriving it from the country when
 * asked.
 */
using System;
using System.Collections.Generic;
using MivoRia.Hawk.Common.DataObjectsEF;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using ProtoBuf;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [DataContract]
    [CPDataContract(AllowByteKeySerialization = false, ProtoContractContext = "Internal", AllowProtoBufSerialization = true)]
    [ProtoContract]
    public class FeederAssociatedStackMapMappedServiceGeoFilter 
        : BaseVersionedDataAutoMember
        , IDataValidator
        , IEquatable<FeederAssociatedStackMapMappedServiceGeoFilter>
        , IKey
    {
        public const string ClassName = @"FeederAssociatedStackMapMappedServiceGeoFilter";
        public const byte CurrentVersionValue = 1;

        [AutoMember]
        [DataMember]
        [ProtoMember(1)]
        public System.DateTime ChangeDate { get; set; }

        [AutoMember(RndMinValue=1)]
        [DataMember]
        [ProtoMember(2)]
        public int Id { get; set; }

        /// <summary>
        /// foreign key over to StackMapMappedService
        /// </summary>
        [AutoMember(RndMinValue=1)]
        [DataMember]
        [ProtoMember(3)]
        public int StackMapMappedServiceId { get; set; }

        [AutoMember(RndMinValue=1)]
        [DataMember]
        [ProtoMember(4)]
        public short? CountryId { get; set; }

        [AutoMember(RndMinValue=1)]
        [DataMember]
        [ProtoMember(5)]
        public byte? InternetServiceRegionId { get; set; }

        public override bool SerializeUsingProtobuf => true;

        public override byte CurrentVersion => 1;

        /// <summary>
        /// The key is the Id, boxed as an object.
        /// </summary>
        public object Key => Id;

        public FeederAssociatedStackMapMappedServiceGeoFilter() { }

        /// <summary>
        /// The source's CreateDate becomes this record's ChangeDate; the other four members are
        /// copied under the same names.
        /// </summary>
        public FeederAssociatedStackMapMappedServiceGeoFilter(AssociatedStackMapMappedServiceGeoFilter associatedStackMapMappedServiceGeoFilter)
        {
            ChangeDate = associatedStackMapMappedServiceGeoFilter.CreateDate;
            Id = associatedStackMapMappedServiceGeoFilter.Id;
            StackMapMappedServiceId = associatedStackMapMappedServiceGeoFilter.StackMapMappedServiceId;
            CountryId = associatedStackMapMappedServiceGeoFilter.CountryId;
            InternetServiceRegionId = associatedStackMapMappedServiceGeoFilter.InternetServiceRegionId;
        }

        /// <summary>
        /// The body is empty, so any member copying happens in the base constructor.
        /// </summary>
        public FeederAssociatedStackMapMappedServiceGeoFilter(FeederAssociatedStackMapMappedServiceGeoFilter copyFrom) : base(copyFrom)
        { }

        public bool Equals(FeederAssociatedStackMapMappedServiceGeoFilter other) => ObjectUtility.AutoMemberEquals(this, other);

        /// <summary>
        /// Both CountryId and InternetServiceRegionId may be null and the record still counts as
        /// valid.
        /// </summary>
        public bool IsDataValid() => Id > 0 && StackMapMappedServiceId > 0;

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
        }

        /// <summary>
        /// Returns true when the location passes the filter. With CountryId 5 and no region, a
        /// location in country 5 gives true and one in country 7 gives false.
        /// </summary>
        public bool IsFiltered(FeederSyntheticLocation syntheticLocation)
        {
            // A null location returns false, even when the filter sets neither value.
            if (syntheticLocation == null) return false;
            bool result = true;
            if (!CountryId.HasValue && !InternetServiceRegionId.HasValue) return result; //if filter set is null then it doesn't filter anything so will return true and will not filter this.
            var countryId = syntheticLocation.CountryId;
            // The country is checked first; on a country mismatch the region is not compared. When
            // the country matches or is unset, the region alone decides.
            if (CountryId.HasValue && countryId != CountryId.Value)
            {
                result = false; //--if countryId received does not match set filter for country--so will filter this FALSE.
            }
            else if (InternetServiceRegionId.HasValue && syntheticLocation.InternetServiceRegionId != InternetServiceRegionId.Value)
            {
                result = false; //--if internetServiceRegionId received does not match set filter for internetServiceRegion--so will filter this FALSE.
            }
            return result;
        }

        public byte? GetInternetServiceRegionId(bool deriveFromCountry) //--derives if configured filter uses countryId else whats configured for internetServiceRegionId
        {
            var result = InternetServiceRegionId;
            // A configured region is returned as it is, and deriveFromCountry is ignored.
            if (result.HasValue) return InternetServiceRegionId;
            else if (deriveFromCountry)
            {
                // CountryId may be null here; the helper's result is cast to byte?.
                result = (byte?)DataViewDimensionHelper.ConvertCountryIdToInternetServiceRegionId(CountryId);
                return result;
            }
            // Reached only when no region is set and derivation is off, so null is returned.
            result = default;
            return result;
        }
    }
}
