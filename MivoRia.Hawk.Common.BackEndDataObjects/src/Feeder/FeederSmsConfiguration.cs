/*
 * Holds one SMS configuration for the feed: a country, a pattern that recipient numbers are
 * matched against, and up to three sender phone numbers referenced by id. The constructor from an
 * SmsConfiguration row copies these fields, maps missing second and third ids to 0, derives
 * IsActive from StatusTypeId and calls Init to compile the pattern. AddPhoneNumber then places
 * each supplied NotificationPhoneNumber into the slot whose id it matches. Protobuf reads and
 * writes the sender numbers through FromNumbersForSerialization, which compacts away empty slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using ProtoBuf;
// ReSharper disable ArrangeThisQualifier

// ReSharper disable CheckNamespace
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	[DataContract(Namespace = "mivoria.com")]
	[CPDataContract(ProtoContractContext = CPProtoBufContext.Internal, AllowProtoBufSerialization = true, AllowByteKeySerialization = false)]
	[ProtoBuf.ProtoContract]
	public class FeederSmsConfiguration : BaseVersionedDataAutoMember, IIsActive, IDataValidator, IComparable<FeederSmsConfiguration>, IEquatable<FeederSmsConfiguration>, IName, IKey
	{
		public const byte CurrentVersionValue = 1;
		public const string ClassName = "FeederSmsConfiguration";
		public const int MaxPhoneNumbers = 3;

		[AutoMember(RndMinValue = 1)]
		[DataMember]
		[ProtoBuf.ProtoMember(1)]
		public int Id { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(2)]
		public string NameValue { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(3)]
		public string CountryCode { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(4)]
		public string ToNumberPattern { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(5)]
		public byte NotificationPhoneNumberId1 { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(6)]
		public byte NotificationPhoneNumberId2 { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(7)]
		public byte NotificationPhoneNumberId3 { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(8)]
		public bool IsActive { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(9)]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// This is true only when FromNumbers is non-null with at least one slot. When FromNumbers
		/// is null, the lifted comparison is false.
		/// </summary>
		public bool HasFromNumbers => FromNumbers?.Length > 0;
		/// <summary>
		/// The regex is not serialized. It is built only by Init from ToNumberPattern.
		/// </summary>
		public Regex ToNumberPatternRegex { get; private set; }

		[ProtoBuf.ProtoMember(10)]
		public FeederNotificationPhoneNumber[] FromNumbersForSerialization
		{
			get
			{
				// The getter changes FromNumbers itself: [a, null, b] becomes [a, b], and an array
				// with no non-null slots becomes null. After this, slot positions no longer match
				// the id fields.
				if ((FromNumbers != null) && (FromNumbers.Any(n => n == null)))
				{
					FromNumbers = FromNumbers.Where(n => n != null).ToArray();
					if (FromNumbers.Length == 0)
					{
						FromNumbers = null;
					}
				}
				return FromNumbers;
			}
			set
			{
				FromNumbers = value;
			}
		}

		/// <summary>
		/// AutoMember asks for exactly MaxPhoneNumbers entries, so generated test data fills all
		/// three slots.
		/// </summary>
		[AutoMember(RndHasValuePercentage = 100, RndMinCount = MaxPhoneNumbers, RndMaxCount = MaxPhoneNumbers)]
		[DataMember]
		public FeederNotificationPhoneNumber[] FromNumbers { get; set; }

		public override bool SerializeUsingProtobuf
		{
			get
			{
				return true; // support for protobuf seriaization, not enough for support by "ByteKey" serialization
			}
		}

		public override byte CurrentVersion
		{
			get
			{
				return CurrentVersionValue;
			}
		}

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
			// A missing second or third id becomes 0.
			NotificationPhoneNumberId2 = data.NotificationPhoneNumberId2.GetValueOrDefault();
			NotificationPhoneNumberId3 = data.NotificationPhoneNumberId3.GetValueOrDefault();

			Id = data.Id;
			IsActive = data.StatusTypeId == 0;
			ChangeDate = data.ChangeDate;
			
			Init();
		}

		public int CompareTo(FeederSmsConfiguration other)
		{
			return this.Id.CompareTo(other.Id);
		}

		public bool Equals(FeederSmsConfiguration other)
		{
			return this.AutoMemberEquals(other);
		}

		public bool IsDataValid()
		{
			return (this.Id > 0);
		}

		/// <summary>
		/// The array is created lazily with three slots. The item goes into the first slot whose id
		/// matches, and a number whose id matches none is ignored. For example, with ids 5, 0 and
		/// 9, item 9 lands in slot 2 and slot 1 stays null. Because of the else-if chain, an id
		/// that appears in two fields only fills the earlier slot.
		/// </summary>
		public void AddPhoneNumber(NotificationPhoneNumber item)
		{
			if (FromNumbers == null)
			{
				FromNumbers = new FeederNotificationPhoneNumber[MaxPhoneNumbers];
			}
			var index = -1;
			if (item.Id == NotificationPhoneNumberId1)
			{
				index = 0;
			}
			else if (item.Id == NotificationPhoneNumberId2)
			{
				index = 1;
			}
			else if (item.Id == NotificationPhoneNumberId3)
			{
				index = 2;
			}

			if ((index >= 0) && (index < MaxPhoneNumbers))
			{
				// we never move numbers, we only add to the array in the right place
				var feederNotificationPhoneNumber = new FeederNotificationPhoneNumber(item);
				FromNumbers[index] = feederNotificationPhoneNumber;
			}
		}

		public string Name => NameValue;

		public object Key => Id;

		/// <summary>
		/// Every constructor calls this at its end. Code that sets ToNumberPattern later must call
		/// Init again for the regex to follow. An empty pattern leaves ToNumberPatternRegex as it
		/// was.
		/// </summary>
		public void Init()
		{
			if (!string.IsNullOrEmpty(ToNumberPattern))
			{
				// RegexOptions.Compiled makes construction cost more in exchange for faster
				// matching on each use.
				ToNumberPatternRegex = new Regex(ToNumberPattern, RegexOptions.Compiled);
			}
		}
	}
}
