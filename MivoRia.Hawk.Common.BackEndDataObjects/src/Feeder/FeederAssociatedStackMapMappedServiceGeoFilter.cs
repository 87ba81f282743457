using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.DataObjectsEF;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Feeder data that represents geographic filter data associated with an <see cref="AssociatedStackMapMappedService"/>
    /// </summary>
    [DataContract]
    [CPDataContract(AllowByteKeySerialization = false,
        AllowProtoBufSerialization = true,
        ProtoContractContext = "Internal")]
    [ProtoContract]
    public class FeederAssociatedStackMapMappedServiceGeoFilter : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederAssociatedStackMapMappedServiceGeoFilter>, IKey
    {
        #region Constants
        /// <summary>
        /// The current class name
        /// </summary>
        public const string ClassName = "FeederAssociatedStackMapMappedServiceGeoFilter";

        /// <summary>
        /// The current version value.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        #endregion

        #region AutoMembers

        #region DateTimeAutoMembers

        /// <summary>
        /// Gets/sets the auto-member ProtoMember #1 <see cref="System.DateTime"/> value.
        /// </summary>
        [AutoMember]
        [DataMember]
        [ProtoMember(1)]
        public DateTime ChangeDate { get; set; }

        #endregion
        #region IntAutoMembers

        /// <summary>
        /// Gets/sets the auto-member ProtoMember #2 <see cref="int"/> value.
        /// </summary>
        [AutoMember(RndMinValue = 1)]
        [DataMember]
        [ProtoMember(2)]
        public int Id { get; set; }

        #endregion
        #region NullableIntAutoMembers

        /// <summary>
        /// Gets/sets the auto-member ProtoMember #3 <see cref="int"/> value.
        /// </summary>
        [AutoMember(RndMinValue = 1)]
        [DataMember]
        [ProtoMember(3)]
        public int StackMapMappedServiceId { get; set; }

        /// <summary>
        /// Gets/sets the auto-member ProtoMember #4 <see cref="Nullable{Int16}"/> value.
        /// </summary>
        [AutoMember(RndMinValue = 1)]
        [DataMember]
        [ProtoMember(4)]
        public short? CountryId { get; set; }

        /// <summary>
        /// Gets/sets the auto-member ProtoMember #5 <see cref="Nullable{Byte}"/> value.
        /// </summary>
        [AutoMember(RndMinValue = 1)]
        [DataMember]
        [ProtoMember(5)]
        public byte? InternetServiceRegionId { get; set; }

        #endregion

        #endregion

        #region BaseVersionDataAutoMember overrides
        /// <inheritdoc/>
        public override bool SerializeUsingProtobuf => true;

        #endregion

        #region IVersioned
        /// <inheritdoc/>
        public override byte CurrentVersion => CurrentVersionValue;

        #endregion
        #region IKey

        /// <inheritdoc />
        public object Key => Id;

        #endregion
        #region Constructors

        /// <inheritdoc />
        public FeederAssociatedStackMapMappedServiceGeoFilter()
        {
        }

        /// <inheritdoc />
        public FeederAssociatedStackMapMappedServiceGeoFilter(AssociatedStackMapMappedServiceGeoFilter associatedStackMapMappedServiceGeoFilter)
        {
            // ChangeDate takes the source's CreateDate, not a change date, so it reflects when the
            // filter row was created.
            ChangeDate = associatedStackMapMappedServiceGeoFilter.CreateDate;
            Id = associatedStackMapMappedServiceGeoFilter.Id;
            StackMapMappedServiceId = associatedStackMapMappedServiceGeoFilter.StackMapMappedServiceId;
            CountryId = associatedStackMapMappedServiceGeoFilter.CountryId;
            InternetServiceRegionId = associatedStackMapMappedServiceGeoFilter.InternetServiceRegionId;
        }

        /// <inheritdoc />
        public FeederAssociatedStackMapMappedServiceGeoFilter(FeederAssociatedStackMapMappedServiceGeoFilter copyFrom) : base(copyFrom)
        {
        }
        #endregion

        #region IEquatable

        /// <inheritdoc />
        public bool Equals(FeederAssociatedStackMapMappedServiceGeoFilter other)
        {
            return ObjectUtility.AutoMemberEquals(this, other);
        }
        #endregion
        #region IDataValidator 

        /// <inheritdoc/>
        public bool IsDataValid()
        {
            // Both the key and the owning mapped-service id must be positive; a zero in either
            // marks an unloaded or orphaned filter.
            return Id > 0 && StackMapMappedServiceId > 0;
        }

        #endregion
        #region Implementation 

        /// <inheritdoc />
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Only the base randomization runs; members come from their AutoMember attributes, so
            // Id, StackMapMappedServiceId, CountryId and InternetServiceRegionId start at 1 or
            // higher.
            base.Randomize(parameters);
        }
        #endregion

        /// <summary>
        /// Returns true if the filtered should be applied for the given <see cref="FeederSyntheticLocation"/>, otherwise returns false.
        /// </summary>
        /// <param name="syntheticLocation"></param>
        /// <returns></returns>
        public bool IsFiltered(FeederSyntheticLocation syntheticLocation)
        {
            // Without a location nothing can be compared, so the filter does not apply.
            if (syntheticLocation is null)
            {
                return false;
            }

            bool ret = true;

            // A filter with neither CountryId nor InternetServiceRegionId set matches every
            // location.
            if (this.CountryId is null && this.InternetServiceRegionId is null)
            {
                return ret;
            }

            var syntheticLocationCountryId = syntheticLocation.CountryId;

            // Each criterion that is set must match; a country mismatch ends the check at once.
            // Example: a filter with CountryId 5 never applies to a location in country 7,
            // whatever the region.
            if (this.CountryId is {})
            {
                if (syntheticLocationCountryId != this.CountryId)
                {
                    return false;
                }
            }

            // Region is checked after country, so a filter with both set applies only when both
            // match.
            if (this.InternetServiceRegionId is { })
            {
                if (syntheticLocation.InternetServiceRegionId != this.InternetServiceRegionId)
                {
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// Gets the filter's InternetServiceRegionId. If <see cref="InternetServiceRegionId"/> is null, and given
        /// true for <see cref="deriveFromCountry"/>, the implementation will return the default InternetServiceRegionId
        /// defined in <see cref="DataViewDimensionHelper"/>. Otherwise, if given false for
        /// <see cref="deriveFromCountry"/>, the implementation returns the actual property value, which may be null. A
        /// null value could indicate there is no InternetServiceRegionId filter (in which all InternetServiceRegionIds
        /// apply), or that the filter is based on CountryId and not InternetServiceRegionId.
        /// </summary>
        /// <param name="deriveFromCountry">
        /// If true, tries to derive an InternetServiceRegionId from
        /// <see cref="CountryId"/> in the event that <see cref="InternetServiceRegionId"/> is null. Defaults to false.
        /// </param>
        public byte? GetInternetServiceRegionId(bool deriveFromCountry)
        {
            var ret = InternetServiceRegionId;

            // A region that is set explicitly always wins over any value derived from CountryId.
            if (ret is {})
            {
                return InternetServiceRegionId;
            }

            if (deriveFromCountry)
            {
                // Used only when the region is null and the caller asks for it. If CountryId is
                // also null, the result depends on what the helper returns for null.
                return (byte?)DataViewDimensionHelper.ConvertCountryIdToInternetServiceRegionId(CountryId);
            }

            // Here ret is always null: the region is unset and no derivation was asked for.
            return ret;
        }
    }
}
