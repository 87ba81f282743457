/*
 * Describes one spotlight setting for the feeder: a spotlight type, an optional metric, a target
 * object and a free-form JSON parameter string, built from a Spotlight entity. After the base
 * writes the version, members are binary-serialized by the byte keys in their CPMember attributes.
 * The JSON string is parsed lazily into JsonParametersCached, and the setter clears that cache so
 * the next read reflects the new text. IsActive, Name and IsDataValid are derived from the stored
 * fields rather than persisted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder {
	[DataContract]
	[CPDataContract(74, AllowSchemaGeneration = false)]
	public class FeederSpotlight : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederSpotlight>, IIsActive, IKey, IName {

		#region Version

		public const byte CurrentVersionValue = 1;
		public const string ClassName = "FeederSpotlight";
		public const string RandomizeVersionKey = ClassName + ".Version";
		/// <summary>
		/// Upper bound on the length of the JSON parameter string, enforced by
		/// ConfigParameter.SetMember in the JsonParameters setter.
		/// </summary>
		private const int MaxParametersSize = 65535;

		#endregion

		#region Byte Keys

		/// <summary>
		/// Each byte key identifies a member in the stored binary form, so the values must stay
		/// unique and must not be reassigned to a different member.
		/// </summary>
		private const byte ByteKeyChangeDate = 1;
		private const byte ByteKeyId = 2;
		private const byte ByteKeyIsSpotlightActive = 3;
		private const byte ByteKeyMetricType = 4;
		private const byte ByteKeyObjectId = 5;
		private const byte ByteKeyObjectType = 6;
		private const byte ByteKeyParameters = 7;
		private const byte ByteKeySpotlightType = 8;

		#endregion

		#region Properties

		[CPMember(ByteKeyChangeDate)]
		[DataMember]
		public DateTime ChangeDate { get; set; }

		[CPMember(ByteKeyId)]
		[DataMember]
		public int Id { get; set; }

		[CPMember(ByteKeyIsSpotlightActive)]
		[DataMember]
		public bool IsSpotlightActive { get; set; }

		[CPMember(ByteKeyMetricType)]
		[DataMember]
		public AvailablePartitionTestReportMetricType? MetricType { get; set; }

		[CPMember(ByteKeyObjectId, MonitorDisplayOverride = "DisplayObjectId")]
		[DataMember]
		public long ObjectId { get; set; }

		[CPMember(ByteKeyObjectType)]
		[DataMember]
		public AvailableObjectType ObjectType { get; set; }

		private string _jsonParameters;
		[CPMember(ByteKeyParameters)]
		[DataMember]
		public string JsonParameters {
			get { return _jsonParameters; }
			// The setter applies the length limit and accepts an empty string; both cache fields
			// are then reset so the next read of JsonParametersCached parses the new value.
			set {
				ConfigParameter.SetMember(ref _jsonParameters, value, MaxParametersSize, ClassName + ".JsonParameters", ConfigParameter.SetMemberOptions.CanBeEmpty);
				_triedJsonParsing = false;
				_jsonParametersCached = null;
			}
		}

		[CPMember(ByteKeySpotlightType)]
		[DataMember]
		public AvailableSpotlightType SpotlightType { get; set; }

		#region From IIsActive

		/// <summary>
		/// Requires both the active flag and a type above Undefined; assignments through the setter
		/// are ignored.
		/// </summary>
		public bool IsActive {
			get { return IsSpotlightActive && SpotlightType > AvailableSpotlightType.Undefined; }
			set { /* do nothing */ }
		}

		#endregion

		#region From IKey

		public object Key { get { return Id; } }

		#endregion

		#region From IName

		/// <summary>
		/// Gives the SpotlightType name, with "(metric=X)" appended when MetricType has a value,
		/// where X is the metric's name.
		/// </summary>
		public string Name {
			get {
				string name = SpotlightType.ToString();
				if (MetricType.HasValue) {
					name += string.Format("(metric={0})", MetricType.Value);
				}
				return name;
			}
		}

		#endregion

		#region From BaseVersionedData

		// from BaseVersionedData
		public override byte CurrentVersion { get { return CurrentVersionValue; } }

		#endregion

		#region Not Persisted

		public JsonObject JsonParametersCached {
			get {
				// Parsing runs at most once per assigned value: a failed parse is cached as null
				// and is not retried until JsonParameters is set again, and a null or empty string
				// also yields null.
				if (!_triedJsonParsing && !string.IsNullOrEmpty(_jsonParameters)) {
					try {
						_jsonParametersCached = new JsonObject();
						_jsonParametersCached.Parse(_jsonParameters);
					}
					catch (Exception) {
						_jsonParametersCached = null;
					}
					_triedJsonParsing = true;
				}
				return _jsonParametersCached;
			}
		}

		private bool _triedJsonParsing;
		private JsonObject _jsonParametersCached;

		/// <summary>Generates a unique key out of SpotlightType and MetricType.</summary>
		public long SpotlightTypeKey { get { return (((long)SpotlightType) << 32) | (int)(MetricType ?? 0); } }

		#endregion

		#endregion

		#region Constructors and Builders

		/// <summary>
		/// Needed for serialization.
		/// </summary>
		public FeederSpotlight() { }

		public FeederSpotlight(int id) {
			Id = id;
		}

		/// <summary>
		/// StatusTypeId 0 maps to active and any other value to inactive, and a null ObjectId
		/// becomes 0; ChangeDate is not taken from the entity and keeps its default.
		/// </summary>
		public FeederSpotlight(Spotlight spotlight) {
			Id = spotlight.Id;
			MetricType = (AvailablePartitionTestReportMetricType?)spotlight.MetricTypeId;
			ObjectType = (AvailableObjectType)spotlight.ObjectTypeId;
			ObjectId = spotlight.ObjectId ?? 0;
			// Assigned through the property, so the length limit and the cache reset both apply.
			JsonParameters = spotlight.JsonParameters;
			SpotlightType = (AvailableSpotlightType)spotlight.SpotlightTypeId;
			IsSpotlightActive = spotlight.StatusTypeId == 0;
		}

		/// <summary>
		/// All member copying is left to the base constructor.
		/// </summary>
		public FeederSpotlight(FeederSpotlight copyFrom)
			: base(copyFrom) { }

		#endregion

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Referenced by name from ObjectId's MonitorDisplayOverride. Returns an empty string for
		/// ObjectId 0 or for object types with no mapped job; otherwise it returns the monitor
		/// anchor for that job and id.
		/// </summary>
		public string DisplayObjectId() {
			if (ObjectId == 0) {
				return string.Empty;
			}
			switch (ObjectType) {
				case AvailableObjectType.PartitionSeleniumTestGrid: return MonitorQuerySingleton.GetMonitorAnchor(FeederTestFlyweightJob.Instance, ObjectId);
				case AvailableObjectType.WptWebPageTestFolder: return MonitorQuerySingleton.GetMonitorAnchor(FeederWebPageTestFolderJob.Instance, ObjectId);
				case AvailableObjectType.GlimpseSonarNetwork: return MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSonarGroupJob.Instance, ObjectId);
				case AvailableObjectType.Partition: return MonitorQuerySingleton.GetMonitorAnchor(FeederDivisionJob.Instance, ObjectId);
				default: return string.Empty;
			}
		}

		// /////////////////////////////////////////////////////////////////////////

		#region Binary Serialization Methods

		public override void Write(BinaryWriter writer) {
			base.Write(writer); // writes version only
			// Members are written by their CPMember byte keys after the version, and Read must
			// mirror this order.
			SerializationLinker<FeederSpotlight>.SerializeByteKeys(writer, this, null, false);
		}

		public override void Read(BinaryReader reader) {
			base.Read(reader); // reads only version
			// DeserializeByteKeys takes a ref argument and 'this' cannot be passed by ref, so a
			// local holding the same reference is passed instead.
			FeederSpotlight feederSpotlight = this;
			SerializationLinker<FeederSpotlight>.DeserializeByteKeys(reader, ref feederSpotlight);
		}

		#endregion

		public bool Equals(FeederSpotlight other) {
			return ObjectUtility.AutoMemberEquals(this, other);
		}

		// /////////////////////////////////////////////////////////////////////////

		#region Interface method

		public bool IsDataValid() {
			// Requires a positive Id and a type above Undefined; ObjectId, ObjectType and
			// MetricType are not checked.
			return Id > 0 && SpotlightType > AvailableSpotlightType.Undefined;
		}

		#endregion
	}
}
