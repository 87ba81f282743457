/*
 * Holds one Apdex frustration-ratio setting tied to an object type and object id, and converts it
 * between a front-end ApdexFrustrationRatio row, a short-key JSON dictionary, a versioned binary
 * record and an HTML monitor table. Binary writing and reading first hand off to the base class,
 * then use Version to pick a layout: BSON of the JSON dictionary when Version is above 1, or a
 * fixed field sequence for version 1. The static monitor-query properties supply the links the
 * monitor table shows for the referenced object. Randomize fills every field from keyed
 * parameters.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.FileSystem;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// Back-End object within the Feeder system<br/>
	/// This object relates to the front-end DB table ApdexFrustrationRatio<br/>
	/// </summary>
	[DataContract]
	[SuppressMessage("Microsoft.Naming", "CA1704")]
	public class FeederApdexFrustrationRatio : BaseVersionedData, IBinaryReaderWriterNoEndOfRecord, IDataValidator, IEquatable<FeederApdexFrustrationRatio>, IIsActive, IKey, IName, IRandomize
	{
		#region Static Members
		/// <summary>
		/// Decides the binary layout: records at version 2 or above go through BSON, and version 1
		/// uses the fixed field order in WriteNoEndOfRecord.
		/// </summary>
		public const byte CurrentVersionValue = 2;
		public const string ClassName = "FeederApdexFrustrationRatio";

        /// <summary>
        /// Returns the injected query if one was set, otherwise FeederClientJob.Instance; assigning
        /// null brings back that fallback.
        /// </summary>
        public static IMonitorQuery FeederClientSingleton
        {
            get { return _feederClientSingleton ?? FeederClientJob.Instance; }
            set { _feederClientSingleton = value; }
        } 
        private static IMonitorQuery _feederClientSingleton;

        public static IMonitorQuery FeederDivisionSingleton
        {
            get { return _feederDivisionSingleton ?? FeederDivisionJob.Instance; }
            set { _feederDivisionSingleton = value; }
        }
        private static IMonitorQuery _feederDivisionSingleton;

        public static IMonitorQuery FeederTestSingleton
        {
            get { return _feederTestSingleton ?? FeederTestJob<FeederTest>.Instance; }
            set { _feederTestSingleton = value; }
        }
        private static IMonitorQuery _feederTestSingleton;

		/// <summary>
		/// A single shared instance built by the default constructor, so it has Id 0, IsActive
		/// false and a FrustrationRatio of 4.
		/// </summary>
		public static readonly FeederApdexFrustrationRatio DefaultFrustrationRatio = new FeederApdexFrustrationRatio();
		#endregion

		#region Randomize Member Variables
		/// <summary>
		/// Short keys for the JSON dictionary; Write and Read must use the same key for each field
		/// or values come back as their defaults.
		/// </summary>
		private const string JsonKeyIsActive = "A";
		private const string JsonKeyObjectTypeId = "OT";
		private const string JsonKeyChangeDate = "CD";
		private const string JsonKeyFrustrationRatio = "FR";
		private const string JsonKeyId = "ID";
		private const string JsonKeyObjectId = "OI";

		public const string RandomizeVersionKey = "FeederApdexFrustrationRatio.Version";
		public const string RandomizeChangeDateKey = "FeederApdexFrustrationRatio.ChangeDate";
		public const string RandomizeIdKey = "FeederApdexFrustrationRatio.Id";
		public const string RandomizeObjectTypeIdKey = "FeederApdexFrustrationRatio.ObjectTypeId";
		public const string RandomizeObjectIdKey = "FeederApdexFrustrationRatio.ObjectId";
		public const string RandomizeFrustrationRatioKey = "FeederApdexFrustrationRatio.FrustrationRatio";
		public const string RandomizeIsActiveKey = "FeederApdexFrustrationRatio.IsActive";

		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0, 100);
		private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 10);
		private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey, 1, 1, 1, 1, 0);
		private static readonly RandomizeParameter RandomizeObjectId = new RandomizeParameter(RandomizeObjectIdKey, 1, 100);
		/// <summary>
		/// The values 0, 17, 18 and 32 match the set documented on the ObjectTypeId property.
		/// </summary>
		private static readonly RandomizeParameter RandomizeObjectTypeId = new RandomizeParameter(RandomizeObjectTypeIdKey, 0, 17, 18, 32);
		private static readonly RandomizeParameter RandomizeFrustrationRatio = new RandomizeParameter(RandomizeFrustrationRatioKey, 1, 9900);
		#endregion

		#region Fields
		/// <summary>
		/// The starting value 4 is set directly on the field, so it does not pass through the
		/// FrustrationRatio setter's Validate call.
		/// </summary>
		private float _frustrationRatio = 4f;
		private bool _isActive;
		private byte _objectTypeId;
		private DateTime _changeDate;
		private int _id;
		private long _objectId;
		#endregion

		#region Constructors
		/// <summary>
		/// 'Default-Constructor'
		/// </summary>
		public FeederApdexFrustrationRatio()
		{ }

		/// <summary>
		/// DB.ID constructor
		/// </summary>
		/// <param name="id"></param>
		public FeederApdexFrustrationRatio(int id)
		{
			_id = id;
		}

		/// <summary>
		/// 'Front-End' constructor
		/// </summary>
		/// <param name="data"></param>
		public FeederApdexFrustrationRatio(ApdexFrustrationRatio data)
		{
			// Nullable front-end columns fall back to 0 through GetValueOrDefault. The ratio is
			// assigned through the property so that Validate runs on it, and the record counts as
			// active only when StatusTypeId is 0.
			_id = data.Id;
			_objectId = data.ObjectId.GetValueOrDefault();
			_objectTypeId = data.ObjectTypeId.GetValueOrDefault();
			FrustrationRatio = data.FrustrationRatio;
			_isActive = data.StatusTypeId == 0;
			_changeDate = data.ChangeDate;
		}
		#endregion

		#region Properties
		/// <summary>
		/// IRandomize.GetVersionParameters()
		/// </summary>
		/// <param name="version"></param>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		[DataMember]
		public DateTime ChangeDate
		{
			get { return _changeDate; }
			set { _changeDate = value; }
		}

		[DataMember]
		public float FrustrationRatio
		{
			get { return _frustrationRatio; }
			// Stores whatever FeederApdexThreshold.FrustrationRatioLimits.Validate returns, so
			// code that uses the property never stores an unvalidated value; direct field
			// assignments skip this.
			set { _frustrationRatio = FeederApdexThreshold.FrustrationRatioLimits.Validate(value); }
		}

		/// <summary>
		/// May be 0 if undefined
		/// </summary>
		[DataMember]
		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}

		/// <summary>
		/// May be 0 if undefined
		/// </summary>
		[DataMember]
		public long ObjectId
		{
			get { return _objectId; }
			set { _objectId = value; }
		}

		/// <summary>
		/// May be 0 (APEDX of all Tests) or 17 / 18 / 32
		/// </summary>
		[DataMember]
		public byte ObjectTypeId
		{
			get { return _objectTypeId; }
			set { _objectTypeId = value; }
		}

		public override byte CurrentVersion
		{
			get { return CurrentVersionValue; }
		}

		public override int DictionaryCapacity
		{
			get { return 13; }
		}

		[DataMember]
		public bool IsActive
		{
			get { return _isActive; }
			set { _isActive = value; }
		}

		/// <summary>
		/// Returns the integer Id boxed as an object.
		/// </summary>
		public object Key
		{
			get { return _id; }
		}

		public string Name
		{
			get { return ToString(); }
		}
		#endregion

		#region Methods
		public override string ToString()
		{
			// The byte is cast to AvailableObjectType, so a value with no named member prints as
			// its number.
			return $"object={(AvailableObjectType)_objectTypeId} [{_objectId}], frustration_ratio={_frustrationRatio}";
		}

		public bool IsDataValid()
		{
			// Because && binds tighter than ||, an inactive record needs only a positive Id. An
			// active one also needs a positive ratio and a ChangeDate other than MinValue. For
			// example, Id 5, inactive, ratio 0 is valid, but Id 5, active, ratio 4 with ChangeDate
			// MinValue is not.
			return 0 < _id && (!_isActive || 0 < _frustrationRatio && !_changeDate.Equals(DateTime.MinValue));
		}

		public override void Write(IDictionary<string, JsonObject> writer)
		{
			// Each entry's third argument is the same default that Read falls back to for that
			// key.
			var jsonWriter = new JsonSerializationBuilder(writer)
				.AddEntry(JsonKeyIsActive, _isActive, false)
				.AddEntry(JsonKeyObjectTypeId, _objectTypeId, (byte)0)
				.AddEntry(JsonKeyChangeDate, _changeDate, DateTime.MinValue)
				.AddEntry(JsonKeyFrustrationRatio, _frustrationRatio, 0f)
				.AddEntry(JsonKeyId, _id, 0)
				.AddEntry(JsonKeyObjectId, _objectId, 0L);
		}

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			var jsonReader = new JsonDeserializer(reader);

			_isActive = jsonReader.GetBool(JsonKeyIsActive, false);
			_objectTypeId = jsonReader.GetByte(JsonKeyObjectTypeId, 0);
			_changeDate = jsonReader.GetDateTime(JsonKeyChangeDate, DateTime.MinValue);
			// Assigns the field directly, so a ratio read from JSON does not pass through the
			// setter's Validate call, unlike the version-1 binary path.
			_frustrationRatio = jsonReader.GetFloat(JsonKeyFrustrationRatio, 0);
			_id = jsonReader.GetInt(JsonKeyId, 0);
			_objectId = jsonReader.GetLong(JsonKeyObjectId, 0L);
		}

		public override void Write(BinaryWriter writer)
		{
			// The record payload is written first and the end-of-record marker after it. Read
			// expects the same order.
			WriteNoEndOfRecord(writer);

			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		public virtual void WriteNoEndOfRecord(BinaryWriter writer)
		{
			// Base data goes first. The Version it carries then chooses the layout, and
			// ReadNoEndOfRecord makes the same choice after base.Read.
			base.Write(writer);

			int version = Version;
			if (1 < version)
			{
				JsonObject.WriteBson(this, writer, false, 4);
			}
			else
			{
				// The field order is Int32 id, byte type, Int64 object id, bool, float, then the
				// date; the ReadInt32, ReadByte, ReadInt64, ReadBoolean, ReadSingle and
				// ReadDateTime calls below must stay in exactly this order.
				writer.Write(_id);
				writer.Write(_objectTypeId);
				writer.Write(_objectId);
				writer.Write(_isActive);
				writer.Write(_frustrationRatio);
				BinaryFileUtility.WriteDateTime(writer, _changeDate);
			}
		}

		public override void Read(BinaryReader reader)
		{
			ReadNoEndOfRecord(reader);

			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		public virtual void ReadNoEndOfRecord(BinaryReader reader)
		{
			// base.Read runs before Version is checked, so the layout choice uses the Version the
			// base read leaves.
			base.Read(reader);

			int version = Version;
			if (1 < version)
			{
				JsonObject.ReadBson(this, reader, false);
				// Returns early so the version-1 field reads below are skipped.
				return;
			}
			_id = reader.ReadInt32();
			_objectTypeId = reader.ReadByte();
			_objectId = reader.ReadInt64();
			_isActive = reader.ReadBoolean();
			// Goes through the property so the stored ratio is passed to Validate.
			FrustrationRatio = reader.ReadSingle();
			BinaryFileUtility.ReadDateTime(reader, ref _changeDate);
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			var htmlWriter = new HtmlWriter();
			htmlWriter.TableKeyValueRecord("Version", Version);
			htmlWriter.TableKeyValueRecord("ID", _id);
			htmlWriter.TableKeyValueRecord("Object-Type", (AvailableObjectType)_objectTypeId);
			// Only client, division and test object types get a linked ID row; any other type,
			// including 0, shows no object row.
			switch ((AvailableObjectType)_objectTypeId)
			{
				case AvailableObjectType.FeederClient:
					htmlWriter.TableKeyValueRecord("Client-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederClientSingleton, _objectId));
					break;
				case AvailableObjectType.FeederDivision:
					htmlWriter.TableKeyValueRecord("Division-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederDivisionSingleton, _objectId));
					break;
				case AvailableObjectType.Test:
					htmlWriter.TableKeyValueRecord("Test-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederTestSingleton, _objectId));
					break;
			}
			htmlWriter.TableKeyValueRecord("Is-Active?", _isActive);
			// Formats with one decimal in the invariant culture, so a ratio of 4 shows as "4.0"
			// whatever the server locale.
			htmlWriter.TableKeyValueRecord("FrustrationRatio", _frustrationRatio.ToString("f1", CultureInfo.InvariantCulture));
			htmlWriter.TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.DateSortable));
			return htmlWriter.ToString();
		}
		#endregion

		#region Implicit Member
		public bool Equals(FeederApdexFrustrationRatio other)
		{
		    // Compares the base data first and then every field. float.Equals treats NaN as equal
		    // to NaN, which == would not.
		    var equals = base.Equals(other) &&
		                 _id            .Equals(other._id) &&
		                 _objectTypeId  .Equals(other._objectTypeId) &&
		                 _objectId      .Equals(other._objectId) &&
		                 _isActive      .Equals(other._isActive) &&
		                 _frustrationRatio.Equals(other._frustrationRatio) &&
		                 _changeDate    .Equals(other._changeDate);
		    return equals;
		}
		#endregion

		#region Implements IRandomize
		public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// RandomizeVersion is built with CurrentVersionValue as its argument, and its result
			// sets Version, which chooses the binary layout.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_id = RandomizeUtility.RandomInt(parameters, RandomizeId);
			_objectTypeId = RandomizeUtility.RandomByte(parameters, RandomizeObjectTypeId);
			// The object id is reset so that an object type of 0 always leaves ObjectId at 0; only
			// nonzero types draw an id.
			_objectId = 0;
			if (0 != _objectTypeId)
			{
				_objectId = RandomizeUtility.RandomInt(parameters, RandomizeObjectId);
			}
			_isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
			// The drawn integer goes through the FrustrationRatio setter, so Validate runs on it
			// like any other assigned value.
			FrustrationRatio = RandomizeUtility.RandomInt(parameters, RandomizeFrustrationRatio);
			_changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
		}
		#endregion
	}
}
