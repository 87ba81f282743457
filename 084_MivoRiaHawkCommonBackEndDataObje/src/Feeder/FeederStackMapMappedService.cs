/*
 * A serializable record (DataContract and protobuf) of one service mapped onto a stack map. It is
 * built from a StackMapMappedService entity, and its child lists are then filled through the Add
 * methods. It also keeps unserialized inbound and outbound links to other mapped services.
 * ServiceObjectType decides whether the name, the service type, the monitor anchor and the system
 * service id come from FeederInternetServiceJob or from FeederCustomInternetServiceJob. Randomize
 * builds test instances and sets that type on its own.
 */
#nullable disable
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

[DataContract]
[CPDataContract(AllowByteKeySerialization = false, AllowProtoBufSerialization = true, ProtoContractContext = "Internal")]
[ProtoContract]
public class FeederStackMapMappedService : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederStackMapMappedService>, IIsActive, IKey,
    IName
{
    public const string ClassName = nameof(FeederStackMapMappedService);
    /// <summary>
    /// This is the dictionary key under which callers of Randomize can replace the default 50
    /// percent chance of picking a system service.
    /// </summary>
    public const string RandomizeIsFromSystemServiceKey = ClassName + "." + nameof(IsFromSystemService);
    /// <summary>
    /// The highest Version given on any AutoMember attribute below is 4, which matches this value.
    /// </summary>
    public const byte CurrentVersionValue = 4;

    private static readonly RandomizeParameter RandomizeIsFromSystemService =
        new BooleanRandomizeParameter(RandomizeIsFromSystemServiceKey, 50);

    [AutoMember(Version = 3)]
    [DataMember]
    [ProtoMember(12)]
    public short? AssociatedInternetServiceId { get; set; }

    [AutoMember]
    [DataMember]
    [ProtoMember(1)]
    public DateTime ChangeDate { get; set; }

    /// <summary>
    /// This returns 0 when the list has never been created.
    /// </summary>
    public int CountStackMapDataAssociations => ListStackMapDataAssociations?.Count ?? 0;

    [AutoMember]
    [DataMember]
    [ProtoMember(2)]
    public string DisplayName { get; set; }

    [AutoMember(RndMinValue = 1)]
    [DataMember]
    [ProtoMember(3)]
    public int DivisionId { get; set; }

    [AutoMember(RndMinValue = 1)]
    [DataMember]
    [ProtoMember(4)]
    public int Id { get; set; }

    [AutoMember]
    [DataMember]
    [ProtoMember(5)]
    public bool IsActive { get; set; }

    /// <summary>
    /// Only SystemInternetService counts here. Any other type, CustomInternetService included,
    /// routes the lookups to the custom job.
    /// </summary>
    public bool IsFromSystemService => ServiceObjectType == AvailableObjectType.SystemInternetService;

    /// <summary>
    /// IsRequired makes protobuf write the field even when it is false, so that a false value is
    /// not replaced by the true initializer when the data is read back.
    /// </summary>
    [AutoMember(Version = 2, RndBoolPercentage = 50)]
    [DataMember]
    [ProtoMember(11, IsRequired = true)]
    public bool GeoFilterIsInclude { get; set; } = true;

    [AutoMember(RndMinValue = 1)]
    [DataMember]
    [ProtoMember(6)]
    public int? LayerId { get; set; }

    [AutoMember(RndName = "$Value", RndHasValuePercentage = 100)]
    [DataMember]
    [ProtoMember(10)]
    public List<FeederAssociatedStackMapMappedServiceGeoFilter> ListAssociatedGeoFilters { get; set; }

    [AutoMember(RndName = "$Value", RndHasValuePercentage = 100)]
    [DataMember]
    [ProtoMember(7)]
    public List<FeederInternetServiceStackMapDataAssociation> ListStackMapDataAssociations { get; set; }

    [AutoMember(RndMinValue = 1, MonitorDisplayOverride = nameof(GetMonitorContentServiceObject))]
    [DataMember]
    [ProtoMember(8)]
    public int ServiceObjectId { get; set; }

    /// <summary>
    /// This is left out of automatic randomizing because Randomize sets it explicitly after the
    /// base pass.
    /// </summary>
    [AutoMember(DoRandomize = false)]
    [DataMember]
    [ProtoMember(9)]
    public AvailableObjectType ServiceObjectType { get; set; }

    [AutoMember(Version = 4, RndName = "$Value", RndHasValuePercentage = 100)]
    [DataMember]
    [ProtoMember(13)]
    public List<FeederStackMapServiceAssociation> ListStackMapServiceAssociations { get; set; }
    
    [AutoMember(Version = 4, RndMinValue = 1)]
    [DataMember]
    [ProtoMember(14)]
    public int SmartboardId { get; set; }
    
    [AutoMember(Version = 4, RndMinValue = 0, RndMaxValue = 3)]
    [DataMember]
    [ProtoMember(15)]
    public AvailableUtilizeSettingType StackMapUtilizeApdexThresholdSettingType { get; set; }

    /// <summary>
    /// Neither list has a DataMember or ProtoMember attribute, so both exist only in memory. They
    /// are filled by AddOutboundTo and AddInboundFrom and emptied by ResetServiceAssociations.
    /// </summary>
    public List<FeederStackMapMappedService> ListOutboundAssociations { get; set; }
    public List<FeederStackMapMappedService> ListInboundAssociations { get; set; }
    
    public override bool SerializeUsingProtobuf => true;

    public override byte CurrentVersion => CurrentVersionValue;

    public object Key => Id;

    /// <summary>
    /// A non-empty DisplayName wins. Otherwise the name is looked up by ServiceObjectId in the job
    /// chosen by IsFromSystemService, and the result is null when that job has no entry.
    /// </summary>
    public string Name => !string.IsNullOrEmpty( DisplayName )
        ? DisplayName
        : ( IsFromSystemService
            ? FeederInternetServiceJob.Instance[(short)ServiceObjectId]?.Name
            : FeederCustomInternetServiceJob.Instance[ServiceObjectId]?.Name );

    public AvailableInternetServiceType? InternetServiceType
    {
        get
        {
            // The job is chosen the same way as for Name, and the result is null when the id is
            // not found.
            return IsFromSystemService
                    ? FeederInternetServiceJob.Instance[(short)ServiceObjectId]?.InternetServiceTypeId
                    : FeederCustomInternetServiceJob.Instance[ServiceObjectId]?.InternetServiceTypeId;
        }
    }

    public FeederStackMapMappedService()
    {
    }

    /// <summary>
    /// Only scalar fields are copied here, and all four lists stay null until the Add methods run.
    /// IsActive is true only for EntityStatusType.Active, and the type-id fields are cast straight
    /// to their enums.
    /// </summary>
    public FeederStackMapMappedService( StackMapMappedService stackMapMappedService )
    {
        ChangeDate = stackMapMappedService.ChangeDate;
        DisplayName = stackMapMappedService.DisplayName;
        DivisionId = stackMapMappedService.DivisionId;
        GeoFilterIsInclude = stackMapMappedService.GeoFilterIsInclude;
        Id = stackMapMappedService.Id;
        IsActive = stackMapMappedService.StatusTypeId == EntityStatusType.Active;
        LayerId = stackMapMappedService.LayerId;
        AssociatedInternetServiceId = stackMapMappedService.AssociatedInternetServiceId;
        ServiceObjectId = stackMapMappedService.ServiceObjectId;
        ServiceObjectType = ( AvailableObjectType )stackMapMappedService.ServiceObjectTypeId;
        SmartboardId = stackMapMappedService.SmartboardId;
        StackMapUtilizeApdexThresholdSettingType = (AvailableUtilizeSettingType)stackMapMappedService.StackMapUtilizeApdexThresholdSettingTypeId;
    }

    public FeederStackMapMappedService( FeederStackMapMappedService copyFrom ) : base( copyFrom )
    {
    }

    public bool Equals( FeederStackMapMappedService other )
    {
        return ObjectUtility.AutoMemberEquals( this, other );
    }

    public bool IsDataValid()
    {
        // Both ids must be positive. For example, Id 5 with DivisionId 0 is invalid.
        return Id > 0 && DivisionId > 0;
    }

    public override void Randomize( IDictionary<string, RandomizeParameter> parameters )
    {
        // The base pass runs first. ServiceObjectType is set afterwards, using the same parameter
        // dictionary, so that its value decides IsFromSystemService.
        base.Randomize( parameters );

        ServiceObjectType = RandomizeUtility.RandomBoolean( parameters, RandomizeIsFromSystemService )
            ? AvailableObjectType.SystemInternetService
            : AvailableObjectType.CustomInternetService;
    }

    public void AddStackMapDataAssociation( InternetServiceStackMapDataAssociation stackMapDataAssociation )
    {
        // The list is created on first use, so a record that never receives associations keeps a
        // null list and a count of 0.
        ListStackMapDataAssociations ??= new List<FeederInternetServiceStackMapDataAssociation>();
        ListStackMapDataAssociations.Add( new FeederInternetServiceStackMapDataAssociation( stackMapDataAssociation ) );
    }

    public void AddStackMapServiceAssociation( StackMapMappedServiceAssociation stackMapServiceAssoc )
    {
        ListStackMapServiceAssociations ??= new List<FeederStackMapServiceAssociation>();
        ListStackMapServiceAssociations.Add( new FeederStackMapServiceAssociation( stackMapServiceAssoc ) );
    }

    public void AddOutboundTo( FeederStackMapMappedService associationFromService )
    {
        // Duplicates are detected by Id alone. Adding a service with Id 7 twice leaves one entry,
        // and the first call skips the check because the new list is empty.
        if ( ListOutboundAssociations == null ) ListOutboundAssociations = new List<FeederStackMapMappedService>();
        else if (ListOutboundAssociations.Exists( e => associationFromService.Id == e.Id ) ) return;
        ListOutboundAssociations.Add( associationFromService );
    }

    public void AddInboundFrom( FeederStackMapMappedService associationFromService )
    {
        // This follows the same rule as AddOutboundTo: a null list is created, and an entry whose
        // Id is already present is ignored.
        if ( ListInboundAssociations == null ) ListInboundAssociations = new List<FeederStackMapMappedService>();
        else if (ListInboundAssociations.Exists( e => associationFromService.Id == e.Id ) ) return;
        ListInboundAssociations.Add( associationFromService );
    }

    /// <summary>
    /// This empties both lists but keeps them allocated, so links can be rebuilt. A list that is
    /// still null stays null.
    /// </summary>
    internal void ResetServiceAssociations()
    {
        ListInboundAssociations?.Clear();
        ListOutboundAssociations?.Clear();
    }
    
    public void AddStackMapGeoIpFilter( AssociatedStackMapMappedServiceGeoFilter stackMapMappedServiceGeoFilter )
    {
        ListAssociatedGeoFilters ??= new List<FeederAssociatedStackMapMappedServiceGeoFilter>();
        ListAssociatedGeoFilters.Add( new FeederAssociatedStackMapMappedServiceGeoFilter( stackMapMappedServiceGeoFilter ) );
    }

    public string GetMonitorContentServiceObject()
    {
        // The monitor source follows the same system-or-custom choice that Name uses.
        IMonitorQuery queryObject = ( IsFromSystemService )
            ? ( IMonitorQuery )FeederInternetServiceJob.Instance
            : FeederCustomInternetServiceJob.Instance;
        return MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorAnchor( queryObject, ServiceObjectId, null );
    }

    /// <summary>
    /// For a system service with ServiceObjectId 12 this returns 12. For a custom service it
    /// returns AssociatedInternetServiceId, which may be null.
    /// </summary>
    public short? GetSystemInternetService() => IsFromSystemService ? (short)ServiceObjectId : AssociatedInternetServiceId;
}
