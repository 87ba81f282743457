/*
 * Maps the alert_sub_type table through LINQ to SQL and links each subtype to its parent
 * AlertType. It also links each subtype to the StringKey and LanguageString rows that hold its
 * localized name and description. The associations are backed by private EntityRef and EntitySet
 * fields: the constructor prepares them, and LINQ to SQL fills them from the key columns when the
 * related objects are read. The remaining columns are plain mapped values, including bit-flag
 * masks, status, an optional order number and a creation date that the database sets.
 */
#region

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

using MivoRia.Hawk.Common.Interfaces.DataObjects;


#endregion

namespace MivoRia.Hawk.Common.DataObjects {
    [Table(Name = "alert_sub_type")]
    public class AlertSubtype : IDataObject {
		/// <summary>
		/// Backing stores for the associations below; the attributes name them through Storage, so
		/// renaming a field requires changing the attribute as well.
		/// </summary>
		private EntityRef<StringKey> _nameStringKeyRef;
		private EntityRef<StringKey> _descriptionStringKeyRef;
		private EntityRef<AlertType> _alertTypeRef;
		private EntitySet<LanguageString> _nameLanguageStrings;

		#region IDataObject Members

        public long ChangeLogId { get { return this.Id; } }

        #endregion

		#region Table relationship

		[Column(Name = "id",
					DbType = "TINYINT",
					IsPrimaryKey = true,
					UpdateCheck = UpdateCheck.WhenChanged)]
		public byte Id { get; set; }

		[Column(Name = "alert_type_id",
					DbType = "TINYINT",
					CanBeNull = false,
					UpdateCheck = UpdateCheck.WhenChanged)]
		public byte AlertTypeId { get; set; }

		/// <summary>
		/// No OtherKey is given, so LINQ to SQL matches AlertTypeId against AlertType's primary
		/// key. The getter and setter go through the EntityRef so the related object can load on
		/// first access.
		/// </summary>
		[Association(ThisKey="AlertTypeId", Storage="_alertTypeRef")]
		public AlertType AlertType {
			get { return this._alertTypeRef.Entity; }
			set { this._alertTypeRef.Entity = value; }
		}

		[Column(Name = "name",
			DbType = "VARCHAR(64)",
			CanBeNull = false,
			UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }

		[Column(Name = "name_string_key_id",
					DbType = "INT",
					UpdateCheck = UpdateCheck.WhenChanged)]
		public int? NameStringKeyId { get; set; }

		[Association(ThisKey = "NameStringKeyId", Storage = "_nameStringKeyRef")]
		public StringKey NameStringKey {
			get { return this._nameStringKeyRef.Entity; }
			set { this._nameStringKeyRef.Entity = value; }
		}

		/// <summary>
		/// One-to-many link: every LanguageString whose StringKeyId equals this row's
		/// NameStringKeyId belongs to this set.
		/// </summary>
		[Association(ThisKey = "NameStringKeyId", OtherKey = "StringKeyId", Storage="_nameLanguageStrings")]
		public EntitySet<LanguageString> NameLanguageString {
			get { return this._nameLanguageStrings; }
			// Assign replaces the contents of the existing set rather than the field itself, so
			// the EntitySet created in the constructor stays the instance that LINQ to SQL tracks.
			set { this._nameLanguageStrings.Assign(value); }
		}

		[Column(Name = "description",
					DbType = "VARCHAR(512)",
					UpdateCheck = UpdateCheck.WhenChanged)]
		public string Description { get; set; }

		[Column(Name = "description_string_key_id",
					DbType = "INT",
					UpdateCheck = UpdateCheck.WhenChanged)]
		public int? DescriptionStringKeyId { get; set; }

		[Association(ThisKey = "DescriptionStringKeyId", Storage = "_descriptionStringKeyRef")]
		public StringKey DescriptionStringKey
		{
			get { return this._descriptionStringKeyRef.Entity; }
			set { this._descriptionStringKeyRef.Entity = value; }
		}
		#endregion

        [Column(Name = "monitor_type_bit_flags",
            DbType = "BIGINT",
            CanBeNull = false,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public long MonitorTypeBitFlags { get; set; }

        [Column(Name = "test_type_display_flags",
            DbType = "INT",
            CanBeNull = false,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public int DisplayTestTypeBitFlags { get; set; }

        [Column(Name = "notification_level_bit_flags",
            DbType = "INT",
            CanBeNull = false,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public int NotificationLevelBitFlags { get; set; }

        [Column(Name = "status_type_id",
            DbType = "TINYINT",
            CanBeNull = false,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "order_number", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? OrderNumber { get; set; }

        [Column(Name = "create_date",
            DbType = "DATETIME",
            IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert,
            CanBeNull = false,
            UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }


		/// <summary>
		/// The EntityRef fields are structs that start empty. The EntitySet is a class and must be
		/// created here; otherwise NameLanguageString would return null and its setter would throw.
		/// </summary>
		public AlertSubtype()
		{
			this._alertTypeRef = default(EntityRef<AlertType>);
			this._nameStringKeyRef = default(EntityRef<StringKey>);
			this._descriptionStringKeyRef = default(EntityRef<StringKey>);
			this._nameLanguageStrings = new EntitySet<LanguageString>();
		}
	}
}
