/*
 * Holds one feeder SMS configuration that can be serialized through data contracts and protobuf,
 * and is built empty, from an id, or copied from an SmsConfiguration entity. Its three
 * notification phone number ids decide the slot that AddPhoneNumber gives each sender number in
 * FromNumbers. Init compiles ToNumberPattern into ToNumberPatternRegex, and each constructor calls
 * it after the pattern is set. Setting ToNumberPattern later does not refresh the regex until Init
 * runs again. Protobuf reads FromNumbers through FromNumbersForSerialization, which drops empty
 * slots.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using ProtoBuf;
using System;
using System.Linq;
using System.Net.Mail;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [DataContract]
    [CPDataContract(ProtoContractContext = "Internal", AllowProtoBufSerialization = true, AllowByteKeySerialization = false)]
    [ProtoContract]
    public class FeederSmsConfiguration : BaseVersionedDataAutoMember, IIsActive, IDataValidator, IComparable<FeederSmsConfiguration>, IEquatable<FeederSmsConfiguration>, IName, IKey
    {
        public const byte CurrentVersionValue = 1;

        public const string ClassName = nameof(FeederSmsConfiguration);
        public const int MaxPhoneNumbers = 3;
        [DataMember]
        [ProtoMember(1)]
        [AutoMember(RndMinValue = 1)]
        public int Id { get; set; }
        [DataMember]
        [ProtoMember(2)]
        [AutoMember()]
        public string NameValue { get; set; }
        [DataMember]
        [ProtoMember(3)]
        [AutoMember()]
        public string CountryCode { get; set; }
        [DataMember]
        [ProtoMember(4)]
        [AutoMember()]
        public string ToNumberPattern { get; set; }
        [DataMember]
        [ProtoMember(5)]
        [AutoMember()]
        public byte NotificationPhoneNumberId1 { get; set; }
        [DataMember]
        [ProtoMember(6)]
        [AutoMember()]
        public byte NotificationPhoneNumberId2 { get; set; }
        [DataMember]
        [ProtoMember(7)]
        [AutoMember()]
        public byte NotificationPhoneNumberId3 { get; set; }
        [DataMember]
        [ProtoMember(8)]
        [AutoMember()]
        public bool IsActive { get; set; }
        [DataMember]
        [ProtoMember(9)]
        [AutoMember()]
        public DateTime ChangeDate { get; set; }
        /// <summary>
        /// A three-slot array filled by AddPhoneNumber counts here even if every slot is still
        /// null, until the serialization getter compacts it.
        /// </summary>
        public bool HasFromNumbers => FromNumbers?.Length > 0;
        public Regex ToNumberPatternRegex { get; private set; }
        /// <summary>
        /// The getter changes FromNumbers itself, so slot positions shift after a read; for example
        /// [a, null, c] becomes [a, c], and [null, null, null] becomes null.
        /// </summary>
        [ProtoMember(10)]
        public FeederNotificationPhoneNumber[] FromNumbersForSerialization
        {
            get
            {
                if (FromNumbers?.Any(n => n == null) == true)
                {
                    FromNumbers = FromNumbers.Where(n => n != null).ToArray();
                    if (FromNumbers.Length == 0)
                        FromNumbers = null;
                }
                return FromNumbers;
            }
            set
            {
                FromNumbers = value;
            }
        }
        [DataMember]
        [AutoMember(RndMinCount = MaxPhoneNumbers, RndMaxCount = MaxPhoneNumbers, RndHasValuePercentage = 100)]
        public FeederNotificationPhoneNumber[] FromNumbers { get; set; }

        public override bool SerializeUsingProtobuf => true;
        public override byte CurrentVersion => CurrentVersionValue;
        public object Key => Id;
        public string Name => NameValue;

        public FeederSmsConfiguration()
        {
            Init();
        }

        public FeederSmsConfiguration(int id)
        {
            Id = id;
            Init();
        }

        public FeederSmsConfiguration(SmsConfiguration data)
        {
            CountryCode = data.CountryCode;
            ToNumberPattern = data.ToNumberPattern;
            NameValue = data.Name;
            NotificationPhoneNumberId1 = data.NotificationPhoneNumberId1;
            // Missing second and third ids become 0.
            NotificationPhoneNumberId2 = data.NotificationPhoneNumberId2 ?? 0;
            NotificationPhoneNumberId3 = data.NotificationPhoneNumberId3 ?? 0;
            Id = data.Id;
            // The configuration is active only when the status type id is 0.
            IsActive = data.StatusTypeId == 0;
            ChangeDate = data.ChangeDate;
            Init();
        }

        /// <summary>
        /// Orders by Id alone; a null argument throws when its Id is read.
        /// </summary>
        public int CompareTo(FeederSmsConfiguration other)
        {
            return Id.CompareTo(other.Id);
        }

        public bool Equals(FeederSmsConfiguration other)
        {
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        /// <summary>
        /// Only a positive Id is checked; other fields are not.
        /// </summary>
        public bool IsDataValid()
        {
            return Id > 0;
        }

        public void AddPhoneNumber(NotificationPhoneNumber item)
        {
            // The array is allocated at its full size of three, so slots that no number matches
            // stay null.
            if (FromNumbers == null)
                FromNumbers = new FeederNotificationPhoneNumber[MaxPhoneNumbers];
            // The first matching id wins, so duplicate ids always resolve to the lower slot.
            // Missing ids are stored as 0, so an item with Id 0 can match them; for example, with
            // ids 5, 0 and 0, an item with Id 0 lands in slot 1. An item that matches no id is
            // ignored.
            int index = -1;
            if (item.Id == NotificationPhoneNumberId1)
                index = 0;
            else if (item.Id == NotificationPhoneNumberId2)
                index = 1;
            else if (item.Id == NotificationPhoneNumberId3)
                index = 2;
            if (index >= 0 && index < MaxPhoneNumbers)
            {
                var fromNumber = new FeederNotificationPhoneNumber(item);
                FromNumbers[index] = fromNumber;
            }
        }

        public void Init()
        {
            // A null or empty pattern leaves any existing regex in place, or null on a new object.
            if (!string.IsNullOrEmpty(ToNumberPattern))
                ToNumberPatternRegex = new Regex(ToNumberPattern, RegexOptions.Compiled);
        }
    }
}
