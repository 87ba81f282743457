using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using JetBrains.Annotations;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
   /// <summary>
   ///    A DataObjectCore class for the AssociatedModel class.
   ///    Inherits from BaseVersionedData.
   /// </summary>
   [DataContract, Serializable]
   // ReSharper disable once UnusedMember.Global
   public class FeederAssociatedModel : BaseVersionedData, ICloneable, IBinaryReaderWriter, IDataValidator, IEquatable<FeederAssociatedModel>, IIsActive, IKey, IMonitorHeaderContentFooterPivoted, IName, IRandomize
   {
      #region Public Methods

      /// <summary>
      ///    Constructs a new DataObject instance.
      ///    Default constructor needed for serialization.
      /// </summary>
      public FeederAssociatedModel() {
      }
      
      /// <summary>
      ///    Constructs a new DataObject with an id.
      /// </summary>
      /// <param name="id"> the id. </param>
      public FeederAssociatedModel(int id) {
         _id = id;
      }
      
      /// <summary>
      ///    Constructs a new DataObject instance that is a copy of the data DataObject instance.
      /// </summary>
      /// <param name="data"> The DataObject instance to copy from.  </param>
      public FeederAssociatedModel(AssociatedModel data) {
         // Copying from a database row always marks the record active; the row's own state is not
         // carried over.
         _isActive = true;
         _changeDate = data.ChangeDate;
         _id = data.Id;
         _modelId = data.ModelId;
         _objectId = data.ObjectId;
         // The cast accepts any numeric value, even one that no enum member defines.
         _objectTypeId = (AvailableObjectType) data.ObjectTypeId;
      }
      
      /// <summary>
      ///    Constructs a new DataObject instance that is a copy of the copyFrom DataObject instance.
      /// </summary>
      /// <param name="copyFrom"> The copyFrom DataObject instance. </param>
      public FeederAssociatedModel(FeederAssociatedModel copyFrom) {
         // This copies every field, including the active flag; it is also what Clone uses.
         _changeDate = copyFrom._changeDate;
         _id = copyFrom._id;
         _isActive = copyFrom._isActive;
         _modelId = copyFrom._modelId;
         _objectId = copyFrom._objectId;
         _objectTypeId = copyFrom._objectTypeId;
      }
      
      /// <summary>
      ///    Versioning for Randomize
      /// </summary>
      public const byte CurrentVersionValue = 2;
      
      /// <summary>
      ///    The class name is the same as used in the Version dictionary.
      /// </summary>
      public const string ClassName = "FeederAssociatedModel";
      
      /// <summary>
      ///    Versioning for Randomize
      ///    Class name plus parameter.
      /// </summary>
      [UsedImplicitly]
      public const string RandomizeVersionKey = ClassName + ".Version";

      /// <summary>
      ///    Class property parameter name: "ChangeDate"
      /// </summary>
      [UsedImplicitly]
      public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";

      /// <summary>
      ///    Class property parameter name: "Id"
      /// </summary>
      [UsedImplicitly]
      public const string RandomizeIdKey = ClassName + ".Id";

      /// <summary>
      ///    Class property parameter name: "IsActive"
      /// </summary>
      [UsedImplicitly]
      public const string RandomizeIsActiveKey = ClassName + ".IsActive";

      /// <summary>
      ///    Class property parameter name: "ModelId"
      /// </summary>
      [UsedImplicitly]
      public const string RandomizeModelIdKey = ClassName + ".ModelId";

      /// <summary>
      ///    Class property parameter name: "ObjectId"
      /// </summary>
      [UsedImplicitly]
      public const string RandomizeObjectIdKey = ClassName + ".ObjectId";

      /// <summary>
      ///    Class property parameter name: "ObjectTypeId"
      /// </summary>
      [UsedImplicitly]
      public const string RandomizeObjectTypeIdKey = ClassName + ".ObjectTypeId";

      /// <summary>
      ///    Populates the provided parameters with max class values
      /// </summary>
      /// <param name="version"> the version parameter </param>
      /// <param name="parameters"> the parameters to update </param>
      /// <returns> the updated parameters </returns>
      public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
         return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
      }

      /// <inheritdoc cref="object" />
      public override string ToString() {
         // Name returns this text, so a change to the format also changes how the record is named
         // everywhere.
         return $"object={_objectTypeId} [{_objectId}], model_id={_modelId}";
      }

      /// <inheritdoc cref="IDataValidator" />
      public bool IsDataValid() {
         // An inactive record needs only a positive id; only an active one must also have a model
         // id and a change date that was set.
         return 0 < _id && (!_isActive || 0 < _modelId && !_changeDate.Equals(DateTime.MinValue));
      }

      #region ICloneable
      /// <inheritdoc cref="ICloneable" />
      public object Clone() {
         return new FeederAssociatedModel(this);
      }
      #endregion // ICloneable

      #region BaseJsonIO
      /// <inheritdoc cref="BaseJsonIO" />
      public override void Write(IDictionary<string, JsonObject> writer) {
         JsonSerializationBuilder serializer = new JsonSerializationBuilder(writer);
         // The object type is stored as a long, but Read takes it back as a byte, so values above
         // 255 do not round-trip.
         serializer.AddEntry(JsonKeyChangeDate, _changeDate).AddEntry(
            JsonKeyId, _id).AddEntry(JsonKeyIsActive, _isActive).AddEntry(
            JsonKeyModelId, _modelId).AddEntry(JsonKeyObjectId, _objectId).AddEntry(
            JsonKeyObjectTypeId, (long) _objectTypeId);
      }

      /// <inheritdoc cref="BaseJsonIO" />
      public override void Read(IDictionary<string, JsonObject> reader) {
         JsonDeserializer deserializer = new JsonDeserializer(reader);
         _changeDate = deserializer.GetDateTime(JsonKeyChangeDate);
         _id = deserializer.GetInt(JsonKeyId);
         _isActive = deserializer.GetBool(JsonKeyIsActive);
         // The model id is read as a short to match the field; a stored value beyond the short
         // range does not fit.
         _modelId = deserializer.GetShort(JsonKeyModelId);
         _objectId = deserializer.GetLong(JsonKeyObjectId);
         _objectTypeId = (AvailableObjectType) deserializer.GetByte(JsonKeyObjectTypeId);
      }
      #endregion // BaseJsonIO

      #region IBinaryReaderWriter
      /// <summary>
      /// Writes this DataObject instance in a binary form to the supplied binary writer.
      ///  Superclasses are included.
      /// </summary>
      /// <param name="writer">The binary writer.</param>
      public override void Write(BinaryWriter writer) {
         // this writes the version byte used for the entire class
         // this writes the version bytes used for each XMLSerialize class
         base.Write(writer);
         // Interesting implementation detail
         // Read/Write version starts C# enum at ZERO and not ONE
         byte version = Version;
         // Versions after DataVersion.Second use BSON; older versions use the fixed layout below.
         if (version > (byte) DataVersion.Second) {
            JsonObject.WriteBson(this, writer);
         } else {
            // The fixed layout writes the date, int, bool, short, long and one type byte in this
            // order; Read must consume them in exactly the same order.
            BinaryFileUtility.WriteDateTime(writer, _changeDate);
            writer.Write(_id);
            writer.Write(_isActive);
            writer.Write(_modelId);
            writer.Write(_objectId);
            writer.Write((byte) _objectTypeId);
            BinaryFileUtility.WriteEndOfRecord(writer);
         }
      }

      /// <summary>
      /// Reads this DataObject instance in a binary form from the supplied binary reader.
      ///  Superclasses are included.
      /// </summary>
      /// <param name="reader"> The binary reader.</param>
      public override void Read(BinaryReader reader) {
         // this reads the version byte used for the entire class
         // this also reads the version bytes used for each XMLSerialize class
         base.Read(reader);
         // Interesting implementation detail
         // Read/Write version starts C# enum at ZERO and not ONE
         byte version = Version;
         if (version > (byte) DataVersion.Second) {
            JsonObject.ReadBson(this, reader);
         } else {
            BinaryFileUtility.ReadDateTime(reader, ref _changeDate);
            _id = reader.ReadInt32();
            _isActive = reader.ReadBoolean();
            _modelId = reader.ReadInt16();
            _objectId = reader.ReadInt64();
            // Only one byte is read back, matching the byte cast used when it was written.
            _objectTypeId = (AvailableObjectType) reader.ReadByte();
            BinaryFileUtility.ReadEndOfRecord(reader);
         }
      }
      #endregion // IBinaryReaderWriter

      #region IMonitor
      /// <inheritdoc cref="IMonitor" />
      /// Debug, Error, Verbose
      public override string GetMonitorContent(MonitorFormat format) {
         HtmlWriter headerAndContent = new HtmlWriter();
         headerAndContent.TableKeyValueRecord("Version", Version);
         headerAndContent.TableKeyValueRecord(JsonKeyId, _id);
         headerAndContent.TableKeyValueRecord("Model", FeederModelJob.Instance.GetMonitorAnchor(_modelId));
         headerAndContent.TableKeyValueRecord("Object-Type", _objectTypeId);
         headerAndContent.TableKeyValueRecord("Object", _objectId);
         headerAndContent.TableKeyValueRecord("Change-Date (UTC)", _changeDate.GetString(DateTimeUtility.Format.HawkUniversalTimeNice));
         return headerAndContent.ToString();
      }
      
      /// <inheritdoc cref="IMonitorHeaderPivoted" />
      public string GetMonitorHeaderPivoted(MonitorFormat format) {
         HtmlWriter header = new HtmlWriter();
         // The header opens the table and holds four columns; the pivoted content rows must
         // produce cells in this same order.
         header.Table().Tr().Th(JsonKeyId).Th("Model").Th("Object-Type").Th("Object").TrEnd();
         return header.ToString();
      }
      
      /// <inheritdoc cref="IMonitorContentPivoted" />
      public string GetMonitorContentPivoted(MonitorFormat format) {
         HtmlWriter content = new HtmlWriter();
         // Each row fills the same four columns in header order; the change date and active flag
         // are not shown in the pivoted view.
         content.Tr().Td(_id).Td(FeederModelJob.Instance.GetMonitorAnchor(_modelId)).Td(_objectTypeId).Td(_objectId).TrEnd();
         return content.ToString();
      }
      #endregion // IMonitor
      
      #region IEquatable
      /// <inheritdoc cref="IEquatable{T}" />
      public bool Equals(FeederAssociatedModel other) {
         // Base data such as the version is compared first, so two records that differ only in
         // version are not equal.
         bool result = base.Equals(other) && _changeDate.Equals(other._changeDate) && _id.Equals(other._id) &&
            _isActive.Equals(other._isActive) && _modelId.Equals(other._modelId) &&
            _objectId.Equals(other._objectId) && _objectTypeId.Equals(other._objectTypeId);
         return result;
      }
      #endregion // IEquatable
      
      #region IRandomize
      /// <inheritdoc cref="IRandomize" />
      public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
         // The version is randomized first so that Write picks the matching format for the test
         // data.
         Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
         _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
         _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
         _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
         _modelId = RandomizeUtility.RandomShort(parameters, RandomizeModelId);
         _objectId = RandomizeUtility.RandomLong(parameters, RandomizeObjectId);
         // Object type values 0 to 10 are cast to the enum without any check that they are
         // defined.
         _objectTypeId = (AvailableObjectType)RandomizeUtility.RandomByte(parameters, RandomizeObjectTypeId);
      }
      #endregion // IRandomize
      #endregion // Public Methods

      #region Public Attributes
      /// <inheritdoc cref="DataObjectCore" />
      [DataMember]
      public AvailableObjectType ObjectTypeId {
         get {
            return _objectTypeId;
         }
         set {
            _objectTypeId = value;
         }
      }

      /// <inheritdoc cref="DataObjectCore" />
      [IgnoreDataMember]
      public DateTime ChangeDate {
         // Both ChangeDate and IsActive are left out of data-contract serialization, but the JSON
         // and binary forms above still store them.
         get {
            return _changeDate;
         }
         set {
            _changeDate = value;
         }
      }

      /// <inheritdoc cref="DataObjectCore" />
      [DataMember]
      public int Id {
         get {
            return _id;
         }
         set {
            _id = value;
         }
      }

      /// <inheritdoc cref="DataObjectCore" />
      [DataMember]
      public long ObjectId {
         get {
            return _objectId;
         }
         set {
            _objectId = value;
         }
      }

      /// <inheritdoc cref="DataObjectCore" />
      [DataMember]
      public short ModelId {
         get {
            return _modelId;
         }
         set {
            _modelId = value;
         }
      }
      #endregion // Public Attributes

      #region Public Properties
      /// <inheritdoc cref="BaseJsonIO.Version" />
      public override byte CurrentVersion {
         get {
            return CurrentVersionValue;
         }
      }

      /// <inheritdoc cref="BaseVersionedData" />
      public override int DictionaryCapacity {
         get {
            // Capacity is set aside for the JSON dictionary; it must cover the six keys below.
            return 13;
         }
      }
      
      /// <inheritdoc />
      [IgnoreDataMember]
      public bool IsActive {
         get {
            return _isActive;
         }

         set {
            _isActive = value;
         }
      }
      
      /// <inheritdoc cref="IKey" />
      public object Key {
         get {
            return _id;
         }
      }
      
      /// <inheritdoc cref="IName" />
      public string Name {
         get {
            return ToString();
         }
      }
      #endregion // Public Properties
      
      #region Private Data
      // Implementation values for Randomize
      private static readonly RandomizeParameter RandomizeVersion =
         new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
      /// <summary>
      /// The lower bound here is 0, while the product record uses 1; the bounds are read by the
      /// randomizer's date generator.
      /// </summary>
      private static readonly RandomizeParameter RandomizeChangeDate =
         new RandomizeParameter(RandomizeChangeDateKey, 0, 100);
      private static readonly RandomizeParameter RandomizeId =
         new RandomizeParameter(RandomizeIdKey, 1, 100);
      /// <summary>
      /// The extra values go to the randomizer's boolean weighting; their meaning is defined there.
      /// </summary>
      private static readonly RandomizeParameter RandomizeIsActive =
         new RandomizeParameter(RandomizeIsActiveKey, 1, 1, 1, 1, 0);
      private static readonly RandomizeParameter RandomizeModelId =
         new RandomizeParameter(RandomizeModelIdKey, 1, 10);
      private static readonly RandomizeParameter RandomizeObjectId =
         new RandomizeParameter(RandomizeObjectIdKey, 1, 10);
      private static readonly RandomizeParameter RandomizeObjectTypeId =
         new RandomizeParameter(RandomizeObjectTypeIdKey, 0, 10);

      // Member variable parameter names, also part of file format, DO NOT CHANGE
      private const string JsonKeyChangeDate = "CD";
      private const string JsonKeyId = "ID";
      private const string JsonKeyIsActive = "A";
      private const string JsonKeyModelId = "MI";
      private const string JsonKeyObjectId = "OI";
      private const string JsonKeyObjectTypeId = "OT";

      // Member variables should not have default values for proper memory organization.
      // Member variables which are bigger than 64 bits will impair memory organization.
      private AvailableObjectType _objectTypeId;
      private bool _isActive;
      private DateTime _changeDate;
      private int _id;
      private long _objectId;
      private short _modelId;
      #endregion // Private Data
   }
}
