/*
 * Holds one application version record (application type, version type, change date, id, active
 * flag, an optional owning object and a dotted version name) on top of the versioned base data.
 * Instances come from an ApplicationVersion entity, from a short-keyed dictionary, or from the
 * binary stream, where the base data is handled first and the rest goes through JsonObject's BSON
 * routines. The dictionary Read and Write use the same JsonKey constants and value types, so they
 * must be changed together. GetMonitorContent renders the fields as an HTML key/value table, and
 * Randomize fills every field from a parameter dictionary.
 */
#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
[DataContract]
public class FeederApplicationVersion : BaseVersionedData, IKey, IEquatable<FeederApplicationVersion>, IIsActive, IName, IRandomize
  {
	#region Constructor(s)

	public FeederApplicationVersion() { }
      
	public FeederApplicationVersion(int id) { _id=id; }

	/// <summary>
	/// The status becomes the active flag: only StatusTypeId 0 counts as active, and any other
	/// status gives an inactive instance. The numeric type ids are cast straight to the enum types.
	/// </summary>
	public FeederApplicationVersion(ApplicationVersion data)
		: this()
	{
		_applicationType = (AvailableApplicationType)data.ApplicationTypeId;
		_applicationVersionType = (AvailableApplicationVersionType)data.ApplicationVersionType;
		_changeDate = data.ChangeDate;
		_id = data.Id;
		IsActive = data.StatusTypeId == 0;
		_objectId = data.ObjectId;
		_objectTypeId = data.ObjectTypeId;
		_versionName = data.Version;
	}

	#endregion

	/// <summary>
	/// Returned by CurrentVersion and passed to GetVersionParameters. Randomize draws the active
	/// flag at random only when Version is above 1.
	/// </summary>
	public const byte CurrentVersionValue=2;
	public const string ClassName = "FeederApplicationVersion";
	[DataMember]public AvailableApplicationType ApplicationType { get{ return _applicationType; } set{ _applicationType = value; } }
	[DataMember]public AvailableApplicationVersionType ApplicationVersionType { get { return _applicationVersionType; } set { _applicationVersionType = value; } }
	[DataMember]public DateTime ChangeDate { get{ return _changeDate; } set{ _changeDate = value; } }
	public override byte CurrentVersion{ get{ return CurrentVersionValue; } }
	public override int DictionaryCapacity{ get{ return 13; } }
	[DataMember]public int Id { get { return _id; } set{ _id = value; } }
	[DataMember]public bool IsActive { get; set; }
	/// <summary>
	/// The key is the boxed id, so two instances with the same Id give equal keys even when their
	/// other fields differ.
	/// </summary>
	public object Key { get { return _id; } }
	[DataMember]public Int32? ObjectId{ get{ return _objectId; } set{ _objectId = value; } }
	[DataMember]public byte ObjectTypeId { get { return _objectTypeId; } set { _objectTypeId = value; } }
	/// <summary>
	/// Name is a read-only view of the same field that VersionName sets.
	/// </summary>
	public string Name { get { return _versionName; } }
	[DataMember]public string VersionName { get { return _versionName; } set { _versionName = value; } }
      
	public const string RandomizeApplicationTypeKey = "FeederApplicationVersion.ApplicationType";
	public const string RandomizeApplicationVersionTypeKey = "FeederApplicationVersion.ApplicationVersionTypeId";
	public const string RandomizeChangeDateKey = "FeederApplicationVersion.ChangeDate";
	public const string RandomizeCountVersionPartsKey = "FeederApplicationVersion.CountVersionParts";
	public const string RandomizeIdKey = "FeederApplicationVersion.Id";
	public const string RandomizeIsActiveKey = "FeederApplicationVersion.IsActive";
	public const string RandomizeObjectIdKey = "FeederApplicationVersion.ObjectId";
	public const string RandomizeObjectTypeIdKey = "FeederApplicationVersion.ObjectTypeId";
	public const string RandomizeVersionKey = "FeederApplicationVersion.Version";
	public const string RandomizeVersionPartKey = "FeederApplicationVersion.VersionPart";
	/// <summary>
	/// The single value 2 matches CurrentVersionValue, so Randomize's Version draw uses this value
	/// unless the parameters say otherwise.
	/// </summary>
	private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 2L);
	private static readonly RandomizeParameter RandomizeApplicationType = new RandomizeParameter(RandomizeApplicationTypeKey, (long)AvailableApplicationType.XMLReport);
	private static readonly RandomizeParameter RandomizeApplicationVersionType = new RandomizeParameter(RandomizeApplicationVersionTypeKey, (long)AvailableApplicationVersionType.Stable, (long)AvailableApplicationVersionType.PreviousStable);
	private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1L, 100L);
	/// <summary>
	/// These bounds give the number of dot-separated parts in a randomized version name.
	/// </summary>
	private static readonly RandomizeParameter RandomizeCountVersionParts = new RandomizeParameter(RandomizeCountVersionPartsKey, 4L, 5L);
	private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1L, 5L);
	private static readonly RandomizeParameter RandomizeIsActive = new BooleanRandomizeParameter(RandomizeIsActiveKey, 80);
	private static readonly RandomizeParameter RandomizeObjectId = new RandomizeParameter(RandomizeObjectIdKey, 1L, 1000L);
	/// <summary>
	/// Randomize treats SummaryPoint as the one object type with no object id.
	/// </summary>
	private static readonly RandomizeParameter RandomizeObjectTypeId = new RandomizeParameter(RandomizeObjectTypeIdKey, (long)AvailableObjectType.SummaryPoint, (long)AvailableObjectType.XyceTest, (long)AvailableObjectType.AggregatePoint);
	/// <summary>
	/// Each version part is drawn between 0 and 255.
	/// </summary>
	private static readonly RandomizeParameter RandomizeVersionPart = new RandomizeParameter(RandomizeVersionPartKey, byte.MinValue, byte.MaxValue);

	private AvailableApplicationType _applicationType;
	private AvailableApplicationVersionType _applicationVersionType;
	private DateTime _changeDate;
	private int _id;
	private int? _objectId;
	private byte _objectTypeId;
	private string _versionName;

	/// <summary>
	/// Read looks values up under these same keys, so renaming one leaves data written under the
	/// old key unread.
	/// </summary>
	private const string JsonKeyApplicationType = "AT";
	private const string JsonKeyApplicationVersionType = "VT";
	private const string JsonKeyChangeDate = "CD";
	private const string JsonKeyId = "ID";
	private const string JsonKeyIsActive = "A";
	private const string JsonKeyObjectId = "OI";
	private const string JsonKeyObjectTypeId = "OT";
	private const string JsonKeyVersionName = "VN";

	public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
		return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
	}

	#region Object Override(s)

	public override string ToString() { return string.Format("{0} ({1}) - {2}", _applicationType, _applicationVersionType, _versionName); }

	#endregion
      
#region IEquatable members

    public bool Equals(FeederApplicationVersion other)
    {
    	// The base data is compared first. ObjectUtility.Equals compares the nullable object id,
    	// and the static string.Equals lets two null names match.
    	return base.Equals(other) && _applicationType.Equals(other._applicationType) && _applicationVersionType.Equals(other._applicationVersionType) && _changeDate.Equals(other._changeDate) && _id.Equals(other._id) && IsActive.Equals(other.IsActive) && ObjectUtility.Equals(_objectId, other._objectId) && _objectTypeId.Equals(other._objectTypeId) && string.Equals(_versionName, other._versionName);
    }

    #endregion

	#region IMonitorKeyValue Member

	public override string GetMonitorContent(MonitorFormat format) {
		HtmlWriter w = new HtmlWriter();

		// The id's JSON key "ID" doubles as its display label.
		w.TableKeyValueRecord(JsonKeyId, _id);
		w.TableKeyValueRecord("Version-Name", _versionName);
		w.TableKeyValueRecord("Application-Type", _applicationType.ToString());
		// PreviousStable gets an extra "(Previous Stable)" suffix after its enum name.
		w.TableKeyValueRecord("Application-Version-Type", _applicationVersionType.ToString() + (_applicationVersionType == AvailableApplicationVersionType.PreviousStable ? "(Previous Stable)" : string.Empty));
		// The label is the object type's enum name. A null id fails the > 0 test, as do 0 and
		// negative ids, and all of these show a non-breaking space instead of an empty cell.
		w.TableKeyValueRecord(((AvailableObjectType)_objectTypeId).ToString(), _objectId > 0 ? _objectId.ToString() : "&nbsp;");
		w.TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.Long));
		w.TableKeyValueRecord("Is-Active?", IsActive);

		return w.ToString();
	}

	#endregion

	#region IXml override(s)

	/// <summary>
	/// The base data is read before the BSON block, mirroring the order used in Write.
	/// </summary>
	public override void Read(BinaryReader reader) {
		base.Read(reader);
		JsonObject.ReadBson(this, reader, true);
	}

	/// <summary>
	/// The base data must be written first so that Read meets it first.
	/// </summary>
	public override void Write(BinaryWriter writer) {
		base.Write(writer);
		JsonObject.WriteBson(this, writer, true, 4);
	}

    public override void Read(IDictionary<string, JsonObject> reader)
    {
		JsonDeserializer d = new JsonDeserializer(reader);

		// Each getter matches the width used in Write: short for the application type and byte for
		// the version type and object type.
		_applicationType = (AvailableApplicationType)d.GetShort(JsonKeyApplicationType);
		_applicationVersionType = (AvailableApplicationVersionType)d.GetByte(JsonKeyApplicationVersionType);
		_changeDate = d.GetDateTime(JsonKeyChangeDate);
		_id = d.GetInt(JsonKeyId);
		IsActive = d.GetBool(JsonKeyIsActive);
		_objectId = d.GetIntNullable(JsonKeyObjectId);
		_objectTypeId = d.GetByte(JsonKeyObjectTypeId);
		_versionName = d.GetString(JsonKeyVersionName);
    }

    public override void Write(IDictionary<string, JsonObject> writer)
	{
		JsonSerializationBuilder b = new JsonSerializationBuilder(writer);

		// Enums are stored as short and byte, so changing these widths would no longer match the
		// getters in Read.
		b.AddEntry(JsonKeyApplicationType, (short)_applicationType);
		b.AddEntry(JsonKeyApplicationVersionType, (byte)_applicationVersionType);
		b.AddEntry(JsonKeyChangeDate, _changeDate);
		b.AddEntry(JsonKeyId, _id);
		b.AddEntry(JsonKeyIsActive, IsActive);
		b.AddEntry(JsonKeyObjectId, _objectId);
		b.AddEntry(JsonKeyObjectTypeId, _objectTypeId);
		b.AddEntry(JsonKeyVersionName, _versionName);
	}

	#endregion
	#region IRandomize members

	public void Randomize(IDictionary<string, RandomizeParameter> parameters)
	{
		// Version is drawn first because the active-flag step at the end depends on it.
		Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

		_applicationType = (AvailableApplicationType)RandomizeUtility.RandomShort(parameters, RandomizeApplicationType);
		_applicationVersionType = (AvailableApplicationVersionType)RandomizeUtility.RandomByte(parameters, RandomizeApplicationVersionType);
		_changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
		_id = RandomizeUtility.RandomInt(parameters, RandomizeId);
		_objectTypeId = RandomizeUtility.RandomByte(parameters, RandomizeObjectTypeId);

		// A SummaryPoint gets a null object id, and every other type gets an id drawn from
		// RandomizeObjectId.
		if (_objectTypeId != (byte)AvailableObjectType.SummaryPoint) {
			_objectId = RandomizeUtility.RandomInt(parameters, RandomizeObjectId);
		}
		else {
			_objectId = null;
		}

		byte countVersionParts = RandomizeUtility.RandomByte(parameters, RandomizeCountVersionParts);
		// The capacity is only a starting size, three characters per part, and the builder grows
		// when parts reach three digits.
		StringBuilder versionName = new StringBuilder(countVersionParts * 3);

		for (byte index = 0; index < countVersionParts; index++) {
			if (versionName.Length > 0) {
				versionName.Append('.');
			}

			versionName.Append(RandomizeUtility.RandomInt(parameters, RandomizeVersionPart));
		}

		_versionName = versionName.ToString();

		// Instances at version 1 or below stay active. Later versions draw the flag from
		// RandomizeIsActive.
		IsActive = true;

		if (Version > 1) {
			IsActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
		}
	}
	
	#endregion
	}
}
