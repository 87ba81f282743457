/*
 * Maps the alert_type table through LINQ to SQL and implements IDataObject, using the primary key
 * as the change-log id. Besides scalar columns for names, descriptions, several bit-flag fields
 * and a status, it declares associations. These are a set of AlertSubtype rows, StringKey
 * references for the name and description, and the LanguageString rows that share the name's
 * string key. Each association keeps its own private storage field named in its Association
 * attribute, and LINQ to SQL fills and tracks these fields.
 */
using System;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{

    [Table( Name = "alert_type" )]
	public class AlertType : IDataObject
	{
        /// <summary>
        /// Satisfies IDataObject by reusing the byte primary key widened to long.
        /// </summary>
        public long ChangeLogId
		{
            get { return Id; }
		}

		[Column( Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged )]
		public byte Id
		{ 
            get; 
            set; 
        }
		
		/// <summary>
		/// The set is created at construction so the property never returns null, and it is the
		/// storage field named in the Association attribute below.
		/// </summary>
		EntitySet<AlertSubtype> _alertSubtypes = new EntitySet<AlertSubtype>();
		/// <summary>
		/// With no ThisKey, the association uses this type's primary key, Id, and matches it
		/// against AlertSubtype.Id.
		/// </summary>
		[Association( Storage = "_alertSubtypes", OtherKey = "Id" )]
		public EntitySet<AlertSubtype> AlertSubtypes
		{
			get
			{
				return _alertSubtypes;
			}
			
			set
			{
                // Assign replaces the contents of the existing tracked set rather than swapping
                // the instance, so the storage field stays the one LINQ to SQL manages.
                _alertSubtypes.Assign( value );
			}
		}

		[Column( Name = "name", DbType = "VARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name
		{ 
            get; 
            set; 
        }

		[Column( Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
		public int? NameStringKeyId
		{ 
            get; 
            set; 
        }

		/// <summary>
		/// A default EntityRef holds no entity until one is assigned or loaded through
		/// NameStringKeyId.
		/// </summary>
		EntityRef<StringKey> _nameStringKeyRef = default( EntityRef<StringKey> );
		/// <summary>
		/// With no OtherKey, NameStringKeyId is matched against StringKey's primary key; a null
		/// NameStringKeyId leaves the reference empty.
		/// </summary>
		[Association( Storage = "_nameStringKeyRef", ThisKey = "NameStringKeyId" )]
		public StringKey NameStringKey
		{
			get
			{
				return _nameStringKeyRef.Entity;
			}
			
			set
			{
				_nameStringKeyRef.Entity = value;
			}
		}

		EntitySet<LanguageString> _nameLanguageStrings = new EntitySet<LanguageString>();
		/// <summary>
		/// Collects every LanguageString whose StringKeyId equals this row's NameStringKeyId, which
		/// means one name can have several language rows.
		/// </summary>
		[Association( Storage = "_nameLanguageStrings", ThisKey = "NameStringKeyId", OtherKey = "StringKeyId" )]
		public EntitySet<LanguageString> NameLanguageString
		{
			get
			{
				return _nameLanguageStrings;
			}
			
			set
			{
                // As with AlertSubtypes, Assign copies the given items into the existing tracked
                // set.
                _nameLanguageStrings.Assign( value );
			}
		}

		[Column( Name = "description", DbType = "VARCHAR(512)", UpdateCheck = UpdateCheck.WhenChanged )]
		public string Description
		{ 
            get; 
            set; 
        }

		[Column( Name = "description_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
		public int? DescriptionStringKeyId
		{ 
            get; 
            set; 
        }

		EntityRef<StringKey> _descriptionStringKeyRef = default( EntityRef<StringKey> );
		/// <summary>
		/// Loaded through DescriptionStringKeyId against StringKey's primary key, and empty when
		/// that id is null.
		/// </summary>
		[Association( Storage = "_descriptionStringKeyRef", ThisKey = "DescriptionStringKeyId" )]
		public StringKey DescriptionStringKey
		{
			get
			{
				return _descriptionStringKeyRef.Entity;
			}
			
			set
			{
				_descriptionStringKeyRef.Entity = value;
			}
		}

		/// <summary>
		/// The four required flag columns are not nullable, so a row must supply each of them,
		/// while FeatureBitFlags below may be null.
		/// </summary>
		[Column( Name = "monitor_type_bit_flags", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
		public long MonitorTypeBitFlags
		{ 
            get; 
            set; 
        }
        
        [Column( Name = "test_type_display_flags", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
		public int DisplayTestTypeBitFlags
		{ 
            get; 
            set; 
        }
        
        [Column( Name = "alert_trigger_type_bit_flags", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
		public int AlertTriggerTypeBitFlags
		{ 
            get; 
            set; 
        }

        [Column(Name = "notification_level_bit_flags", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int NotificationLevelBitFlags
		{ 
            get; 
            set; 
        }

        [Column(Name = "feature_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
        public int? FeatureBitFlags
        {
            get;
            set;
        }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId
        {
            get;
            set;
        }

        /// <summary>
        /// The database fills this value, it is read back after an insert, and it is never part of
        /// an update's conflict check.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate
        {
            get;
            set;
        }
    }

}
