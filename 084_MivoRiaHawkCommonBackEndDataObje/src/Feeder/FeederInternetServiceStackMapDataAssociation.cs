/*
 * Holds a feeder-side link between an Id and an object, given by ObjectType and ObjectId. It is
 * built from an InternetServiceStackMapDataAssociation entity or handed to the base copy
 * constructor. DataContract and ProtoBuf tags 1 to 3 mark its members, serialization is forced to
 * ProtoBuf, and equality compares auto members through ObjectUtility.
 */
using System;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [DataContract]
    [ProtoContract]
    [CPDataContract(AllowByteKeySerialization = false, AllowProtoBufSerialization = true, ProtoContractContext = "Internal")]
    public class FeederInternetServiceStackMapDataAssociation : BaseVersionedDataAutoMember, IEquatable<FeederInternetServiceStackMapDataAssociation>
    {
        /// <summary>
        /// Version number that CurrentVersion reports for this type.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        [DataMember]
        [ProtoMember(1)]
        [AutoMember]
        public int Id { get; set; }
        [DataMember]
        [ProtoMember(2)]
        [AutoMember(RndMinValue = 32, RndMaxValue = 33)]
        public AvailableObjectType ObjectType { get; set; }
        [DataMember]
        [ProtoMember(3)]
        [AutoMember]
        public long ObjectId { get; set; }

        //Should always be serialized using ProtoBuf
        public override bool SerializeUsingProtobuf { get { return true; } }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public FeederInternetServiceStackMapDataAssociation()
        {

        }

        public FeederInternetServiceStackMapDataAssociation(InternetServiceStackMapDataAssociation stackMapAssociation)
        {
            Id = stackMapAssociation.Id;
            // The numeric type id is cast straight to the enum, and C# does not check enum casts,
            // so an id with no matching member is kept as that raw number.
            ObjectType = (AvailableObjectType)stackMapAssociation.ObjectTypeId;
            ObjectId = stackMapAssociation.ObjectId;
        }

        /// <summary>
        /// Only passes the source object to the base constructor; this body sets no members itself.
        /// </summary>
        public FeederInternetServiceStackMapDataAssociation(FeederInternetServiceStackMapDataAssociation copyFrom) : base(copyFrom)
        { }

        #region IEquatable<FeederInternetServiceStackMapDataAssociation>

        public bool Equals(FeederInternetServiceStackMapDataAssociation other)
        {
            // Equality is left wholly to AutoMemberEquals on this pair of instances.
            return ObjectUtility.AutoMemberEquals(this, other);
        }
        #endregion IEquatable<FeederInternetServiceStackMapDataAssociation>

    }
}
