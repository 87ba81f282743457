/*
 * Links an object, identified by a type byte and an id, to an SLO id. Instances are built from an
 * AssociatedSlo row and serialized two ways: to binary as a length-prefixed protobuf message after
 * the base data, and to JSON through a linker using the short key constants. The Objective is
 * excluded from protobuf and must be attached separately, because Name and IsReportActive both
 * read from it.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	[ProtoContract]
	public class FeederAssociatedSlo : BaseVersionedDataAutoMember, IKey, IIsActive, IName, IEquatable<FeederAssociatedSlo>
	{
		#region Static members
		public const byte CurrentVersionValue = 1;
		public const string ClassName = "FeederAssociatedSlo";
		public const string JsonKeyChangeDateAbbreviation = "CD";
		public const string JsonKeyIdAbbreviation = "I";
		public const string JsonKeyIsActiveActualAbbreviation = "IAA";
		public const string JsonKeyObjectIdAbbrivation = "OI";
		public const string JsonKeyObjectTypeIdAbbreviation = "OT";
		public const string JsonKeySloIdAbbreviation = "SI";
		#endregion
		#region Data
		[ProtoMember(1), CPMember(JsonKey = JsonKeyIdAbbreviation)]
		public long Id { get; set; }
		[ProtoMember(2), CPMember(JsonKey = JsonKeyObjectTypeIdAbbreviation)]
		public byte ObjectTypeId { get; set; }
		[ProtoMember(3), CPMember(JsonKey = JsonKeyObjectIdAbbrivation)]
		public long ObjectId { get; set; }
		/// <summary>
		/// The monitor displays SloId through GetSloAnchorFromId instead of as the bare number.
		/// </summary>
		[ProtoMember(4), CPMember(JsonKey = JsonKeySloIdAbbreviation, MonitorDisplayOverride = nameof(GetSloAnchorFromId))]
		public int SloId { get; set; }
		[ProtoMember(5), CPMember(JsonKey = JsonKeyChangeDateAbbreviation)]
		public DateTime ChangeDate { get; set; }
		[ProtoMember(6), CPMember(JsonKey = JsonKeyIsActiveActualAbbreviation)]
		public bool IsActiveActual { get; set; }
		[ProtoIgnore]
		public FeederSlo Objective { get; set; }
		[ProtoIgnore]
		public string Name => Objective?.Name;

		[ProtoIgnore]
		public AvailableObjectType ObjectType => (AvailableObjectType)ObjectTypeId;
		#endregion
		#region Interfaces
		#region IKey
		[ProtoIgnore]
		public object Key => Id;
		#endregion
		#region IIsActive
		/// <summary>
		/// The getter always returns true. Assignments are stored in IsActiveActual, which is the
		/// flag that gets serialized.
		/// </summary>
		[ProtoIgnore]
		public bool IsActive { get => true; set => IsActiveActual = value; }
		#endregion
		#region Custom Properties
		[ProtoIgnore]
		public bool IsReportActive => IsActiveActual && (Objective?.IsActiveActual ?? false);
		#endregion
		#endregion

		#region Base object implementation
		public override byte CurrentVersion => CurrentVersionValue;

		public FeederAssociatedSlo(AssociatedSlo data)
		{
			Id = data.Id;
			ObjectTypeId = data.ObjectTypeId;
			ObjectId = data.ObjectId;
			SloId = data.SloId;
			ChangeDate = data.ChangeDate;
			// A status of zero marks the link active; any other status, for example 2, sets
			// IsActiveActual to false through the IsActive setter.
			IsActive = data.StatusTypeId == 0u;
		}

		public FeederAssociatedSlo()
		{
		}
		public FeederAssociatedSlo(long id) => Id = id;

		public static string GetSloAnchorFromId(int value) => MonitorQuerySingleton.GetMonitorAnchor(FeederSloJob.Instance, value);

		/// <summary>
		/// Hands version handling to RandomizeUtility with this class's current version and a key
		/// naming its Version member.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) => RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, $"{nameof(FeederAssociatedSlo)}.{nameof(Version)}");
		#endregion
		public override void Write(IDictionary<string, JsonObject> writer) => SerializationLinker<FeederAssociatedSlo>.SerializeJson(this, writer);

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			// Writing the base data before the length-prefixed protobuf matches the order Read
			// consumes them in. The prefix bounds the message inside the shared stream.
			Serializer.SerializeWithLengthPrefix(writer.BaseStream, this, PrefixStyle.Base128);
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			// Merging fills this existing instance, so the base state read just before is kept.
			Serializer.MergeWithLengthPrefix(reader.BaseStream, this, PrefixStyle.Base128);
		}

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			FeederAssociatedSlo target = this;
			// The linker takes the instance by ref, so a local copy of this is passed.
			SerializationLinker<FeederAssociatedSlo>.DeserializeJson(reader, ref target);
		}

		/// <summary>
		/// Equality is a member-by-member comparison done by ObjectUtility.AutoMemberEquals.
		/// </summary>
		public bool Equals(FeederAssociatedSlo other) => ObjectUtility.AutoMemberEquals(this, other);
	}
}
