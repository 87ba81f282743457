/*
 * Holds one internet service identity with its numeric service link and an active flag, copied
 * from an InternetServiceDetails entity or built from an id alone. Binary serialization writes the
 * base version information first and then a BSON body. JSON serialization goes through a
 * dictionary-based linker. Randomize runs the base randomization and then leaves exactly one of
 * the two service ids set, and IsDataValid requires at least one of them to be positive.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using ProtoBuf;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	[DataContract]
	[CPDataContract(AllowByteKeySerialization=false, AllowSchemaGeneration=false, ProtoContractContext="Internal")]
	[ProtoContract]
	public class FeederInternetServiceDetails : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederInternetServiceDetails>, IKey, IRandomize, IIsActive
	{
		#region Constants

		private const string ClassName = "FeederInternetServiceDetails";
		/// <summary>
		/// Version of the current class
		/// </summary>
		public const byte CurrentVersionValue = 1;
		/// <summary>
		/// Passed to RandomizeUtility.GetVersionParameters together with CurrentVersionValue, so
		/// randomize parameters can carry a requested version under this key.
		/// </summary>
		public const string RandomizeVersionKey = ClassName + ".Version";

		#endregion // Constants

		#region Properties

		/// <summary>
		/// Alternative to InternetServiceId: Randomize leaves exactly one of the two set, and
		/// IsDataValid accepts either one when it is positive.
		/// </summary>
		[CPMember(RndMinValue = 1)]
		[DataMember]
		[ProtoMember(7)]
		public int? CustomInternetServiceId { get; set; }

		[CPMember(RndMinValue = 1)]
		[DataMember]
		[ProtoMember(1)]
		public int Id { get; set; }

		[CPMember(RndHasValuePercentage = 100)]
		[DataMember]
		[ProtoMember(2)]
		public string Identity { get; set; }

		[CPMember]
		[DataMember]
		[ProtoMember(3)]
		public AvailableInternetServiceIdentityType IdentityTypeId { get; set; }

		[CPMember(RndMinValue = 1)]
		[DataMember]
		[ProtoMember(4)]
		public short? InternetServiceId { get; set; }

		[CPMember(DoMonitor = false, DoMonitorPivoted = false)]
		[DataMember]
		[ProtoMember(5)]
		public bool IsActive { get; set; }

		[CPMember]
		[DataMember]
		[ProtoMember(6)]
		public DateTime ChangedDate { get; set; }

		#endregion // Properties

		#region Overridden Properties

		public override byte CurrentVersion
		{
			get
			{
				return CurrentVersionValue;
			}
		}

		public override int DictionaryCapacity
		{
			get
			{
				return 19;
			}
		}

		#endregion // Overridden Properties

		#region Explicit Interface Properties

		/// <summary>
		/// Boxes Id, so two records with the same Id share a key even if their other members
		/// differ.
		/// </summary>
		public object Key
		{
			get
			{
				return this.Id;
			}
		}

		#endregion // Explicit Interface Properties		

		#region Constructors

		public FeederInternetServiceDetails()
		{
		}

		public FeederInternetServiceDetails(InternetServiceDetails details)
		{
			this.CustomInternetServiceId = details.CustomInternetServiceId;
			this.Id = details.Id;
			// Any status other than Active, whatever its value, becomes IsActive false.
			this.IsActive = details.StatusTypeId == (int)AvailableStatusType.Active;
			this.Identity = details.Identity;
			// Plain cast with no range check, so an undefined identity type number is kept as an
			// unnamed enum value.
			this.IdentityTypeId = (AvailableInternetServiceIdentityType)details.IdentityTypeId;
			this.InternetServiceId = details.InternetServiceId;
			this.ChangedDate = details.ChangeDate;
		}

		public FeederInternetServiceDetails(int id)
		{
			this.Id = id;
		}

		#endregion // Constructors

		#region Methods

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		#endregion // Methods

		#region Overridden Methods

		public override void Write(BinaryWriter writer)
		{
			// The version must come before the BSON body, because Read consumes it in the same
			// order before parsing the rest.
			base.Write (writer);	// Write the version information

			JsonObject.WriteBson(this, writer, capacityHint: 4);
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);		// Read the version information

			JsonObject.ReadBson(this, reader);
		}

		public override void Write(IDictionary<string, JsonObject> writer)
		{
			SerializationLinker<FeederInternetServiceDetails>.SerializeJson(this, writer, context: null);
		}

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			// DeserializeJson takes its target by ref, and this cannot be passed by ref inside a
			// class, so a local copy of the reference is passed instead.
			FeederInternetServiceDetails feederInternetServiceDetails = this;

			SerializationLinker<FeederInternetServiceDetails>.DeserializeJson(reader, ref feederInternetServiceDetails, context: null);
		}

		#endregion // Overridden Methods

		#region IEquatable<FeederInternetServiceDetails> Implementation

		public bool Equals(FeederInternetServiceDetails other)
		{
			bool isEqual = ObjectUtility.AutoMemberEquals(this, other);

			return isEqual;
		}

		#endregion // IEquatable<FeederInternetServiceDetails> Implementation

		#region IRandomize Implementation

		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);

			// Example: both ids set gives CustomInternetServiceId null, neither set gives
			// InternetServiceId 1, and exactly one set is left unchanged.
			if (InternetServiceId.HasValue && CustomInternetServiceId.HasValue)
				CustomInternetServiceId = null;
			else if (!InternetServiceId.HasValue && !CustomInternetServiceId.HasValue)
				InternetServiceId = 1;
		}

		#endregion // IRandomize Implementation

		#region Explicit Interface Implementation

		public bool IsDataValid()
		{
			// The lifted comparisons yield false for a null id, so Id 5, InternetServiceId null,
			// CustomInternetServiceId 3 and Identity "a" is valid. Id 0 is invalid whatever the
			// other members hold.
			if (Id > 0)
				return (InternetServiceId > 0 || CustomInternetServiceId > 0) && !string.IsNullOrEmpty(Identity);

			return false;
		}

		#endregion // Explicit Interface Implementation
	}
}
