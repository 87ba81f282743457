/*
 * Cache entry for one instant WPT test, built from the WptInstantTest database row and keyed by
 * Id. It is serialized through protobuf using the fixed member tags 1 to 6.
 */
using System;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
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
	public class FeederWptInstantTest : BaseVersionedDataAutoMember, IDataValidator, IComparable<FeederWptInstantTest>, IEquatable<FeederWptInstantTest>, IIsActive, IKey
	{
		public new const string ClassName = "FeederWptInstantTest";
		public const byte CurrentVersionValue = 2;

		/// <summary>
		/// Protobuf tags must stay stable, because changing one breaks data already written with
		/// the old tag.
		/// </summary>
		[AutoMember(RndMinValue = 1)]
		[DataMember]
		[ProtoMember(1)]
		public long Id { get; set; }

		[AutoMember(RndMinValue = 1)]
		[DataMember]
		[ProtoMember(2)]
		public int DivisionId { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoMember(3)]
		public bool IsActive { get; set; }

		[AutoMember(RndMinValue = 1)]
		[DataMember]
		[ProtoMember(4)]
		public short SyntheticLocationId { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoMember(5)]
		public DateTime CreateDate { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoMember(6)]
		public string WaterfallId { get; set; }

		public override bool SerializeUsingProtobuf => true;

		public override byte CurrentVersion => CurrentVersionValue;

		/// <summary>
		/// Boxes the long Id, so keyed lookups must compare against a long rather than an int.
		/// </summary>
		public object Key => Id;

		public FeederWptInstantTest()
		{ }

		public FeederWptInstantTest(WptInstantTest data)
		{
			Id = data.Id;
			// Only the Active status sets IsActive; the raw status value is not kept.
			IsActive = data.StatusTypeId == (byte)AvailableStatusType.Active;
			CreateDate = data.CreateDate;
			DivisionId = data.DivisionId;
			SyntheticLocationId = data.SyntheticLocationId;
			WaterfallId = data.WaterfallId;
		}

		/// <summary>
		/// Copies through the base constructor; no extra fields are set here.
		/// </summary>
		public FeederWptInstantTest(FeederWptInstantTest copyFrom) : base(copyFrom)
		{ }

		#region Sorting

		public int CompareTo(FeederWptInstantTest other) => Id.CompareTo(other.Id);
		#endregion Sorting

		#region Equality

		/// <summary>
		/// Compares the AutoMember-marked properties, so a new property needs that attribute to
		/// take part in equality.
		/// </summary>
		public bool Equals(FeederWptInstantTest other) => ObjectUtility.AutoMemberEquals(this, other);
		#endregion Equality

		#region Data Validation

		/// <summary>
		/// Checks only the key, so rows with a non-positive Id are rejected and every other field
		/// is accepted as is.
		/// </summary>
		public bool IsDataValid() => Id > 0;
		#endregion Data Validation
	}
}
