/*
 * Holds one stack-map association (Id, object type and object id) as a versioned object that both
 * DataContract and protobuf can serialize. It can be built from an
 * InternetServiceStackMapDataAssociation or copied from another instance, and it compares equal
 * through ObjectUtility.AutoMemberEquals.
 */
using System;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [DataContract]
    [CPDataContract(AllowProtoBufSerialization = true, AllowByteKeySerialization = false, ProtoContractContext = "Internal")]
    [ProtoContract]
    public class FeederInternetServiceStackMapDataAssociation : BaseVersionedDataAutoMember, IEquatable<FeederInternetServiceStackMapDataAssociation>
    {
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// The protobuf field numbers 1 to 3 identify fields in the encoded data, so they must stay
        /// unchanged for stored or sent data to read back.
        /// </summary>
        [AutoMember]
        [DataMember]
        [ProtoMember(1)]
        public int Id { get; set; }

        [AutoMember(RndMinValue = 32L, RndMaxValue = 33L)]
        [DataMember]
        [ProtoMember(2)]
        public AvailableObjectType ObjectType { get; set; }

        [AutoMember]
        [DataMember]
        [ProtoMember(3)]
        public long ObjectId { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;

        public override bool SerializeUsingProtobuf => true;

        public FeederInternetServiceStackMapDataAssociation() { }

        public FeederInternetServiceStackMapDataAssociation(InternetServiceStackMapDataAssociation stackMapAssociation)
        {
            Id = stackMapAssociation.Id;
            // The enum cast is unchecked, so an ObjectTypeId with no named AvailableObjectType
            // member is kept as its raw number.
            ObjectType = (AvailableObjectType)stackMapAssociation.ObjectTypeId;
            ObjectId = stackMapAssociation.ObjectId;
        }

        /// <summary>
        /// The body adds nothing, so any copying comes from the base constructor given copyFrom.
        /// </summary>
        public FeederInternetServiceStackMapDataAssociation(FeederInternetServiceStackMapDataAssociation copyFrom) : base(copyFrom)
        {
        }

        public bool Equals(FeederInternetServiceStackMapDataAssociation other) => ObjectUtility.AutoMemberEquals(this, other);
    }
}
