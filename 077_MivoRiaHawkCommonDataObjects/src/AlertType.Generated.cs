/*
 * Maps a row of alert_type for LINQ to SQL and links it to related rows: a set of AlertSubtype
 * rows, a StringKey for each of the two nullable string key ids, and the LanguageString rows that
 * share the name's string key. The constructor prepares the association holders, which LINQ to SQL
 * fills from the database when they are read on an object attached to a DataContext. Several
 * integer columns hold flag values. ChangeLogId has no column mapping and exposes the byte key as
 * a long for IDataObject.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    
    [global::System.Data.Linq.Mapping.TableAttribute(Name="alert_type")]
    public class AlertType : MivoRia.Hawk.Common.Interfaces.DataObjects.IDataObject
	{
        private byte _Id;

        /// <summary>
        /// Holds the subtypes; it is created once in the constructor and refilled in place by the
        /// setter, so the instance LINQ to SQL tracks never changes.
        /// </summary>
        private EntitySet<AlertSubtype> _alertSubtypes;

        private string _Name;

        private System.Nullable<int> _NameStringKeyId;

        private string _Description;

        private System.Nullable<int> _DescriptionStringKeyId;

        /// <summary>
        /// A long matching BIGINT, so up to 64 flag bits fit; the other flag fields are int and
        /// INT, giving 32 bits each.
        /// </summary>
        private long _MonitorTypeBitFlags;

        private int _DisplayTestTypeBitFlags;

        private int _AlertTriggerTypeBitFlags;

        private int _NotificationLevelBitFlags;

        /// <summary>
        /// The only nullable flag field: null means no value is stored, which differs from 0, where
        /// all bits are clear.
        /// </summary>
        private System.Nullable<int> _FeatureBitFlags;

        private byte _StatusTypeId;

        private System.DateTime _CreateDate;

        private EntityRef<StringKey> _nameStringKeyRef;

        private EntityRef<StringKey> _descriptionStringKeyRef;

        private EntitySet<LanguageString> _nameLanguageStrings;

        /// <summary>
        /// Every association holder must exist before LINQ to SQL or a caller touches the
        /// properties, since the EntitySet getters return these fields directly and their setters
        /// call Assign on them.
        /// </summary>
        public AlertType()
        {
            this._alertSubtypes = new EntitySet<AlertSubtype>();
            // default gives an EntityRef with no entity assigned; EntityRef is a struct, so this
            // line only makes the starting state explicit.
            this._nameStringKeyRef = default(EntityRef<StringKey>);
            this._descriptionStringKeyRef = default(EntityRef<StringKey>);
            this._nameLanguageStrings = new EntitySet<LanguageString>();
        }

        /// <summary>
        /// Widens the byte key with no loss, e.g. Id 7 gives 7L; having no ColumnAttribute, it is
        /// never read from or written to the table.
        /// </summary>
        public long ChangeLogId => Id;

        /// <summary>
        /// A caller-assigned TINYINT key, not IsDbGenerated; the subtype association below names no
        /// ThisKey, so it uses this key as its own side of the match.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "id", Storage = "_Id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                if ((this._Id != value))
                {
                    this._Id = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Storage = "_alertSubtypes", OtherKey = "Id")]
        public EntitySet<AlertSubtype> AlertSubtypes
        {
            get
            {
                return _alertSubtypes;
            }

            set
            {
                // Assign clears this set and adds the given items, keeping the same EntitySet
                // instance rather than replacing the field.
                _alertSubtypes.Assign(value);
            }
        }

        /// <summary>
        /// Declared non-null and at most 32 non-Unicode characters, which is half the length
        /// allowed for names in alert_trigger_type; the setter checks neither rule.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "name", Storage = "_Name", DbType = "VARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                if ((this._Name != value))
                {
                    this._Name = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "name_string_key_id", Storage = "_NameStringKeyId", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public System.Nullable<int> NameStringKeyId
        {
            get
            {
                return this._NameStringKeyId;
            }
            set
            {
                if ((this._NameStringKeyId != value))
                {
                    this._NameStringKeyId = value;
                }
            }
        }

        /// <summary>
        /// Loads the StringKey whose key equals NameStringKeyId; with a null id there is nothing to
        /// match, so the getter returns null.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Storage = "_nameStringKeyRef", ThisKey = "NameStringKeyId")]
        public StringKey NameStringKey
        {
            get { return this._nameStringKeyRef.Entity; }
            // Only changes the held reference; nothing in this setter writes NameStringKeyId,
            // which is the column actually stored.
            set { this._nameStringKeyRef.Entity = value; }
        }

        /// <summary>
        /// Matches every LanguageString whose StringKeyId equals this row's NameStringKeyId, so all
        /// entries for the name's key come back as one set; no description strings are included.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Storage = "_nameLanguageStrings", ThisKey = "NameStringKeyId", OtherKey = "StringKeyId")]
        public EntitySet<LanguageString> NameLanguageString
        {
            get
            {
                return this._nameLanguageStrings;
            }
            set
            {
                this._nameLanguageStrings.Assign(value);
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "description", Storage = "_Description", DbType = "VARCHAR(512)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description
        {
            get
            {
                return this._Description;
            }
            set
            {
                if ((this._Description != value))
                {
                    this._Description = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "description_string_key_id", Storage = "_DescriptionStringKeyId", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public System.Nullable<int> DescriptionStringKeyId
        {
            get
            {
                return this._DescriptionStringKeyId;
            }
            set
            {
                if ((this._DescriptionStringKeyId != value))
                {
                    this._DescriptionStringKeyId = value;
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as NameStringKey, keyed on DescriptionStringKeyId; the
        /// description has no matching LanguageString set.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Storage = "_descriptionStringKeyRef", ThisKey = "DescriptionStringKeyId")]
        public StringKey DescriptionStringKey
        {
            get { return this._descriptionStringKeyRef.Entity; }
            set { this._descriptionStringKeyRef.Entity = value; }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "monitor_type_bit_flags", Storage = "_MonitorTypeBitFlags", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long MonitorTypeBitFlags
        {
            get
            {
                return this._MonitorTypeBitFlags;
            }
            set
            {
                if ((this._MonitorTypeBitFlags != value))
                {
                    this._MonitorTypeBitFlags = value;
                }
            }
        }

        /// <summary>
        /// The property name differs from its column, test_type_display_flags; LINQ queries use the
        /// property name, and the mapping translates it.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "test_type_display_flags", Storage = "_DisplayTestTypeBitFlags", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DisplayTestTypeBitFlags
        {
            get
            {
                return this._DisplayTestTypeBitFlags;
            }
            set
            {
                if ((this._DisplayTestTypeBitFlags != value))
                {
                    this._DisplayTestTypeBitFlags = value;
                }
            }
        }

        /// <summary>
        /// A 32-bit int; a single bit is tested by masking, e.g. flags 6 (binary 110) has bits 1
        /// and 2 set and bit 0 clear.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "alert_trigger_type_bit_flags", Storage = "_AlertTriggerTypeBitFlags", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int AlertTriggerTypeBitFlags
        {
            get
            {
                return this._AlertTriggerTypeBitFlags;
            }
            set
            {
                if ((this._AlertTriggerTypeBitFlags != value))
                {
                    this._AlertTriggerTypeBitFlags = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "notification_level_bit_flags", Storage = "_NotificationLevelBitFlags", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int NotificationLevelBitFlags
        {
            get
            {
                return this._NotificationLevelBitFlags;
            }
            set
            {
                if ((this._NotificationLevelBitFlags != value))
                {
                    this._NotificationLevelBitFlags = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "feature_bit_flags", Storage = "_FeatureBitFlags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public System.Nullable<int> FeatureBitFlags
        {
            get
            {
                return this._FeatureBitFlags;
            }
            set
            {
                if ((this._FeatureBitFlags != value))
                {
                    this._FeatureBitFlags = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "status_type_id", Storage = "_StatusTypeId", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId
        {
            get
            {
                return this._StatusTypeId;
            }
            set
            {
                if ((this._StatusTypeId != value))
                {
                    this._StatusTypeId = value;
                }
            }
        }

        /// <summary>
        /// Filled by the database on insert and read back through AutoSync.OnInsert, so a value set
        /// before insert is replaced.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "create_date", Storage = "_CreateDate", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.DateTime CreateDate
        {
            get
            {
                return this._CreateDate;
            }
            set
            {
                if ((this._CreateDate != value))
                {
                    this._CreateDate = value;
                }
            }
        }
    }
}
