/*
 * Holds one association between two stack-map mapped services, with its type and status, as a
 * versioned data object serialized through DataContract and protobuf, with protobuf switched on by
 * the override. It is filled from a StackMapMappedServiceAssociation record or copied from another
 * instance through the base class. Lookups use Id as the Key, equality compares the auto-members,
 * and both service ids show in monitor views as anchors into the mapped-service job.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [DataContract]
    [CPDataContract(AllowByteKeySerialization = false, AllowProtoBufSerialization = true, ProtoContractContext = "Internal")]
    [ProtoContract]
    public class FeederStackMapServiceAssociation : BaseVersionedDataAutoMember, IEquatable<FeederStackMapServiceAssociation>, IKey
    {
        /// <summary>
        /// Reported through the CurrentVersion override.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        [DataMember]
        [ProtoMember(1)]
        [AutoMember]
        public int Id { get; set; }

        [DataMember]
        [ProtoMember(2)]
        [AutoMember(MonitorDisplayOverride = nameof(GetMappedServiceMonitorAnchor))]
        public int StackMapMappedServiceId { get; set; }

        [DataMember]
        [ProtoMember(3)]
        [AutoMember(RndMinValue = 0, RndMaxValue = 1)]
        public AvailableStackMapServiceAssociationType ServiceAssociationType { get; set; }

        [DataMember]
        [ProtoMember(4)]
        [AutoMember(MonitorDisplayOverride = nameof(GetMappedServiceMonitorAnchor))]
        public int AssociatedStackMapMappedServiceId { get; set; }

        [DataMember]
        [ProtoMember(5)]
        [AutoMember]
        public AvailableStackMapServiceAssociationStatus Status { get; set; }

        public bool IsValid => this.Status == AvailableStackMapServiceAssociationStatus.Valid;

        public override byte CurrentVersion => CurrentVersionValue;

        public override bool SerializeUsingProtobuf => true;

        /// <summary>
        /// Boxes Id, so two instances with the same Id give equal keys.
        /// </summary>
        public object Key => this.Id;

        public FeederStackMapServiceAssociation() { }

        public FeederStackMapServiceAssociation(StackMapMappedServiceAssociation stackMapAssociation)
        {
            Id = stackMapAssociation.Id;
            StackMapMappedServiceId = stackMapAssociation.StackMapMappedServiceId;
            // The numeric type id is cast without a range check, so 1 becomes the enum member
            // whose value is 1.
            ServiceAssociationType = (AvailableStackMapServiceAssociationType)stackMapAssociation.ServiceAssociationTypeId;
            AssociatedStackMapMappedServiceId = stackMapAssociation.AssociatedStackMapMappedServiceId;
        }

        /// <summary>
        /// Nothing is copied here; the base constructor does all the copying.
        /// </summary>
        public FeederStackMapServiceAssociation(FeederStackMapServiceAssociation copyFrom)
            : base(copyFrom) { }

        /// <summary>
        /// Widens the id to long and passes no extra query parameters.
        /// </summary>
        public static string GetMappedServiceMonitorAnchor(int value)
            => MonitorQuerySingleton.GetMonitorAnchor(FeederStackMapMappedServiceJob.Instance, (long)value, (IDictionary<string, string>)null);

        /// <summary>IEquatable method that use the AutoMember implementation.</summary>
        public bool Equals(FeederStackMapServiceAssociation other) => ObjectUtility.AutoMemberEquals(this, other);
    }
}
