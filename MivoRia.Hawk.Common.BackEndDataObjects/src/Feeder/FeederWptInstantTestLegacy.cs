/*
 * Turns a legacy instant test row into a feeder object that protobuf and data contracts can
 * serialize, keyed and ordered by its long Id. The data constructor copies each column, deriving
 * IsActive from StatusTypeId, while the copy constructor leaves all copying to the base class.
 * Equality is delegated to AutoMemberEquals.
 */
using System;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Carries one legacy instant test record. It keeps StatusTypeId and also the IsActive flag
    /// derived from it.
    /// </summary>
    [DataContract(Namespace = "mivoria.com")]
    [CPDataContract(ProtoContractContext = CPProtoBufContext.Internal, AllowProtoBufSerialization = true, AllowByteKeySerialization = false)]
    [ProtoBuf.ProtoContract]
    public class FeederWptInstantTestLegacy : BaseVersionedDataAutoMember, IDataValidator, IComparable<FeederWptInstantTestLegacy>, IEquatable<FeederWptInstantTestLegacy>, IIsActive, IKey
    {
        public const string ClassName = "FeederWptInstantTestLegacy";
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// RndMinValue = 1 keeps generated test ids positive, so generated objects pass
        /// IsDataValid.
        /// </summary>
        [AutoMember(RndMinValue = 1)]
        [DataMember]
        [ProtoBuf.ProtoMember(1)]
        public long Id { get; set; }

        [AutoMember(RndMinValue = 1)]
        [DataMember]
        [ProtoBuf.ProtoMember(2)]
        public int ClientId { get; set; }

        [AutoMember]
        [DataMember]
        [ProtoBuf.ProtoMember(3)]
        public bool IsActive { get; set; }

        [AutoMember]
        [DataMember]
        [ProtoBuf.ProtoMember(4)]
        public DateTime CreateDate { set; get; }

        [AutoMember]
        [DataMember]
        [ProtoBuf.ProtoMember(5)]
        public string WaterfallId { get; set; }

        /// <summary>
        /// The protobuf numbers 1 to 6 identify fields on the wire, so changing or reusing one
        /// stops data written earlier from reading back correctly.
        /// </summary>
        [AutoMember]
        [DataMember]
        [ProtoBuf.ProtoMember(6)]
        public byte StatusTypeId { get; set; }
        public override bool SerializeUsingProtobuf => true;

        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Id is a long, so Key boxes a long rather than an int.
        /// </summary>
        public object Key => Id;

        public FeederWptInstantTestLegacy()
        {
        }

        public FeederWptInstantTestLegacy(WptInstantTestLegacy data)
        {
            Id = data.Id;
            // Status type 0 is the only value that counts as active.
            IsActive = data.StatusTypeId == 0;
            CreateDate = data.CreateDate;
            ClientId = data.ClientId;
            WaterfallId = data.WaterfallId;
            // The raw status is kept beside the flag, so a row with status 2 gives IsActive false
            // with StatusTypeId still 2.
            StatusTypeId = data.StatusTypeId;
        }

        public FeederWptInstantTestLegacy(FeederWptInstantTestLegacy copyFrom) : base(copyFrom)
        {
        }

        /// <summary>
        /// Only Id is compared, so two records with the same Id sort as equal here even when Equals
        /// says they differ.
        /// </summary>
        public int CompareTo(FeederWptInstantTestLegacy other)
        {
            return Id.CompareTo(other.Id);
        }

        public bool Equals(FeederWptInstantTestLegacy other)
        {
		    return this.AutoMemberEquals(other);
        }

        /// <summary>
        /// Only the id is checked. ClientId and WaterfallId may be empty.
        /// </summary>
        public bool IsDataValid()
        {
            return (Id > 0);
        }
    }
}
