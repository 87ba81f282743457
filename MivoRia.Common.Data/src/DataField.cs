using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

/** \brief The MivoRia namespace. */
namespace MivoRia.Common.Data
{
    /** \brief The MivoRia.Common.Data namespace. */

    /** \brief Provides a data field for a record, table, and database.

        A data field has a name, a type, a null indicator, a size, and a key indicator.

        Some derive classes may have other information. */
    [XmlRoot("Field")]
    public class DataField : BaseVersionedData, IEquatable<DataField>, IRandomize
    {
        /** \brief Modify flags for a data field.

            \sa Modify. */
        [Flags]
        public enum ModifyFlags
        {
            None = 0,
            Insert = 1,
            Update = 2,
            InsertUpdate = 3,
            // names used by the back-end data objects for the values above (key and not-null fields are inserted, value fields inserted and updated)
            IsKey = Insert, PrimaryKey = Insert, KeyField = Insert, NotNull = Insert, Required = Insert, Unmodifiable = Insert,
            Always = InsertUpdate, ForceUpdateIfNewIsNull = InsertUpdate, ValueField = InsertUpdate, IsOptional = InsertUpdate,
            IsSelect = InsertUpdate, Keep = InsertUpdate,
            Skip = None,
        }

        /** \brief Type of data field update supported. */
        public enum UpdateType
        {
            None = 0,
            Normal = 1,
            Increment = 2,
            Decrement = 3,
            // names used by the back-end data objects for the values above (key fields in a WHERE are not updated)
            BitwiseOR = Normal, Overwrite = Normal, Replace = Normal, Set = Normal, Standard = Normal,
            Ignore = None, NotUpdateable = None, Where = None,
        }

        /** \brief Value for current version of the character-string field. */
        public const byte CurrentVersionValue = 1;

        /** \brief Key for modify-insert string.

            \sa Modify. */
        public const string ModifyInsert = "insert";

        /** \brief Key for modify-update string.

            \sa Modify. */
        public const string ModifyUpdate = "update";

        /** \brief Key for modify-insert-update string.

            \sa Modify. */
        public const string ModifyInsertUpdate = "insertupdate";

        /** \brief Key for normal-update type string.

            \sa Update. */
        public const string UpdateTypeNormal = "normal";

        /** \brief Key for increment-update type string.

            \sa Update. */
        public const string UpdateTypeIncrement = "increment";

        /** \brief Key for decrement-update type string.

            \sa Update. */
        public const string UpdateTypeDecrement = "decrement";


        /** \brief The key for the version, used with BaseVersionedData.CurrentVersion. */
        public const string RandomizeVersionKey = "DataField.Version";

        /** \brief The key for the data-type. */
        public const string RandomizeDataTypeNameKey = "DataField.DataTypeName";

        /** \brief The key for the fixed-modify statement. */
        public const string RandomizeFixedModifyStatementKey = "DataField.FixedModifyStatement";

        /** \brief The key for the is-key boolean (indicates a key field or not). */
        public const string RandomizeIsKeyKey = "DataField.IsKey";

        /** \brief The key for the is-nullable boolean (indicates nullable or not). */
        public const string RandomizeIsNullableKey = "DataField.IsNullable";

        /** \brief The key for the is-ordered boolean (indicates ordered or not). */
        public const string RandomizeIsOrderedKey = "DataField.IsOrdered";

        /** \brief The key for the is-string-fixed-length boolean (indicates fixed-length or not). */
        public const string RandomizeIsStringFixedLengthKey = "DataField.IsStringFixedLength";

        /** \brief The key for the max-length. */
        public const string RandomizeMaxLengthKey = "DataField.MaxLength";

        /** \brief The key for the modify flags. */
        public const string RandomizeModifyKey = "DataField.Modify";

        /** \brief The key for the name. */
        public const string RandomizeNameKey = "DataField.Name";

        /** \brief The key for the referential-data-index. */
        public const string RandomizeReferentialFieldIndexKey = "DataField.ReferentialFieldIndex";

        /** \brief The key for the update type. */
        public const string RandomizeUpdateKey = "DataField.Update";

        /** \brief The version number. */
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long) 0x01);

        /** \brief The data-type name. */
        private static readonly RandomizeParameter RandomizeDataTypeName = new RandomizeParameter(RandomizeDataTypeNameKey, Enum.GetNames(typeof(DataType)));

        /** \brief The fixed-modify statement. */
        private static readonly RandomizeParameter RandomizeFixedModifyStatement = new EnglishStringRandomizeParameter(RandomizeFixedModifyStatementKey, RandomizeStringCase.MixedCase, 8, 24);

        /** \brief The is-key boolean (indicates a key field or not). */
        private static readonly RandomizeParameter RandomizeIsKey = new BooleanRandomizeParameter(RandomizeIsKeyKey);

        /** \brief The is-nullable boolean (indicates nullable or not). */
        private static readonly RandomizeParameter RandomizeIsNullable = new BooleanRandomizeParameter(RandomizeIsNullableKey);

        /** \brief The is-ordered boolean (indicates ordered or not). */
        private static readonly RandomizeParameter RandomizeIsOrdered = new BooleanRandomizeParameter(RandomizeIsOrderedKey);

        /** \brief The is-string-fixed-length boolean (indicates fixed-length or not). */
        private static readonly RandomizeParameter RandomizeIsStringFixedLength = new BooleanRandomizeParameter(RandomizeIsStringFixedLengthKey);

        /** \brief Max length. */
        private static readonly RandomizeParameter RandomizeMaxLength = new RandomizeParameter(RandomizeMaxLengthKey, 0x1, 0xa);

        /** \brief Update/append flags. */
        private static readonly RandomizeParameter RandomizeModify = new RandomizeParameter(RandomizeModifyKey, 0,  3);

        /** \brief The name. */
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.InitialCase, 8, 24);

        /** \brief Referential data-index. */
        private static readonly RandomizeParameter RandomizeReferentialFieldIndex = new RandomizeParameter(RandomizeReferentialFieldIndexKey, 0x1, 0xa);

        /** \brief Update type crement flags. */
        private static readonly RandomizeParameter RandomizeUpdate = new RandomizeParameter(RandomizeUpdateKey, 0,  3);


        /** \brief The field data-index.

            \sa DataIndex. */
        private int _dataIndex = -1;

        /** \brief Indicates whether the field is a key or not.

            \sa IsKey. */
        private bool _isKey;

        /** \brief Indicates whether the field is nullable or not.

            \sa IsNullable. */
        private bool _isNullable;

        /** \brief Indicates whether the field is ordered or not.

            \sa IsOrdered. */
        private bool _isOrdered;

        /** \brief Indicates whether a character-string field has a fixed-length (i.e., is not resizable).

            \sa IsStringFixedLength. */
        private bool _isStringFixedLength;

        /** \brief The field value.

            \sa DataObject and Value. */
        private BaseData _data;

        /** \brief The field data-type.

            \sa DataTypeValue. */
        private DataType _dataType;

        /** \brief The max-length.

            \sa MaxLength. */
        private int _maxLength;

        /** \brief Flags that indicates data-modification properties.

            \sa Modify and ModifyString. */
        private ModifyFlags _modify;

        /** \brief The field data-type name.

            \sa DataTypeName. */
        private string _dataTypeName;

        /** \brief The fixed modify statement portion.

            \sa FixedModifyStatement. */
        private string _fixedModifyStatement;

        /** \brief Serialization parameter for ModifyString. */
        private string _modifyString;

        /** \brief The field name.

            \sa Name. */
        private string _name;

        /** \brief Serialization parameter for UpdateString. */
        private string _updateString;

        /** \brief Referential data-index. */
        private int _referentialFieldIndex = -1;

        /** \brief Update type crement flags. */
        private UpdateType _update;

        /** \brief Gets or sets the data-index of the object. */
        [XmlIgnore]
        public int DataIndex
        {
            get { return _dataIndex; }
            set { _dataIndex = value; }
        }

        /** \brief Gets the data object (read-only). */
        public BaseData DataObject => _data;

        /** \brief Gets or sets the field data-type name. */
        [XmlAttribute("DataType")]
        public string DataTypeName
        {
            get { return _dataTypeName; }
            set
            {
                // The name is limited to 32 characters and must be non-empty and alphanumeric; the
                // matching DataType is then looked up from the name so the two stay in step.
                ConfigParameter.SetMember(ref _dataTypeName, value, 32, RandomizeDataTypeNameKey,
                                          ConfigParameter.SetMemberOptions.ValidateAlphaNumeric | ConfigParameter.SetMemberOptions.ValidateNonEmpty);
                BaseData.SetDataTypeFromName(ref _dataTypeName, ref _dataType);
            }
        }

        /** \brief Gets or sets the field data-type. */
        [XmlIgnore]
        public DataType DataTypeValue
        {
            get { return _dataType; }
            set
            {
                _dataType = value;
                // Keeps the type name in step with the enum so either property can be used as the
                // source.
                BaseData.SetDataTypeFromType(ref _dataType, ref _dataTypeName);
            }
        }

        /** \brief Gets or sets the fixed-modify-string used for union fields.

            If this is non-null (i.e., HasFixedModifyStatement is true), HasReferentialFieldIndex is false,
            and IsUpdataable is non-false, then the data field is a union data field. \see IsUpdateable. */
        [XmlAttribute]
        public string FixedModifyStatement
        {
            get { return _fixedModifyStatement; }
            set { _fixedModifyStatement = value; }
        }

        /** \brief Gets whether there is a fixed-modify statement (read-only).

            \sa FixedModifyStatement and HasReferentialFieldIndex. */
        internal bool HasFixedModifyStatement => !string.IsNullOrEmpty(_fixedModifyStatement);

        /** \brief Gets whether there is a referential-data index (read-only).

            \sa ReferentialDataIndex and HasFixedModifyStatement. */
        internal bool HasReferentialFieldIndex => -1 < _referentialFieldIndex;

        /** \brief Gets whether the field is insertable or not. */
        public bool IsInsertable => _isKey || (0 < (_modify & ModifyFlags.Insert));

        /** \brief Gets or sets whether the field is a key or not. */
        [XmlAttribute]
        public bool IsKey
        {
            get { return _isKey; }
            set { _isKey = value; }
        }

        /** \brief Gets whether the data-field type is numeric (integral or fractional) (read-only). */
        internal bool IsNumeric
        {
            // Every type that is not one of the four listed character or binary types counts as
            // numeric, so a newly added non-numeric DataType member must be listed here or it will
            // be treated as numeric.
            get
            {
                switch (_dataType)
                {
                    case DataType.Binary:
                    case DataType.Char:
                    case DataType.String:
                    case DataType.StringContainer:
                        { return false; }
                    default:
                        { return true; }
                }
            }
        }

        /** \brief Gets whether the data-field is not a fixed or a referential data field (read-only). */
        internal bool IsNonFixedAndNonReferential => !HasFixedModifyStatement && !HasReferentialFieldIndex;

        /** \brief Gets whether the field is not modifyable (read-only). */
        public bool IsNotModifyable => _modify == ModifyFlags.None;

        /** \brief Gets or sets whether the field is nullable or not. */
        [XmlAttribute]
        public bool IsNullable
        {
            get { return _isNullable; }
            set { _isNullable = value; }
        }

        /** \brief Gets or sets whether the field is ordered or not. */
        [XmlAttribute]
        public bool IsOrdered
        {
            get { return _isOrdered; }
            set { _isOrdered = value; }
        }

        /** \brief Gets or sets whether an character-string field has a fixed-length (i.e., is not resizable). */
        [XmlAttribute]
        public bool IsStringFixedLength
        {
            get { return _isStringFixedLength; }
            set { _isStringFixedLength = value; }
        }

        /** \brief Gets whether the field is updateable or not. */
        public bool IsUpdateable => !_isKey && 0 < (_modify & ModifyFlags.Update);

        /** \brief Gets whether the update-type is none (read-only). */
        public bool IsUpdateNone => _update == UpdateType.None;

        /** \brief Gets whether the update-type is normal (read-only). */
        public bool IsUpdateNormal => _update == UpdateType.Normal;

        /** \brief Gets whether the update-type is increment (read-only). */
        public bool IsUpdateIncrement => _update == UpdateType.Increment;

        /** \brief Gets whether the update-type is decrement (read-only). */
        public bool IsUpdateDecrement => _update == UpdateType.Decrement;

        /** \brief Gets or sets the system defined max-length, such as for char and string data-types. */
        [XmlAttribute]
        public int MaxLength
        {
            get { return _maxLength; }
            set { _maxLength = value; }
        }

        /** \brief Gets or sets whether the field can be modified or not and the method of modification. */
        [XmlIgnore]
        public ModifyFlags Modify
        {
            get { return _modify; }
            set
            {
                _modify = value;
                // The numeric flag values map to their strings; any other value, including None or
                // a combination outside 0 to 3, leaves _modifyString null, so it is omitted from
                // XML and reads back as None.
                switch (_modify)
                {
                    case ModifyFlags.Insert:
                        {
                            _modifyString = ModifyInsert;
                            break;
                        }
                    case ModifyFlags.InsertUpdate:
                        {
                            _modifyString = ModifyInsertUpdate;
                            break;
                        }
                    case ModifyFlags.Update:
                        {
                            _modifyString = ModifyUpdate;
                            break;
                        }
                    default:
                        {
                            _modifyString = null;
                            break;
                        }
                }
            }
        }

        /** \brief Gets or sets whether the field can be modified or not and the method of modification serialized. */
        [XmlAttribute("Modify")]
        public string ModifyString
        {
            get { return _modifyString; }
            set
            {
                _modifyString = value;
                if (_modifyString != null)
                {
                    switch (_modifyString)
                    {
                        case ModifyInsertUpdate:
                            {
                                _modify = ModifyFlags.InsertUpdate;
                                break;
                            }
                        case ModifyInsert:
                        {
                            _modify = ModifyFlags.Insert;
                            break;
                        }
                        case ModifyUpdate:
                        {
                            _modify = ModifyFlags.Update;
                            break;
                        }
                        // Unknown strings quietly become None rather than raising, so a mistyped
                        // Modify attribute loads as a field that cannot be modified. Matching is
                        // case-sensitive.
                        default:
                        {
                            _modifyString = null;
                            _modify = ModifyFlags.None;
                            break;
                        }
                    }
                }
                else
                {
                    // A missing Modify attribute means None, which is also what the default
                    // constructor leaves.
                    _modify = ModifyFlags.None;
                }
            }
        }

        /** \brief Gets or sets the field name. */
        [XmlAttribute]
        public string Name
        {
            get { return _name; }
            // The name is limited to 255 characters, must be non-empty and alphanumeric, and is
            // validated on every assignment.
            set { ConfigParameter.SetMember(ref _name, value, 255, RandomizeNameKey,
                                            ConfigParameter.SetMemberOptions.ValidateAlphaNumeric |
                                            ConfigParameter.SetMemberOptions.ValidateNonEmpty); }
        }

        /** \brief Gets or sets a referential data-index.

            If this is not negative (i.e., HasReferentialFieldIndex is true), HasFixedModifyStatement is false,
            and IsUpdataable is true, the data field is a union data field. \see IsUpdateable. */
        [XmlAttribute]
        public int ReferentialFieldIndex
        {
            get { return _referentialFieldIndex; }
            set { _referentialFieldIndex = value; }
        }

        /** \brief Gets or sets a value indicating whether the field is incrementable/decrementable or not. */
        [XmlIgnore]
        public UpdateType Update
        {
            get { return _update; }
            set
            {
                _update = value;
                // Only Normal, Increment and Decrement have strings; None and out-of-range values
                // give null. Note that a null string read back from XML becomes Normal, so a field
                // saved with Update = None does not round-trip through XML unchanged.
                switch (_update)
                {
                    case UpdateType.Normal:
                    {
                        _updateString = UpdateTypeNormal;
                        break;
                    }
                    case UpdateType.Increment:
                    {
                        _updateString = UpdateTypeIncrement;
                        break;
                    }
                    case UpdateType.Decrement:
                    {
                        _updateString = UpdateTypeDecrement;
                        break;
                    }
                    default:
                    {
                        _updateString = null;
                        break;
                    }
                }
            }
        }

        /** \brief Gets or sets a value indicating whether the field is incrementable/decrementable or not
            serialized. */
        [XmlAttribute("Update")]
        public string UpdateString
        {
            get { return _updateString; }
            set
            {
                _updateString = value;
                if (_updateString != null)
                {
                    switch (_updateString)
                    {
                        case UpdateTypeNormal:
                        {
                            _update = UpdateType.Normal;
                            break;
                        }
                        case UpdateTypeIncrement:
                        {
                            _update = UpdateType.Increment;
                            break;
                        }
                        case UpdateTypeDecrement:
                        {
                            _update = UpdateType.Decrement;
                            break;
                        }
                        default:
                        {
                            _updateString = null;
                            _update = UpdateType.None;
                            break;
                        }
                    }
                }
                else
                {
                    // A missing Update attribute means Normal, not None, so a field loaded from
                    // XML without it passes Validate only if it is updateable. An unknown string,
                    // by contrast, gives None. Changing either default changes which stored
                    // definitions pass Validate.
                    _update = UpdateType.Normal;
                    _updateString = UpdateTypeNormal;
                }
            }
        }

        /** \brief Gets the field value (read-only). */
        public object Value => _data?.Value;

        /** \sa BaseVersionedData.CurrentVersion. */
        public override byte CurrentVersion => CurrentVersionValue;

        /** \brief Default constructor.

            This constructor sets all values to null, zero, or false. */
        public DataField()
        {
        }

        /** \brief Convenience constructor.

            This constructor sets the specified values and sets all other values to null, zero, or false.
            \param name The field name.
            \param dataTypeValue The data-type. */
        public DataField(string name, DataType dataTypeValue)
            : this(name, dataTypeValue, ModifyFlags.None, UpdateType.None, false, false, 0, false, null, -1)
        {
        }

        /** \brief Convenience constructor.

            This constructor sets the specified values and sets all other values to null, zero, or false.
            \param name The field name.
            \param dataTypeValue The data-type.
            \param modify Optional insertable and updateable flags. */
        public DataField(string name, DataType dataTypeValue, ModifyFlags modify)
            : this(name, dataTypeValue, modify, UpdateType.None, false, false, 0, false, null, -1)
        {
        }

        /** \brief Convenience constructor.

            This constructor sets the specified values and sets all other values to zero or false.
            \param name The field name.
            \param dataTypeValue The data-type.
            \param modify Optional insertable and updateable flags.
            \param update Optional incrementable and decrementable flags. */
        public DataField(string name, DataType dataTypeValue, ModifyFlags modify, UpdateType update)
            : this(name, dataTypeValue, modify, update, false, false, 0, false, null, -1)
        {
        }

        /** \brief Convenience constructor.

            This constructor sets the specified values and sets all other values to zero or false.
            \param name The field name.
            \param dataTypeValue The data-type.
            \param modify Optional insertable and updateable flags.
            \param update Optional incrementable and decrementable flags.
            \param isKey An option value indicating whether this data-field is a key or not. */
        public DataField(string name, DataType dataTypeValue, ModifyFlags modify, UpdateType update,
                         bool isKey)
            : this(name, dataTypeValue, modify, update, isKey, false, 0, false, null, -1)
        {
        }

        /** \brief Convenience constructor.

            This constructor sets the specified values and sets all other values to zero or false.
            \param name The field name.
            \param dataTypeValue The data-type.
            \param modify Optional insertable and updateable flags.
            \param update Optional incrementable and decrementable flags.
            \param isKey An option value indicating whether this data-field is a key or not.
            \param isNullable An optional value indicating whether this data-field is nullable or not. */
        public DataField(string name, DataType dataTypeValue, ModifyFlags modify, UpdateType update,
                         bool isKey, bool isNullable)
            : this(name, dataTypeValue, modify, update, isKey, isNullable, 0, false, null, -1)
        {
        }

        /** \brief Convenience constructor.

            This constructor sets the specified values and sets all other values to zero or false.
            \param name The field name.
            \param dataTypeValue The data-type.
            \param modify Optional insertable and updateable flags.
            \param update Optional incrementable and decrementable flags.
            \param isKey An option value indicating whether this data-field is a key or not.
            \param isNullable An optional value indicating whether this data-field is nullable or not.
            \param maxLength An optional, system-defined max-length. */
        public DataField(string name, DataType dataTypeValue, ModifyFlags modify, UpdateType update,
                         bool isKey, bool isNullable, int maxLength)
            : this(name, dataTypeValue, modify, update, isKey, isNullable, maxLength, false, null, -1)
        {
        }

        /** \brief Convenience constructor.

            This constructor sets the specified values and sets all other values to zero or false.
            \param name The field name.
            \param dataTypeValue The data-type.
            \param modify Optional insertable and updateable flags.
            \param update Optional incrementable and decrementable flags.
            \param isKey An option value indicating whether this data-field is a key or not.
            \param isNullable An optional value indicating whether this data-field is nullable or not.
            \param maxLength An optional, system-defined max-length.
            \param isStringFixedLength An optional value for indicating whether a character-string field has a fixed-length (i.e., is not resizable). */
        public DataField(string name, DataType dataTypeValue, ModifyFlags modify, UpdateType update,
                         bool isKey, bool isNullable, int maxLength, bool isStringFixedLength)
            : this(name, dataTypeValue, modify, update, isKey, isNullable, maxLength, isStringFixedLength, null, -1)
        {
        }

        /** \brief Convenience constructor.

            This constructor sets the specified values and sets all other values to zero or false.
            \param name The field name.
            \param dataTypeValue The data-type.
            \param modify Optional insertable and updateable flags.
            \param update Optional incrementable and decrementable flags.
            \param fixedModifyStatement An optional value which indicates this is a union data field and is fixed if not
                                        null. \see IsUpdateable. */
        public DataField(string name, DataType dataTypeValue, ModifyFlags modify, UpdateType update,
                         string fixedModifyStatement)
            : this(name, dataTypeValue, modify, update, false, false, 0, false, fixedModifyStatement, -1)
        {
        }

        /** \brief Constructor. */
        public DataField(string name, DataType dataTypeValue, ModifyFlags modify, UpdateType update,
                         bool isKey, bool isNullable, int maxLength, bool isStringFixedLength,
                         string fixedModifyStatement, int referentialFieldIndex = -1)
        {
            // DataTypeValue is set through its setter so the type name is filled in as well.
            // Update and Modify also go through their setters so their string forms match.
            // Validate is not called here, so the value holder does not exist until it is.
            Name = name;
            DataTypeValue = dataTypeValue;
            Update = update;
            Modify = modify;
            IsKey = isKey;
            IsNullable = isNullable;
            IsStringFixedLength = isStringFixedLength;
            MaxLength = maxLength;
            FixedModifyStatement = fixedModifyStatement;
            ReferentialFieldIndex = referentialFieldIndex;
        }

        /** \brief Gets a set of randomization parameters from a dictionary.

            This method gets randomization parameters with names specific to current version found in the dictionary. It then returns a
            dictionary containing the randomization parameters for the current version only. If unsuccessful, it returns null.
            \param version The version value.
            \param parameters The randomization parameters dictionary to search.
            \return The versioned-randomization parameters. */
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /** \sa BaseVersionedData.Write(), BinaryFileUtility.WriteVarString, and BinaryFileUtility.WriteEoR. */
        public override void Write(BinaryWriter writer)
        {
            // The field order here must match Read exactly; the data type, modify flags and update
            // type are each written as one byte, so enum values above 255 would be cut short.
            base.Write(writer);
            writer.WriteVarString1(_name);
            writer.Write((byte) _dataType);
            writer.Write((byte) _modify);
            writer.Write((byte) _update);
            writer.Write(_isKey);
            writer.Write(_isNullable);
            writer.Write(_isOrdered);
            writer.Write(_isStringFixedLength);
            writer.Write(_maxLength);
            writer.Write(_referentialFieldIndex);
            writer.WriteVarString2(_fixedModifyStatement);
            writer.WriteEndOfRecord();
        }

        /** \sa BaseVersionedData.Read(), BinaryFileUtility.ReadVarString, and BinaryFileUtility.ReadEoR. */
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // The name is read straight into the field, bypassing the Name setter's checks. The
            // three enums are assigned through their setters so their string forms are rebuilt
            // from the stored bytes.
            reader.ReadVarString1(ref _name);
            DataTypeValue = (DataType) reader.ReadByte();
            Modify = (ModifyFlags) reader.ReadByte();
            Update = (UpdateType) reader.ReadByte();
            _isKey = reader.ReadBoolean();
            _isNullable = reader.ReadBoolean();
            _isOrdered = reader.ReadBoolean();
            _isStringFixedLength = reader.ReadBoolean();
            // The remaining plain fields are assigned directly without their setters.
            _maxLength = reader.ReadInt32();
            _referentialFieldIndex = reader.ReadInt32();
            reader.ReadVarString2(ref _fixedModifyStatement);
            reader.ReadEndOfRecord();
        }

        /** \sa IMonitorObject.GetMonitorHeader(). */
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            writer.Table().Tr();
            writer.Th("Name").Th("Data-Type").Th("Modify-Flags").Th("Update-Type").Th("Is-Key?").Th("Is-Nullable?").Th("Is-Ordered?").Th("Is-String-Fixed-Length?").Th("Max-Length")
                  .Th("Referential-Field-Index").Th("Fixed-Modify-Statement");
            writer.TrEnd();

            return writer.ToString();
        }

        /** \sa IMonitorObject.GetMonitorContent(). */
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            writer.Tr();
            // The fixed-length column shows Y or N only for String fields and is blank otherwise;
            // a max length of 0 and a referential index of -1 show as blank. Columns must stay in
            // the same order as GetMonitorHeader.
            writer.Td(_name).Td(_dataType).Td(_modify).Td(_update).Td(_isKey).Td(_isNullable).Td(_isOrdered).Td().Center(DataType.String != _dataType ? "&nbsp;" : _isStringFixedLength ? "Y" : "N").TdEnd().Td(0 == _maxLength ? "&nbsp;" : _maxLength.ToString(CultureInfo.InvariantCulture))
                  .Td(-1 == _referentialFieldIndex ? "&nbsp;" : _referentialFieldIndex.ToString(CultureInfo.InvariantCulture)).Td(_fixedModifyStatement ?? "&nbsp;");
            writer.TrEnd();

            return writer.ToString();
        }

        /** \brief Determines whether the specified field is equal to the current field.
            \param other The field to compare with the current field.
            \return true if the specified field is equal to the current field, otherwise false. */
        public bool Equals(DataField other)
        {
            // Compares the string forms of data type, modify and update rather than the enums;
            // since each setter keeps the string and enum in step, the result matches comparing
            // the enums. The live value in _data is not compared, so two fields with different
            // current values but the same definition are equal.
            bool result = base.Equals(other) &&
                          _isKey.Equals(other._isKey) &&
                          _isNullable.Equals(other._isNullable) &&
                          _isOrdered.Equals(other._isOrdered) &&
                          _isStringFixedLength.Equals(other._isStringFixedLength) &&
                          _maxLength.Equals(other._maxLength) &&
                          _dataIndex.Equals(other._dataIndex) &&
                          _referentialFieldIndex.Equals(other._referentialFieldIndex) &&
                          string.Equals(_dataTypeName, other._dataTypeName) &&
                          string.Equals(_fixedModifyStatement, other._fixedModifyStatement) &&
                          string.Equals(_modifyString, other._modifyString) &&
                          string.Equals(_name, other._name) &&
                          string.Equals(_updateString, other._updateString);
            return result;
        }

        /** \sa IRandomize.Randomize(). */
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Each value comes from the caller's parameters when present, otherwise from the
            // defaults above. Max length and referential index are drawn from 1 to 10, so every
            // randomized field has a reference and a length.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _isKey = RandomizeUtility.RandomBoolean(parameters, RandomizeIsKey);
            _isNullable = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNullable);
            _isOrdered = RandomizeUtility.RandomBoolean(parameters, RandomizeIsOrdered);
            _isStringFixedLength = RandomizeUtility.RandomBoolean(parameters, RandomizeIsStringFixedLength);
            _maxLength = RandomizeUtility.RandomInt(parameters, RandomizeMaxLength);
            // Because the referential index is never negative and a fixed-modify statement is
            // always generated, a randomized field usually fails Validate; it is meant for
            // serialization round-trip tests, not for use as a valid field.
            _referentialFieldIndex = RandomizeUtility.RandomInt(parameters, RandomizeReferentialFieldIndex);
            // Assigned through the setter so the DataType enum is derived from the randomly chosen
            // type name.
            DataTypeName = RandomizeUtility.RandomString(parameters, RandomizeDataTypeName);
            FixedModifyStatement = RandomizeUtility.RandomString(parameters, RandomizeFixedModifyStatement);
            // The modify and update draws lie in 0 to 3, matching the defined enum values, so each
            // maps to a named value and its string.
            Modify = (ModifyFlags) RandomizeUtility.RandomInt(parameters, RandomizeModify);
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);
            Update = (UpdateType) RandomizeUtility.RandomInt(parameters, RandomizeUpdate);
        }

        /** \brief Returns a string that represents the DataField object.
            \return A string that represents the DataField object. */
        public override string ToString()
        {
            return DataTypeName + " " + Name + (IsKey ? " (key)" : string.Empty) + (IsNullable ? " (null)" : string.Empty);
        }

        /** \brief Adds a bind parameter to a DB command based on the associated data.
            \param cmd The DB command.
            \sa BaseData.AddBindParameter(). */
        public void AddBindParameter(DbCommand cmd)
        {
            // Parameter names are the field name prefixed with @, so the name must match the
            // placeholder used in the command text.
            BaseData.AddBindParameter(cmd, _dataType, string.Format(CultureInfo.InvariantCulture, "@{0}", _name), _maxLength,
                                      _isStringFixedLength, _isNullable);
        }

        /** \brief Binds the value to a bind parameter (for DB interfaces).
            \param parameter The parameter. \sa BaseData.Bind() and BaseData.BindNullable(). */
        public void Bind(DbParameter parameter)
        {
            // Nullable fields use the nullable bind path, which can pass a database null;
            // non-nullable fields use the plain path.
            if (!_isNullable)
            {
                _data.Bind(parameter);
            }
            else
            {
                _data.BindNullable(parameter);
            }
        }

        /** \brief Clones the associated data.
            \sa BaseData.Clone().
            \return The cloned data. */
        public BaseData CloneData()
        {
            return (BaseData) _data.Clone();
        }

        /** \brief Gets the data from a data-record.
            \sa DataRecord and DataIndex.
            \param record The data-record. \return The data. */
        public BaseData GetDataFromRecord(DataRecord record)
        {
            // DataIndex defaults to -1 and is not set by any constructor, so it must be assigned
            // before any of the record accessors are used.
            return record[_dataIndex];
        }

        /** \brief Gets the value from a data-record as a string.
            \sa DataRecord and DataIndex.
            \param record The data-record.
            \return The string of the data. */
        public string GetStringFromRecord(DataRecord record)
        {
            return record[_dataIndex].ToString();
        }

        /** \brief Gets the value from a data-record.
            \sa DataRecord and DataIndex.
            \param record The data-record.
            \return The value of the data. */
        public object GetValueFromRecord(DataRecord record)
        {
            return record[_dataIndex].Value;
        }

        /** \brief Reads the value from the input stream.
            \param reader The reader.
            \sa BaseData.ReadBinary(). */
        public void ReadBinary(BinaryReader reader)
        {
            _data.ReadBinary(reader);
        }

        /** \brief Reads the value from a DB reader (for DB interfaces).
            \param reader The DB reader.
            \param index The data record index.
            \sa BaseData.ReadDB() and BaseData.ReadDBNullable(). */
        public void ReadDB(DbDataReader reader, int index)
        {
            // Nullable fields read through the nullable path so a database null in the column can
            // be handled.
            if (!_isNullable)
            {
                _data.ReadDB(reader, index);
            }
            else
            {
                _data.ReadDBNullable(reader, index);
            }
        }

        /** \brief Safely copies the value from the string and converts it to the appropriate data-type and performs
            the appropriate validation.
            \param text The string to read the value from.
            \sa BaseData.ReadText(). */
        public void ReadText(string text)
        {
            _data.ReadText(text);
        }

        /** \brief Writes the value to the output stream.
            \param writer The writer.
            \sa BaseData.WriteBinary(). */
        public void WriteBinary(BinaryWriter writer)
        {
            _data.WriteBinary(writer);
        }

        /** \brief Validates that the field meets the required parameters for this field-type and is internally
            consistent.
            \exception DataFieldException Thrown when the name has not been specified.
            \exception DataFieldException Thrown when the data-type has not been specified.
            \exception DataFieldException Thrown when the field is a key but also has a referential-field-index.
            \exception DataFieldException Thrown when the field has a fixed-modify-statement but also has a referential-field-index.
            \exception DataFieldException Thrown when the field is not modifyable but also has a fixed-modify-statement.
            \exception DataFieldException Thrown when the field is not modifyable but also has a referential-field-index.
            \exception DataFieldException Thrown when the field is updateable and has an update type of none.
            \exception DataFieldException Thrown when the field is non-updateable and has an update type of non-none. */
        public void Validate()
        {
            // Only null is checked here; the Name setter already applies its own non-empty and
            // alphanumeric checks when a value is assigned.
            if (_name == null)
            {
                throw new DataFieldException("A name must be specified.");
            }
            // A zero data type counts as unspecified, so the enum member with value zero can never
            // be used for a real field.
            if ((_dataTypeName == null) || (0 == _dataType))
            {
                throw new DataFieldException("A data-type must be specified.");
            }
            if (_isKey && HasReferentialFieldIndex)
            {
                throw new DataFieldException(string.Format(CultureInfo.InvariantCulture,
                                                           "The DataField '{0}' cannot be a key and also have a referential-index to another field.", _name));
            }
            if (HasFixedModifyStatement && HasReferentialFieldIndex)
            {
                throw new DataFieldException(string.Format(CultureInfo.InvariantCulture,
                                                           "The DataField '{0}' cannot have a fixed-modify-string and have a referential-index to another field.",
                                                           _name));
            }
            if (IsNotModifyable && HasFixedModifyStatement)
            {
                throw new DataFieldException(string.Format(CultureInfo.InvariantCulture,
                                                           "The DataField '{0}' cannot be non-modifyable and have a fixed-modify-string.", _name));
            }
            if (IsNotModifyable && HasReferentialFieldIndex)
            {
                throw new DataFieldException(string.Format(CultureInfo.InvariantCulture,
                                                           "The DataField '{0}' cannot be non-modifyable and have a refential-index to another field.", _name));
            }
            // IsUpdateable is false for key fields even when the Update flag is set, so a key with
            // Modify = InsertUpdate must keep Update = None.
            if (IsUpdateable && IsUpdateNone)
            {
                throw new DataFieldException(string.Format(CultureInfo.InvariantCulture,
                                                           "The DataField '{0}' cannot be update-able and have an update-type of 'None'.", _name));
            }
            // Together with the check above this keeps the rule that an update type is set exactly
            // when the field is updateable. For example, Modify = Insert with Update = Increment
            // is rejected, and so is a key field with any update type other than None.
            if (!IsUpdateable && !IsUpdateNone)
            {
                throw new DataFieldException(string.Format(CultureInfo.InvariantCulture,
                                                           "The DataField '{0}' cannot be not-update-able and have an update-type that is not 'None'.", _name));
            }
            // The value holder is created only here, so Bind, ReadDB, ReadText, ReadBinary,
            // WriteBinary and CloneData all need Validate to have run first; before that _data is
            // null. Calling Validate again replaces the holder and drops any value it held.
            _data = BaseData.CreateData(_dataType, _maxLength, _isStringFixedLength);
        }
    }
}
