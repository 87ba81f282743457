/*
 * Links an object, given by a type byte and an id, to an SLO id, with a change date and an active
 * flag, and serializes it to a JSON dictionary or a binary stream. Protobuf members 1 to 6 carry
 * the stored values, while Objective and the values derived from it are ignored by protobuf. The
 * binary form writes the base class data and then a Base128 length-prefixed protobuf message, and
 * Read takes them back in the same order.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	[ProtoContract]
	public class FeederAssociatedSlo : BaseVersionedDataAutoMember, IKey, IIsActive, IName, IEquatable<FeederAssociatedSlo>
	{
		public const byte CurrentVersionValue = 1;

		public const string ClassName = "FeederAssociatedSlo";

		public const string JsonKeyChangeDateAbbreviation = "CD";

		public const string JsonKeyIdAbbreviation = "I";

		public const string JsonKeyIsActiveActualAbbreviation = "IAA";

		public const string JsonKeyObjectIdAbbrivation = "OI";

		public const string JsonKeyObjectTypeIdAbbreviation = "OT";

		public const string JsonKeySloIdAbbreviation = "SI";

		[ProtoMember(1)]
		[CPMember(JsonKey = "I")]
		public long Id { get; set; }

		[ProtoMember(2)]
		[CPMember(JsonKey = "OT")]
		public byte ObjectTypeId { get; set; }

		[ProtoMember(3)]
		[CPMember(JsonKey = "OI")]
		public long ObjectId { get; set; }

		[ProtoMember(4)]
		[CPMember(JsonKey = "SI", MonitorDisplayOverride = "GetSloAnchorFromId")]
		public int SloId { get; set; }

		[ProtoMember(5)]
		[CPMember(JsonKey = "CD")]
		public DateTime ChangeDate { get; set; }

		[ProtoMember(6)]
		[CPMember(JsonKey = "IAA")]
		public bool IsActiveActual { get; set; }

		[ProtoIgnore]
		public FeederSlo? Objective { get; set; }

		[ProtoIgnore]
		public string? Name => Objective?.Name;

		[ProtoIgnore]
		public AvailableObjectType ObjectType => (AvailableObjectType)ObjectTypeId;

		[ProtoIgnore]
		public object Key => Id;

		[ProtoIgnore]
		public bool IsActive
		{
			get
			{
				return true;
			}
			set
			{
				IsActiveActual = value;
			}
		}

		[ProtoIgnore]
		public bool IsReportActive
		{
			get
			{
				if (IsActiveActual)
				{
					return Objective?.IsActiveActual ?? false;
				}
				return false;
			}
		}

		public override byte CurrentVersion => 1;

		public FeederAssociatedSlo(AssociatedSlo data)
		{
			Id = data.Id;
			ObjectTypeId = data.ObjectTypeId;
			ObjectId = data.ObjectId;
			SloId = data.SloId;
			ChangeDate = data.ChangeDate;
			// A StatusTypeId of 0 maps to active and any other value to inactive, stored through
			// the IsActive setter.
			IsActive = data.StatusTypeId == 0;
		}

		public FeederAssociatedSlo()
		{
		}

		public FeederAssociatedSlo(long id)
		{
			Id = id;
		}

		public static string? GetSloAnchorFromId(int value)
		{
			return MonitorQuerySingleton.GetMonitorAnchor(FeederSloJob.Instance, value, null);
		}

		/// <summary>
		/// Passes 1 as the current version and "FeederAssociatedSlo.Version" as the key to the
		/// shared helper.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter>? parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, 1, "FeederAssociatedSlo.Version");
		}

		public override void Write(IDictionary<string, JsonObject> writer)
		{
			SerializationLinker<FeederAssociatedSlo>.SerializeJson(this, writer);
		}

		public override void Write(BinaryWriter writer)
		{
			// Base data must come before the length-prefixed message so that Read can consume the
			// stream in the same order.
			base.Write(writer);
			Serializer.SerializeWithLengthPrefix(writer.BaseStream, this, PrefixStyle.Base128);
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			// Merges into this instance, so values absent from the message keep their current
			// ones.
			Serializer.MergeWithLengthPrefix(reader.BaseStream, this, PrefixStyle.Base128);
		}

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			// The local copy of this lets the deserializer, which takes a ref, fill the current
			// instance.
			FeederAssociatedSlo @object = this;
			SerializationLinker<FeederAssociatedSlo>.DeserializeJson(reader, ref @object);
		}

		public bool Equals([AllowNull] FeederAssociatedSlo other)
		{
			// Equality is left to ObjectUtility.AutoMemberEquals, which is passed both instances.
			return ObjectUtility.AutoMemberEquals(this, other);
		}
	}
}
