/*
 * Holds a notification phone number, keyed and ordered by a byte Id, with its number, change date
 * and active flag, and serialized through data contracts and protobuf. It can be built from a
 * NotificationPhoneNumber record, where status zero becomes active. Equality goes through
 * AutoMemberEquals, and validity needs only a nonzero Id.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using ProtoBuf;
using System;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [DataContract]
    [CPDataContract(AllowProtoBufSerialization = true, AllowByteKeySerialization = false, ProtoContractContext = "Internal")]
    [ProtoContract]
    public class FeederNotificationPhoneNumber: BaseVersionedDataAutoMember, IIsActive, IDataValidator, IComparable<FeederNotificationPhoneNumber>, IEquatable<FeederNotificationPhoneNumber>, IKey
    {
        #region public properties
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "FeederNotificationPhoneNumber";

        [AutoMember(RndMinValue = 1)]
        [DataMember]
        [ProtoMember(1)]
        public byte Id { get; set; }

        [AutoMember(RndHasValuePercentage = 100)]
        [DataMember]
        [ProtoMember(2)]
        public string PhoneNumber { get; set; }

        [AutoMember]
        [DataMember]
        [ProtoMember(3)]
        public DateTime ChangeDate { get; set; }

        [AutoMember]
        [DataMember]
        [ProtoMember(4)]
        public bool IsActive { get; set; }


        public override bool SerializeUsingProtobuf => true;

        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Key returns the byte Id boxed as an object, so key comparisons see a boxed byte rather
        /// than an int.
        /// </summary>
        public object Key => Id; 
        #endregion

        #region public methods

        public FeederNotificationPhoneNumber()
        {
        }

        public FeederNotificationPhoneNumber(byte id)
        {
            Id = id;
        }

        public FeederNotificationPhoneNumber(NotificationPhoneNumber data)
        {
            PhoneNumber = data.PhoneNumber;
            Id = data.Id;
            // Only StatusTypeId 0 counts as active; any other status, such as 1, sets IsActive to
            // false.
            IsActive = data.StatusTypeId == 0;
            ChangeDate = data.ChangeDate;
        }

        public int CompareTo(FeederNotificationPhoneNumber other)
        {
            // Ordering uses Id alone, so two entries with the same Id compare as equal even when
            // their PhoneNumber differs.
            return Id.CompareTo(other.Id);
        }

        public bool Equals(FeederNotificationPhoneNumber other)
        {
            return this.AutoMemberEquals(other);
        }

        public bool IsDataValid()
        {
            // A byte cannot be negative, so Id 0 is the only invalid value, and a
            // default-constructed instance fails this check.
            return Id > 0;
        }
        #endregion
    }
}
