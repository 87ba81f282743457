/*
 * LINQ to SQL mappings for a notification group, its three child tables and a lookup table of
 * notification types. NotificationGroup is the parent. Each child row carries a
 * NotificationGroupId that is matched against the group's Id, and the group exposes each kind of
 * child as an EntitySet that the DataContext fills. A group reaches its recipients three ways:
 * single contacts, whole contact groups (followed on to their ContactGroupItem rows) and bare
 * email addresses. Ids and create dates are set by the database and copied back into the objects
 * after insert.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Data.Linq;
	using System.Data.Linq.Mapping;

	using MivoRia.Hawk.Common.Interfaces.DataObjects;

	#endregion

	#region NotificationGroupContact

	[Table(Name = "notification_group_contact")]
	public class NotificationGroupContact : ICreateDate
	{
		#region Auto-generated Properties

		/// <summary>
		/// The database assigns the key, and AutoSync.OnInsert writes it back into Id after
		/// SubmitChanges, so a new object keeps the int default of 0 until then.
		/// </summary>
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		[Column(Name = "notification_group_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int NotificationGroupId { get; set; }

		[Column(Name = "contact_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int ContactId { get; set; }

		/// <summary>
		/// Backing store for the Contact reference. The Storage string in the Association below
		/// must match this field name exactly, so renaming the field breaks the mapping.
		/// </summary>
		private EntityRef<Contact> _contactRef;
		/// <summary>
		/// No OtherKey is given, so ContactId is matched against Contact's primary key.
		/// </summary>
		[Association(Storage = "_contactRef", ThisKey = "ContactId")]
		public Contact Contact
		{
			get
			{
				return this._contactRef.Entity;
			}

			set
			{
				this._contactRef.Entity = value;
			}
		}

		/// <summary>
		/// Filled by the database on insert and read back into the object. UpdateCheck.Never keeps
		/// it out of the optimistic concurrency check on updates.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		/// <summary>
		/// Nullable, so a row may have no creating contact. It is also left out of concurrency
		/// checks.
		/// </summary>
		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }

		#endregion
	}

	#endregion

	#region NotificationGroupContactGroup

	[Table(Name = "notification_group_contact_group")]
	public class NotificationGroupContactGroup : ICreateDate
	{
		#region Auto-generated Properties

		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		[Column(Name = "notification_group_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int NotificationGroupId { get; set; }

		[Column(Name = "contact_group_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int ContactGroupId { get; set; }

		private EntitySet<ContactGroupItem> _contactGroupItems;
		/// <summary>
		/// Both keys are ContactGroupId, so this loads every ContactGroupItem that shares this
		/// row's ContactGroupId, not rows that point back at this object. For example,
		/// ContactGroupId 12 loads all items with ContactGroupId 12.
		/// </summary>
		[Association(Storage = "_contactGroupItems", ThisKey = "ContactGroupId", OtherKey = "ContactGroupId")]
		public EntitySet<ContactGroupItem> ContactGroupItems
		{
			get
			{
				return this._contactGroupItems;
			}

			set
			{
				// Assign replaces the set's contents but keeps the same EntitySet instance, which
				// the DataContext tracks through the storage field.
				this._contactGroupItems.Assign(value);
			}
		}

		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }

		#endregion

		#region Constructor

		public NotificationGroupContactGroup()
		{
			// The set has to exist before the setter runs, because the setter calls Assign on this
			// field.
			this._contactGroupItems = new EntitySet<ContactGroupItem>();
		}

		#endregion

	}

	#endregion

	#region NotificationGroupEmail

	[Table(Name = "notification_group_email")]
	public class NotificationGroupEmail : ICreateDate
	{
		#region Auto-generated Properties

		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		[Column(Name = "notification_group_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int NotificationGroupId { get; set; }

		/// <summary>
		/// NVARCHAR, so Unicode addresses of up to 255 characters fit. Null is rejected.
		/// </summary>
		[Column(Name = "email", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Email { get; set; }

		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }

		#endregion
	}

	#endregion

	#region NotificationGroup

	[Table(Name = "notification_group")]
	public class NotificationGroup : IDataObject, IChangeAndCreateDate
	{
		#region Auto-generated Properties

		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		/// <summary>
		/// ThisKey is omitted, so the group's Id is matched against
		/// NotificationGroupContact.NotificationGroupId. The other two associations work the same
		/// way.
		/// </summary>
		[Association(Storage = "_notificationGroupContactItems", OtherKey = "NotificationGroupId")]
		public EntitySet<NotificationGroupContact> NotificationContact
		{
			get { return this._notificationGroupContactItems; }
			set { this._notificationGroupContactItems.Assign(value); }
		}

		[Association(Storage = "_notificationGroupContactGroupItems", OtherKey = "NotificationGroupId")]
		public EntitySet<NotificationGroupContactGroup> NotificationGroupContactGroup
		{
			get { return this._notificationGroupContactGroupItems; }
			set { this._notificationGroupContactGroupItems.Assign(value); }
		}

		[Association(Storage = "_notificationGroupEmailItems", OtherKey = "NotificationGroupId")]
		public EntitySet<NotificationGroupEmail> NotificationGroupEmail
		{
			get { return this._notificationGroupEmailItems; }
			set { this._notificationGroupEmailItems.Assign(value); }
		}

		/// <summary>
		/// This property has no Column or Association attribute, so LINQ to SQL neither loads nor
		/// saves it. It stays null unless code sets it.
		/// </summary>
		public IList<Recipient> Recipients { get; set; }

		[Column(Name = "subject", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Subject { get; set; }

		/// <summary>
		/// Holds OR-ed flag values in a 32-bit int. For example, flags 1 and 4 together are stored
		/// as 5.
		/// </summary>
		[Column(Name = "notification_level_bit_flags", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int NotificationLevelBitFlags { get; set; }

		/// <summary>
		/// Neither database-generated nor nullable, so callers must set it before submitting. The
		/// DateTime default, year 1, falls below the SQL DATETIME minimum of 1753.
		/// </summary>
		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId { get; set; }

		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }

		#endregion

		#region Constructor

		/// <summary>
		/// Creates all three sets up front, because the association setters call Assign on these
		/// fields.
		/// </summary>
		public NotificationGroup()
		{
			this._notificationGroupContactItems = new EntitySet<NotificationGroupContact>();
			this._notificationGroupContactGroupItems = new EntitySet<NotificationGroupContactGroup>();
			this._notificationGroupEmailItems = new EntitySet<NotificationGroupEmail>();
		}

		#endregion

		#region Private Properties

		/// <summary>
		/// These names appear in the Storage arguments of the associations above, and the two must
		/// stay in step.
		/// </summary>
		private EntitySet<NotificationGroupContact> _notificationGroupContactItems;
		private EntitySet<NotificationGroupContactGroup> _notificationGroupContactGroupItems;
		private EntitySet<NotificationGroupEmail> _notificationGroupEmailItems;

		#endregion

		#region IDataObject Implementation

		/// <summary>
		/// Widens the int Id to long, so Id 42 gives 42.
		/// </summary>
		public long ChangeLogId
		{
			get { return this.Id; }
		}

		#endregion
	}

	#endregion

	#region NotificationType

	[Table(Name = "notification_type")]
	public class NotificationType
	{
		#region Auto-generated Properties

		/// <summary>
		/// Not database-generated, so whoever inserts the row supplies its id, in the range 0 to
		/// 255.
		/// </summary>
		[Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte Id { get; set; }

		[Column(Name = "name", DbType = "VARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }

		/// <summary>
		/// Optional, and may be null.
		/// </summary>
		[Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? NameStringKeyId { get; set; }

		[Column(Name = "description", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string Description { get; set; }

		[Column(Name = "description_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? DescriptionStringKeyId { get; set; }

		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		#endregion
	}

	#endregion
}
