/*
 * Holds one phone number used for notifications, filled either from a NotificationPhoneNumber data
 * row or from an id alone. It serializes through protobuf, since SerializeUsingProtobuf is true
 * and the members carry ProtoMember numbers 1 to 4; protobuf matches fields by those numbers, so
 * renumbering them changes the wire format. Key, ordering and validity all rest on the byte Id,
 * while equality goes through ObjectUtility.AutoMemberEquals.
 */
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.DataObjectsEF;
using ProtoBuf;
using System;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// A phone number used for Hawk notifications.
    /// </summary>
    [DataContract]
    [CPDataContract(AllowByteKeySerialization = false,
        AllowProtoBufSerialization = true,
        ProtoContractContext = "Internal")]
    [ProtoContract]
    public class FeederNotificationPhoneNumber : BaseVersionedDataAutoMember, IIsActive, IDataValidator, IComparable<FeederNotificationPhoneNumber>, IEquatable<FeederNotificationPhoneNumber>, IKey
    {
        /// <summary>
        /// The current version value.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        
        /// <summary>
        /// The name of the class for object and non-conversion version serialization.
        /// </summary>
        public const string ClassName = "FeederNotificationPhoneNumber";

        #region NotificationPhoneNumberData

        /// <summary>
        /// The id of the <see cref="NotificationPhoneNumber"/> record this represents.
        /// </summary>
        [AutoMember(RndMinValue = 1)]
        [DataMember]
        [ProtoMember(1)]
        public byte Id { get; set; }

        /// <summary>
        /// The string value for the phone number.
        /// </summary>
        [AutoMember(RndHasValuePercentage = 100)]
        [DataMember]
        [ProtoMember(2)]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// The change date of the record
        /// </summary>
        [AutoMember]
        [DataMember]
        [ProtoMember(3)]
        public DateTime ChangeDate { get; set; }
        #endregion

        /// <inheritdoc cref="IIsActive.IsActive"/>
        [AutoMember]
        [DataMember]
        [ProtoMember(4)]
        public bool IsActive { get; set; }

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
        public FeederNotificationPhoneNumber()
        {
        }

        /// <inheritdoc />
        public FeederNotificationPhoneNumber(byte id)
        {
            // Only Id is set here: PhoneNumber stays null, IsActive stays false and ChangeDate
            // stays DateTime.MinValue. IsDataValid still passes for any id from 1 to 255.
            this.Id = id;
        }

        /// <inheritdoc />
        public FeederNotificationPhoneNumber(NotificationPhoneNumber data)
        {
            // data must not be null. The phone number is copied as stored, without the whitespace
            // and punctuation stripping that the SMS job applies to recipient numbers.
            this.PhoneNumber = data.PhoneNumber;
            this.Id = data.Id;
            // Any status other than Active maps to IsActive false.
            this.IsActive = data.StatusTypeId == (int)MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableStatusType.Active;
            this.ChangeDate = data.ChangeDate;
        }
        #endregion

        #region IComparable
        /// <inheritdoc/>
        public int CompareTo(FeederNotificationPhoneNumber other)
        {
            // Orders by Id alone, so other must not be null. For example, Id 3 against Id 7 gives
            // a negative result.
            return this.Id.CompareTo( other.Id );
        }

        #endregion

        #region IEquatable
        /// <inheritdoc/>
        public bool Equals(FeederNotificationPhoneNumber other)
        {
            // Equality is left to ObjectUtility.AutoMemberEquals, whereas CompareTo reads only Id.
            return ObjectUtility.AutoMemberEquals( this, other );
        }
        #endregion

        #region IDataValidator
        /// <inheritdoc/>
        public bool IsDataValid( )
        {
            // Id is a byte, so valid ids run from 1 to 255. The default 0 from the parameterless
            // constructor fails this check, and PhoneNumber is not checked at all.
            return this.Id > 0;
        }
        #endregion
    }
}
