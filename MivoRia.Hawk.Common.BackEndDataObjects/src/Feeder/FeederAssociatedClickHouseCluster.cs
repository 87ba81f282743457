using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using Core = MivoRia.Common.Core;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// Defines the <see cref="FeederAssociatedClickHouseCluster" />
	/// </summary>
	[DataContract]
	[CPDataContract(AllowProtoBufSerialization = true, AllowByteKeySerialization = false, ProtoContractContext = "Internal")]
	[ProtoContract]
	public class FeederAssociatedClickHouseCluster : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederAssociatedClickHouseCluster>, IKey, IIsActive
	{
		/// <summary>
		/// Defines the ClassName
		/// </summary>
		public const string ClassName = "FeederAssociatedClickHouseCluster";

		/// <summary>
		/// Defines the CurrentVersionValue
		/// </summary>
		public const byte CurrentVersionValue = 1;

		/// <summary>
		/// Defines the RandomizeVersionKey
		/// </summary>
		public const string RandomizeVersionKey = "FeederAssociatedClickHouseCluster.Version";

		/// <summary>
		/// Gets or sets the Id
		/// </summary>
		[DataMember]
		[Core.IO.AutoMember(RndMinValue = 1)]
		[ProtoMember(1)]
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the ClickHouseClusterId
		/// </summary>
		[DataMember]
		[Core.IO.AutoMember(RndMinValue = 1)]
		[ProtoMember(2)]
		public short ClickHouseClusterId { get; set; }

		/// <summary>
		/// Gets or sets the ObjectTypeId
		/// </summary>
		[DataMember]
		[Core.IO.AutoMember(RndMinValue = 1)]
		[ProtoMember(3)]
		public AvailableObjectType ObjectTypeId { get; set; }

		/// <summary>
		/// Gets or sets the ClickHouseDatabase
		/// </summary>
		[DataMember]
		[Core.IO.AutoMember]
		[ProtoMember(4)]
		public ClickHouseDatabaseType ClickHouseDatabase { get; set; }

		/// <summary>
		/// Gets or sets the ObjectId
		/// </summary>
		[DataMember]
		[Core.IO.AutoMember]
		[ProtoMember(5)]
		public long? ObjectId { get; set; }

		/// <summary>
		/// Gets or sets the ChangeDate
		/// </summary>
		[DataMember]
		[Core.IO.AutoMember]
		[ProtoMember(6)]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// Gets or sets the IsActive
		/// </summary>
		[DataMember]
		[Core.IO.AutoMember]
		[ProtoMember(7)]
		public bool IsActive { get; set; }

		/// <summary>
		/// Gets the SerializeUsingProtobuf
		/// </summary>
		public override bool SerializeUsingProtobuf => true;

		/// <summary>
		/// Gets the CurrentVersion
		/// </summary>
		public override byte CurrentVersion => CurrentVersionValue;

		/// <summary>
		/// Gets the Key
		/// </summary>
		public object Key => Id;

		/// <summary>
		/// Initializes a new instance of the <see cref="FeederAssociatedClickHouseCluster"/> class.
		/// </summary>
		public FeederAssociatedClickHouseCluster()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FeederAssociatedClickHouseCluster"/> class.
		/// </summary>
		/// <param name="data">The data<see cref="AssociatedClickHouseCluster"/></param>
		public FeederAssociatedClickHouseCluster(AssociatedClickHouseCluster data)
		{
			// Copies the database row into the feeder shape; every enum here is a plain numeric
			// cast, so a database id with no matching enum member passes through unchanged instead
			// of failing.
			Id = data.Id;
			ClickHouseClusterId = data.ClickHouseClusterId;
			// The column is named ClickHouseDatabaseId but lands in ClickHouseDatabase, so ids and
			// enum values must stay numerically aligned.
			ClickHouseDatabase = (ClickHouseDatabaseType)data.ClickHouseDatabaseId;
			ObjectTypeId = (AvailableObjectType)data.ObjectTypeId;
			ObjectId = data.ObjectId;
			ChangeDate = data.ChangeDate;
			// Any status other than Active, including closed or pending ones, becomes false; the
			// status detail is lost in the feeder object.
			IsActive = data.StatusTypeId == (byte)AvailableStatusType.Active;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FeederAssociatedClickHouseCluster"/> class.
		/// </summary>
		/// <param name="copyFrom">The copyFrom<see cref="FeederAssociatedClickHouseCluster"/></param>
		public FeederAssociatedClickHouseCluster(FeederAssociatedClickHouseCluster copyFrom) : base(copyFrom)
		{
		}

		/// <summary>
		/// The GetVersionParameters
		/// </summary>
		/// <param name="version">The version<see cref="byte"/></param>
		/// <param name="parameters">The parameters<see cref="IDictionary{string, RandomizeParameter}"/></param>
		/// <returns>The <see cref="IDictionary{string, RandomizeParameter}"/></returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// Passes this class's version and randomize key so test randomization only fills
			// members whose AutoMember Version is at or below the requested version.
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// The Equals
		/// </summary>
		/// <param name="other">The other<see cref="FeederAssociatedClickHouseCluster"/></param>
		/// <returns>The <see cref="bool"/></returns>
		public bool Equals(FeederAssociatedClickHouseCluster other) => ObjectUtility.AutoMemberEquals(this, other);

		/// <summary>
		/// The IsDataValid
		/// </summary>
		/// <returns>The <see cref="bool"/></returns>
		public bool IsDataValid()
		{
			// ObjectId and ClickHouseDatabase are not checked, so a link with a null ObjectId is
			// still valid; ObjectTypeId must be above Unknown, so negative enum values are
			// rejected too.
			return Id > 0 && ClickHouseClusterId > 0 && ObjectTypeId > AvailableObjectType.Unknown;
		}
	}
}
