#pragma warning disable 1591

namespace MivoRia.Hawk.Common.DataObjects
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// Lookup row whose TINYINT key is not database generated, so the caller picks each Id, from 0
	/// to 255 since it is a byte.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="network_speed")]
	public class NetworkSpeed
	{
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="TINYINT", IsPrimaryKey=true, CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte Id
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", DbType="VARCHAR(255)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Nullable foreign key that drives both associations below; null leaves NameStringKey
		/// empty and NameLanguageString without rows.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="name_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? NameStringKeyId
		{
			get;
			set;
		}

		/// <summary>
		/// EntityRef is a struct, so default gives an empty reference with no entity; LINQ to SQL
		/// fills it through the Storage name when it materializes the row.
		/// </summary>
		private global::System.Data.Linq.EntityRef<StringKey> _nameStringKeyRef;
		
		/// <summary>
		/// With only ThisKey given, LINQ to SQL matches NameStringKeyId against the primary key of
		/// StringKey.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_nameStringKeyRef", ThisKey="NameStringKeyId")]
		public StringKey NameStringKey
		{
			get
			{
				return this._nameStringKeyRef.Entity;
			}
			// Only the held entity is replaced here; NameStringKeyId is left as it was by this
			// code.
			set
			{
				this._nameStringKeyRef.Entity = value;
			}
		}
		
		/// <summary>
		/// Holds every LanguageString whose StringKeyId equals this row's NameStringKeyId, so one
		/// string key can yield many rows.
		/// </summary>
		private global::System.Data.Linq.EntitySet<LanguageString> _nameLanguageStrings;

        [global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_nameLanguageStrings", OtherKey="StringKeyId", ThisKey="NameStringKeyId")]
		public EntitySet<LanguageString> NameLanguageString
		{
			get
			{
				return this._nameLanguageStrings;
			}
			// Assign copies the given items into the existing set instead of swapping the
			// instance, so the set the context tracks stays the one created in the constructor.
			set
			{
				this._nameLanguageStrings.Assign(value);
			}
		}

		/// <summary>
		/// Not database generated here, unlike most other create dates in this code, so the caller
		/// must set it before insert; UpdateCheck.Never keeps it out of the WHERE clause of
		/// updates.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public System.DateTime CreateDate
		{
			get;
			set;
		}

		/// <summary>
		/// The EntitySet must exist before the NameLanguageString setter runs, since Assign is
		/// called on it and a null field would throw.
		/// </summary>
		public NetworkSpeed()
		{
			this._nameStringKeyRef = default(EntityRef<StringKey>);
			this._nameLanguageStrings = new EntitySet<LanguageString>();
		}
	}
	
	/// <summary>
	/// The table name is written in square brackets, the SQL Server quoted form, while the other
	/// tables use bare names.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="[node_run_rate]")]
	public class NodeRunRate
	{
		/// <summary>
		/// Identity column: LINQ to SQL leaves it out of the INSERT and, through AutoSync.OnInsert,
		/// reads the new value back into Id after SubmitChanges, so Id is 0 on an unsaved object.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int Id
		{
			get;
			set;
		}

		/// <summary>
		/// SMALLINT maps to short, allowing values from -32768 to 32767.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_location_id", DbType="SMALLINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public short SyntheticLocationId
		{
			get;
			set;
		}

		/// <summary>
		/// NUMERIC(7,3) holds up to four digits before the point and three after, so 1234.5678 is
		/// stored as 1234.568; the double round trip can add tiny binary errors, and null means no
		/// value.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="run_rate", DbType="NUMERIC(7,3)", UpdateCheck=UpdateCheck.WhenChanged)]
		public double? RunRate
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="trend", DbType="NUMERIC(7,3)", UpdateCheck=UpdateCheck.WhenChanged)]
		public double? Trend
		{
			get;
			set;
		}
		
		/// <summary>
		/// Four independent nullable timestamps that are null until a time is stored; each is
		/// compared in update checks only when it changed.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="warning_email_sent", DbType="DATETIME", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public System.DateTime? WarningEmailSent
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="critical_email_sent", DbType="DATETIME", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public System.DateTime? CriticalEmailSent
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="ops_warning_email_sent", DbType="DATETIME", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public System.DateTime? OpsWarningEmailSent
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="ops_critical_email_sent", DbType="DATETIME", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public System.DateTime? OpsCriticalEmailSent
		{
			get;
			set;
		}
		
		public NodeRunRate()
		{
		}
	}
	
	/// <summary>
	/// Unlike NetworkSpeed, this class marks CreateDate as database generated, so the value set in
	/// code is not sent on insert.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="node_threshold_type")]
	public class NodeThresholdType
	{
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="TINYINT", IsPrimaryKey=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte Id
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", DbType="VARCHAR(32)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Name
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="name_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? NameStringKeyId
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="description", DbType="VARCHAR(255)", UpdateCheck=UpdateCheck.WhenChanged)]
		public string Description
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="description_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? DescriptionStringKeyId
		{
			get;
			set;
		}

		/// <summary>
		/// The database supplies this value on insert and AutoSync.OnInsert copies it back;
		/// UpdateCheck.Never keeps it out of concurrency checks.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", IsDbGenerated=true, CanBeNull=false, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
		public System.DateTime CreateDate
		{
			get;
			set;
		}
		
		public NodeThresholdType()
		{
		}
	}
	
	/// <summary>
	/// Table and Column are the short forms of the same mapping attributes written out in full
	/// elsewhere in this code.
	/// </summary>
	[Table(Name="notification_bit_flag")]
	public class NotificationBitFlag
	{
		[Column(Name="id", DbType="TINYINT", IsPrimaryKey=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte Id
		{
			get;
			set;
		}
		
		[Column(Name="name", DbType="VARCHAR(32)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Name
		{
			get;
			set;
		}
		
		[Column(Name="name_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? NameStringKeyId
		{
			get;
			set;
		}
		
		[Column(Name="description", DbType="VARCHAR(255)", UpdateCheck=UpdateCheck.WhenChanged)]
		public string Description
		{
			get;
			set;
		}
		
		[Column(Name="description_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? DescriptionStringKeyId
		{
			get;
			set;
		}
		
		[Column(Name="create_date", DbType="DATETIME", IsDbGenerated=true, CanBeNull=false, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
		public System.DateTime CreateDate
		{
			get;
			set;
		}
		
		public NotificationBitFlag()
		{
		}
	}
	
	/// <summary>
	/// Parent of three child tables, each linked by its NotificationGroupId column; it also carries
	/// change and create audit columns.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="notification_group")]
	public class NotificationGroup : MivoRia.Hawk.Common.Interfaces.DataObjects.IDataObject
		, MivoRia.Hawk.Common.Interfaces.DataObjects.IChangeAndCreateDate
		, MivoRia.Hawk.Common.Interfaces.DataObjects.ICreateDate
	{
		/// <summary>
		/// Widens the int Id to long for the IDataObject contract; it stays 0 until the insert
		/// assigns the identity.
		/// </summary>
		public long ChangeLogId
		{
			get
			{
				return Id;
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int Id
		{
			get;
			set;
		}
		
        private EntitySet<NotificationGroupContact> _notificationGroupContactItems;
		
		/// <summary>
		/// No ThisKey is given, so each child's NotificationGroupId is matched against this row's
		/// primary key Id.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_notificationGroupContactItems", OtherKey="NotificationGroupId")]
		public EntitySet<NotificationGroupContact> NotificationContact
		{
			get
			{
				return this._notificationGroupContactItems;
			}
			// Like the other set setters, Assign fills the constructor-made set instead of
			// replacing it.
			set
			{
				this._notificationGroupContactItems.Assign(value);
			}
		}


        private EntitySet<NotificationGroupContactGroup> _notificationGroupContactGroupItems;
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_notificationGroupContactGroupItems", OtherKey="NotificationGroupId")]
		public EntitySet<NotificationGroupContactGroup> NotificationGroupContactGroup
		{
			get
			{
				return this._notificationGroupContactGroupItems;
			}
			set
			{
				this._notificationGroupContactGroupItems.Assign(value);
			}
		}
		

		private EntitySet<NotificationGroupEmail> _notificationGroupEmailItems;
        /// <summary>
        /// Emails stored directly on the group, next to the contact and contact group links above.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_notificationGroupEmailItems", OtherKey="NotificationGroupId")]
		public EntitySet<NotificationGroupEmail> NotificationGroupEmail
		{
			get
			{
				return this._notificationGroupEmailItems;
			}
			set
			{
				this._notificationGroupEmailItems.Assign(value);
			}
		}

        /// <summary>
        /// No Column or Association attribute, so LINQ to SQL neither loads nor saves this list; it
        /// stays null until code sets it.
        /// </summary>
        public IList<Recipient> Recipients
        {
            get;
            set;
        }

        /// <summary>
        /// NVARCHAR stores Unicode text, unlike the VARCHAR name columns of the lookup tables; the
        /// limit is 255 characters.
        /// </summary>
        [Column(Name="subject", DbType="NVARCHAR(255)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Subject
		{
			get;
			set;
		}
		
		/// <summary>
		/// A non-null INT, so a value must always be given; 0 is a valid stored value and at most
		/// 32 bits fit.
		/// </summary>
		[Column(Name="notification_level_bit_flags", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int NotificationLevelBitFlags
		{
			get;
			set;
		}
		
		/// <summary>
		/// Not database generated, so the caller sets it on every write; an unset DateTime lies
		/// below the smallest value SQL Server DATETIME accepts and the submit would fail.
		/// </summary>
		[Column(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public System.DateTime ChangeDate
		{
			get;
			set;
		}

		/// <summary>
		/// Null when no contact is recorded for the change; UpdateCheck.Never keeps it out of
		/// concurrency checks.
		/// </summary>
		[Column(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public int? ChangeContactId
		{
			get;
			set;
		}
		
		[Column(Name="create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
		public System.DateTime CreateDate
		{
			get;
			set;
		}

		[Column(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public int? CreateContactId
		{
			get;
			set;
		}
		
		/// <summary>
		/// All three sets must exist before any setter or query touches them, since the setters
		/// call Assign on these fields.
		/// </summary>
		public NotificationGroup()
		{
			this._notificationGroupContactItems = new EntitySet<NotificationGroupContact>();
			this._notificationGroupContactGroupItems = new EntitySet<NotificationGroupContactGroup>();
			this._notificationGroupEmailItems = new EntitySet<NotificationGroupEmail>();
		}
	}
	
	/// <summary>
	/// One row links a single contact to a notification group; duplicates are not prevented by this
	/// class.
	/// </summary>
	[Table(Name="notification_group_contact")]
	public class NotificationGroupContact
		: MivoRia.Hawk.Common.Interfaces.DataObjects.ICreateDate
	{
		[Column(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int Id
		{
			get;
			set;
		}
		
		[Column(Name="notification_group_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int NotificationGroupId
		{
			get;
			set;
		}
		
		[Column(Name="contact_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int ContactId
		{
			get;
			set;
		}
		
		private EntityRef<Contact> _contactRef;
		
		/// <summary>
		/// Resolves ContactId against the primary key of Contact; setting Contact does not rewrite
		/// ContactId in this code.
		/// </summary>
		[Association(Storage="_contactRef", ThisKey="ContactId")]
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
		/// Filled by the database on insert and read back through AutoSync.OnInsert.
		/// </summary>
		[Column(Name="create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
		public System.DateTime CreateDate
		{
			get;
			set;
		}
		
		[Column(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public int? CreateContactId
		{
			get;
			set;
		}
		
		public NotificationGroupContact()
		{
			this._contactRef = default(EntityRef<Contact>);
		}
	}
	
	/// <summary>
	/// Links a contact group to a notification group, and through ContactGroupItems reaches that
	/// group's member rows.
	/// </summary>
	[Table(Name="notification_group_contact_group")]
	public class NotificationGroupContactGroup
		: MivoRia.Hawk.Common.Interfaces.DataObjects.ICreateDate
	{
		[Column(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int Id
		{
			get;
			set;
		}
		
		[Column(Name="notification_group_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int NotificationGroupId
		{
			get;
			set;
		}
		
		[Column(Name="contact_group_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int ContactGroupId
		{
			get;
			set;
		}

        private EntitySet<ContactGroupItem> _contactGroupItems;

        /// <summary>
        /// Both keys are ContactGroupId, so the set holds every ContactGroupItem sharing this row's
        /// contact group id, not rows keyed by this link's own Id.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_contactGroupItems", OtherKey="ContactGroupId", ThisKey="ContactGroupId")]
		public EntitySet<ContactGroupItem> ContactGroupItems
		{
			get
			{
				return this._contactGroupItems;
			}
			set
			{
				this._contactGroupItems.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
		public System.DateTime CreateDate
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public int? CreateContactId
		{
			get;
			set;
		}

		
		/// <summary>
		/// Created up front because the ContactGroupItems setter calls Assign on this field.
		/// </summary>
		public NotificationGroupContactGroup()
		{
            _contactGroupItems = new EntitySet<ContactGroupItem>();
		}
	}
	
	/// <summary>
	/// Stores a free email address for a notification group, up to 255 Unicode characters.
	/// </summary>
	[Table(Name="notification_group_email")]
	public class NotificationGroupEmail
		 : MivoRia.Hawk.Common.Interfaces.DataObjects.ICreateDate
	{
		[Column(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int Id
		{
			get;
			set;
		}
		
		[Column(Name="notification_group_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int NotificationGroupId
		{
			get;
			set;
		}
		
		[Column(Name="email", DbType="NVARCHAR(255)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Email
		{
			get;
			set;
		}
		
		[Column(Name="create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
		public System.DateTime CreateDate
		{
			get;
			set;
		}

		[Column(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public int? CreateContactId
		{
			get;
			set;
		}
		
		public NotificationGroupEmail()
		{
		}
	}
	
	/// <summary>
	/// Lookup row with a caller-chosen TINYINT key, plus optional description text and string key
	/// ids.
	/// </summary>
	[Table(Name="notification_type")]
	public class NotificationType
	{
		[Column(Name="id", DbType="TINYINT", IsPrimaryKey=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte Id
		{
			get;
			set;
		}
		
		[Column(Name="name", DbType="VARCHAR(32)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Name
		{
			get;
			set;
		}
		
		[Column(Name="name_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? NameStringKeyId
		{
			get;
			set;
		}
		
		[Column(Name="description", DbType="VARCHAR(255)", UpdateCheck=UpdateCheck.WhenChanged)]
		public string Description
		{
			get;
			set;
		}
		
		[Column(Name="description_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? DescriptionStringKeyId
		{
			get;
			set;
		}
		
		[Column(Name="create_date", DbType="DATETIME", IsDbGenerated=true, CanBeNull=false, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
		public System.DateTime CreateDate
		{
			get;
			set;
		}
		
		public NotificationType()
		{
		}
	}
	
	/// <summary>
	/// Implements IDataObject without the audit interfaces, because only a create date is mapped.
	/// </summary>
	[Table(Name="object_type")]
	public class ObjectType : MivoRia.Hawk.Common.Interfaces.DataObjects.IDataObject
	{
		/// <summary>
		/// Widens the byte Id to long; values fit from 0 to 255.
		/// </summary>
		public long ChangeLogId
		{
			get
			{
				return Id;
			}
		}
		
		[Column(Name="id", DbType="TINYINT", IsPrimaryKey=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte Id
		{
			get;
			set;
		}
		
		[Column(Name="name", DbType="VARCHAR(64)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Name
		{
			get;
			set;
		}
		
		[Column(Name="name_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? NameStringKeyId
		{
			get;
			set;
		}
		
		[Column(Name="description", DbType="VARCHAR(255)", UpdateCheck=UpdateCheck.WhenChanged)]
		public string Description
		{
			get;
			set;
		}
		
		[Column(Name="description_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? DescriptionStringKeyId
		{
			get;
			set;
		}

		[Column(Name="create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
		public System.DateTime CreateDate
		{
			get;
			set;
		}

		public ObjectType()
		{
		}
	}
	
	/// <summary>
	/// License row per business license contract, counting quantities and agents, with change and
	/// create audit columns.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="onprem_contract_license")]
	public class OnPremContractLicense
		: MivoRia.Hawk.Common.Interfaces.DataObjects.IDataObject
        , MivoRia.Hawk.Common.Interfaces.DataObjects.IChangeAndCreateDate
        , MivoRia.Hawk.Common.Interfaces.DataObjects.ICreateDate
	{
		public long ChangeLogId
		{
			get
			{
				return Id;
			}
		}
		
		/// <summary>
		/// Identity key, so ChangeLogId below is 0 before the first insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int Id
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="business_license_contract_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int BusinessLicenseContractId
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="package_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public long PackageId
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="onprem_agent_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte OnPremAgentTypeId
		{
			get;
			set;
		}

		/// <summary>
		/// The three counts are SMALLINT, so each fits from -32768 to 32767; this class does not
		/// tie them to one another.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="available_quantity", DbType="SMALLINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public short AvailableQuantity
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="licensed_quantity", DbType="SMALLINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public short LicensedQuantity
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="active_agents", DbType="SMALLINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public short ActiveAgents
		{
			get;
			set;
		}

		/// <summary>
		/// DECIMAL(8,2) keeps two decimals and up to six digits before the point, so 12.345 becomes
		/// 12.35 once stored; the value is then read back as a double.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="price_per_unit", DbType="DECIMAL(8,2)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public double PricePerUnit
		{
			get;
			set;
		}
		
		/// <summary>
		/// Set by the caller on each write, as with the other change dates in this code.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public System.DateTime ChangeDate
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public int? ChangeContactId
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
		public System.DateTime CreateDate
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public int? CreateContactId
		{
			get;
			set;
		}
		
		public OnPremContractLicense()
		{
		}
	}

	/// <summary>
	/// Lookup row with a caller-chosen TINYINT key and no description columns.
	/// </summary>
	[Table(Name="operating_system_type")]
	public class OperatingSystemType
	{
		[Column(Name="id", DbType="TINYINT", IsPrimaryKey=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte Id
		{
			get;
			set;
		}
		
		[Column(Name="name", DbType="VARCHAR(64)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Name
		{
			get;
			set;
		}
		
		[Column(Name="name_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? NameStringKeyId
		{
			get;
			set;
		}

		[Column(Name="create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
		public System.DateTime CreateDate
		{
			get;
			set;
		}

		public OperatingSystemType()
		{
		}
	}

	/// <summary>
	/// Lookup row that pairs a name and description with a short operator text.
	/// </summary>
	[Table(Name="operator_type")]
	public class OperatorType
	{
		[Column(Name="id", DbType="TINYINT", IsPrimaryKey=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte Id
		{
			get;
			set;
		}
		
		[Column(Name="name", DbType="VARCHAR(32)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Name
		{
			get;
			set;
		}
		
		[Column(Name="name_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? NameStringKeyId
		{
			get;
			set;
		}
		
		[Column(Name="description", DbType="VARCHAR(255)", UpdateCheck=UpdateCheck.WhenChanged)]
		public string Description
		{
			get;
			set;
		}
		
		[Column(Name="description_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? DescriptionStringKeyId
		{
			get;
			set;
		}
		
		/// <summary>
		/// At most three characters and never null.
		/// </summary>
		[Column(Name="operator", DbType="VARCHAR(3)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Operator
		{
			get;
			set;
		}
		
		[Column(Name="create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
		public System.DateTime CreateDate
		{
			get;
			set;
		}

		public OperatorType()
		{
		}
	}
	
	/// <summary>
	/// Its identity key is database generated while its create date is not, so the caller must set
	/// CreateDate before insert.
	/// </summary>
	[Table(Name="organization_global")]
	public class OrganizationGlobal
	{
		[Column(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, CanBeNull=false)]
		public int Id
		{
			get;
			set;
		}
		
		[Column(Name="name", DbType="NVARCHAR(255)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Name
		{
			get;
			set;
		}
		
		/// <summary>
		/// No IsDbGenerated flag, so the value set in code is sent as is; UpdateCheck.Never keeps
		/// it out of update checks.
		/// </summary>
		[Column(Name="create_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public System.DateTime CreateDate
		{
			get;
			set;
		}

		public OrganizationGlobal()
		{
		}
	}
}
#pragma warning restore 1591
