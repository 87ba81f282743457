/*
 * Represents one mapped service built from a StackMapMappedService entity. Its serialized child
 * lists (data associations, geo filters, service associations) are created on first use and filled
 * by the Add methods, which wrap each entity row in its feeder counterpart. The inbound and
 * outbound lists carry no DataMember or ProtoMember, so they are not serialized. AddInboundFrom
 * and AddOutboundTo fill them, skipping entries whose Id is already present, and
 * ResetServiceAssociations empties them. ServiceObjectType decides whether name, service type and
 * monitor lookups go to FeederInternetServiceJob, using a short id, or to
 * FeederCustomInternetServiceJob.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [DataContract]
    [ProtoContract]
    [CPDataContract(AllowProtoBufSerialization = true, AllowByteKeySerialization = false, ProtoContractContext = CPProtoBufContext.Internal)]
    public class FeederStackMapMappedService : BaseVersionedDataAutoMember, IDataValidator, System.IEquatable<FeederStackMapMappedService>, IIsActive, IKey, IName
    {
        public const string ClassName = "FeederStackMapMappedService";

        /// <summary>
        /// RandomizeIsFromSystemServiceKey is a const, so its value is already fixed when this
        /// static field is initialized, even though it is declared below.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsFromSystemService = new BooleanRandomizeParameter(RandomizeIsFromSystemServiceKey, 50);
        public const string RandomizeIsFromSystemServiceKey = ClassName + ".IsFromSystemService";
        
        /// <summary>
        /// CurrentVersion returns this value; the Version settings on the AutoMember attributes
        /// below go up to 4, matching it.
        /// </summary>
        public const byte CurrentVersionValue = 4;

        [AutoMember(Version = 3)]
        [DataMember]
        [ProtoMember(12)]
        public short? AssociatedInternetServiceId { get; set; }

        /// <summary>
        /// The time the object was last saved to the DB
        /// </summary>
        [AutoMember]
        [DataMember]
        [ProtoMember(1)]
        public DateTime ChangeDate { get; set; }

        public int CountStackMapDataAssociations
        {
            get
            {
                // Returns 0 when the list was never created, so callers need no null check.
                return ListStackMapDataAssociations?.Count ?? 0;
            }
        }
        /// <summary>
        /// Friendly name for the specific association
        /// </summary>
        [AutoMember]
        [DataMember]
        [ProtoMember(2)]
        public string DisplayName { get; set; }

        [AutoMember(RndMinValue = 1)]
        [DataMember]
        [ProtoMember(3)]
        public int DivisionId { get; set; }

        /// <summary>
        /// Apply the filter as a catching inclusion filter if true, a removing exclusion filter if false
        /// </summary>
        [AutoMember(Version = 2, RndBoolPercentage = 50)]
        [DataMember]
        [ProtoMember(11, IsRequired = true)]
        public bool GeoFilterIsInclude { get; set; } = true;

        /// <summary>
        /// Primary Key
        /// </summary>
        [AutoMember(RndMinValue = 1)]
        [DataMember]
        [ProtoMember(4)]
        public int Id { get; set; }

        /// <summary>
        /// Is this service active, or should we ignore it for mapping
        /// </summary>
        [AutoMember]
        [DataMember]
        [ProtoMember(5)]
        public bool IsActive { get; set; }

        public bool IsFromSystemService
        {
            get
            {
                // Only TridentInternetService counts as a system service; every other type,
                // including CustomInternetService, takes the custom path in Name,
                // InternetServiceType and GetMonitorContentServiceObject.
                return ServiceObjectType == AvailableObjectType.TridentInternetService;
            }
        }

        [AutoMember(RndMinValue = 1)]
        [DataMember]
        [ProtoMember(6)]
        public int? LayerId { get; set; }

        [AutoMember(RndName = AutoMemberAttribute.RndNameValueConstant, RndHasValuePercentage = 100)]
        [DataMember]
        [ProtoMember(10)]
        public List<FeederAssociatedStackMapMappedServiceGeoFilter> ListAssociatedGeoFilters { get; set; }

        [AutoMember(RndName = AutoMemberAttribute.RndNameValueConstant, RndHasValuePercentage = 100)]
        [DataMember]
        [ProtoMember(7)]
        public List<FeederInternetServiceStackMapDataAssociation> ListStackMapDataAssociations { get; set; }

        /// <summary>
        /// The override string names the GetMonitorContentServiceObject method below, so the two
        /// must be renamed together.
        /// </summary>
        [AutoMember(RndMinValue = 1, MonitorDisplayOverride = "GetMonitorContentServiceObject")]
        [DataMember]
        [ProtoMember(8)]
        public int ServiceObjectId { get; set; }

        /// <summary>
        /// Automatic randomization skips this member; the Randomize override sets it instead.
        /// </summary>
        [AutoMember(DoRandomize = false)]
        [DataMember]
        [ProtoMember(9)]
        public AvailableObjectType ServiceObjectType { get; set; }

        [AutoMember(Version = 4, RndName = AutoMemberAttribute.RndNameValueConstant, RndHasValuePercentage = 100)]
        [DataMember]
        [ProtoMember(13)]
        public List<FeederStackMapServiceAssociation> ListStackMapServiceAssociations { get; set; }

        [AutoMember(Version = 4, RndMinValue = 1)]
        [DataMember]
        [ProtoMember(14)]
        public int SmartboardId { get; set; }

        [AutoMember(Version = 4, RndMinValue = (long)AvailableUtilizeSettingType.None, RndMaxValue = (long)AvailableUtilizeSettingType.Historical)]
        [DataMember]
        [ProtoMember(15)]
        public AvailableUtilizeSettingType StackMapUtilizeApdexThresholdSettingType { get; set; }

        /// <summary>
        /// Populated via logic code
        /// </summary>
        public List<FeederStackMapMappedService> ListOutboundAssociations { get; set; }

        /// <summary>
        /// Populated via logic code
        /// </summary>
        public List<FeederStackMapMappedService> ListInboundAssociations { get; set; }

        public override bool SerializeUsingProtobuf
        {
            get
            {
                return true;
            }
        }

        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        public object Key
        {
            get
            {
                // Id is returned boxed as object to satisfy IKey.
                return this.Id;
            }
        }

        public string Name
        {
            get
            {
                // A non-empty DisplayName wins over any lookup. For example, an empty DisplayName
                // on a system service with ServiceObjectId 7 returns
                // FeederInternetServiceJob.Instance[7]?.Name.
                if (!string.IsNullOrEmpty(this.DisplayName))
                {
                    return this.DisplayName;
                }

                if (this.IsFromSystemService)
                {
                    // The id is narrowed to short for the system job's indexer; the
                    // null-conditional makes Name null when the indexer returns null.
                    return FeederInternetServiceJob.Instance[(short)this.ServiceObjectId]?.Name;
                }
                else
                {
                    return FeederCustomInternetServiceJob.Instance[this.ServiceObjectId]?.Name;
                }
            }
        }

        public AvailableInternetServiceType? InternetServiceType
        {
            get
            {
                // Uses the same branch as Name, so a missing job entry yields null here as well.
                if (this.IsFromSystemService)
                {
                    return FeederInternetServiceJob.Instance[(short)this.ServiceObjectId]?.InternetServiceTypeId;
                }
                else
                {
                    return FeederCustomInternetServiceJob.Instance[this.ServiceObjectId]?.InternetServiceTypeId;
                }
            }
        }

        public FeederStackMapMappedService()
        {
        }

        public FeederStackMapMappedService(StackMapMappedService stackMapMappedService)
        {
            this.ChangeDate = stackMapMappedService.ChangeDate;
            this.DisplayName = stackMapMappedService.DisplayName;
            this.DivisionId = stackMapMappedService.DivisionId;
            this.GeoFilterIsInclude = stackMapMappedService.GeoFilterIsInclude;
            this.Id = stackMapMappedService.Id;
            // IsActive is true only for the Active status; any other status id means inactive.
            this.IsActive = stackMapMappedService.StatusTypeId == (int)AvailableStatusType.Active;
            this.LayerId = stackMapMappedService.LayerId;
            this.AssociatedInternetServiceId = stackMapMappedService.AssociatedInternetServiceId;
            this.ServiceObjectId = stackMapMappedService.ServiceObjectId;
            // Both enum values are plain casts of the entity's numeric ids, with no range check.
            this.ServiceObjectType = (AvailableObjectType)stackMapMappedService.ServiceObjectTypeId;
            this.SmartboardId = stackMapMappedService.SmartboardId;
            // Like ServiceObjectType, this is a direct numeric cast from the entity.
            this.StackMapUtilizeApdexThresholdSettingType = (AvailableUtilizeSettingType)stackMapMappedService.StackMapUtilizeApdexThresholdSettingTypeId;
        }

        public FeederStackMapMappedService(FeederStackMapMappedService copyFrom)
            : base(copyFrom)
        {
        }

        public bool Equals(FeederStackMapMappedService other)
        {
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        public bool IsDataValid()
        {
            // Only Id and DivisionId are checked; for example, Id 5 with DivisionId 0 is invalid.
            // Every other member, including ServiceObjectId, is ignored.
            return this.Id > 0 &&
                this.DivisionId > 0;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            // The type is narrowed to exactly one of the two service kinds, so the
            // IsFromSystemService branches always see a type they expect.
            this.ServiceObjectType = RandomizeUtility.RandomBoolean(parameters, RandomizeIsFromSystemService) ? AvailableObjectType.TridentInternetService : AvailableObjectType.CustomInternetService;
        }

        public void AddStackMapDataAssociation(InternetServiceStackMapDataAssociation stackMapDataAssociation)
        {
            // The list is created on first use, because entity construction leaves every child
            // list null.
            if (this.ListStackMapDataAssociations == null)
            {
                this.ListStackMapDataAssociations = new List<FeederInternetServiceStackMapDataAssociation>();
            }

            // Each entity row is converted through the feeder constructor; duplicates are not
            // filtered here.
            this.ListStackMapDataAssociations.Add(new FeederInternetServiceStackMapDataAssociation(stackMapDataAssociation));
        }

        public void AddStackMapServiceAssociation(StackMapMappedServiceAssociation stackMapServiceAssoc)
        {
            if (this.ListStackMapServiceAssociations == null)
            {
                this.ListStackMapServiceAssociations = new List<FeederStackMapServiceAssociation>();
            }
            // Same lazy creation and wrapping as the data associations, with no duplicate check.
            this.ListStackMapServiceAssociations.Add(new FeederStackMapServiceAssociation(stackMapServiceAssoc));
        }

        public void AddOutboundTo(FeederStackMapMappedService associationFromService)
        {
            if (this.ListOutboundAssociations == null)
            {
                this.ListOutboundAssociations = new List<FeederStackMapMappedService>();
            }
            else
            {
                // The duplicate check compares only Id and runs only on an existing list, since a
                // freshly created list is empty. Adding a second object with Id 9 is ignored even
                // if its other members differ.
                if (this.ListOutboundAssociations.Exists(e => associationFromService.Id == e.Id))
                {
                    return;
                }
            }
            // The list stores the caller's instance itself, linking the two mapped services
            // together.
            this.ListOutboundAssociations.Add(associationFromService);
        }

        public void AddInboundFrom(FeederStackMapMappedService associationFromService)
        {
            if (this.ListInboundAssociations == null)
            {
                this.ListInboundAssociations = new List<FeederStackMapMappedService>();
            }
            else
            {
                // Mirrors AddOutboundTo: entries are matched by Id, and a repeat returns without
                // changing the list.
                if (this.ListInboundAssociations.Exists(e => associationFromService.Id == e.Id))
                {
                    return;
                }
            }
            this.ListInboundAssociations.Add(associationFromService);
        }

        internal void ResetServiceAssociations()
        {
            // The existing lists are cleared rather than set to null, and lists never created are
            // left as they are. The serialized child lists are not touched.
            this.ListInboundAssociations?.Clear();
            this.ListOutboundAssociations?.Clear();
        }

        public void AddStackMapGeoIpFilter(AssociatedStackMapMappedServiceGeoFilter stackMapMappedServiceGeoFilter)
        {
            if (this.ListAssociatedGeoFilters == null)
            {
                this.ListAssociatedGeoFilters = new List<FeederAssociatedStackMapMappedServiceGeoFilter>();
            }

            // Geo filters are appended without a duplicate check, just like the data associations.
            this.ListAssociatedGeoFilters.Add(new FeederAssociatedStackMapMappedServiceGeoFilter(stackMapMappedServiceGeoFilter));
        }

        public string GetMonitorContentServiceObject()
        {
            // The monitor source follows the same system/custom split as Name. The id is passed as
            // an int here, not narrowed to short.
            var qmonitor = this.IsFromSystemService ? FeederInternetServiceJob.Instance as IMonitorQuery : FeederCustomInternetServiceJob.Instance as IMonitorQuery;
            return MonitorQuerySingleton.GetMonitorAnchor(qmonitor, this.ServiceObjectId);
        }

        public short? GetSystemInternetService()
        {
            // A system service reports its own ServiceObjectId as the internet service id. Any
            // other type falls back to AssociatedInternetServiceId, which may be null; for
            // example, a custom service with AssociatedInternetServiceId 3 returns 3.
            if (this.ServiceObjectType == AvailableObjectType.TridentInternetService)
            {
                return (short)this.ServiceObjectId;
            }
            else
            {
                return this.AssociatedInternetServiceId;
            }
        }
    }
}
