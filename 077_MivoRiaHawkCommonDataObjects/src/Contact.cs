/*
 * Maps a contact row for LINQ to SQL. It holds personal, address and phone details, user and role
 * links, invitation and notification state, and change and create audit columns. The country,
 * state, role and dashboard each load lazily through an EntityRef keyed by a column on this row.
 * Group memberships and the two access-restriction lists are EntitySets of child rows keyed by
 * ContactId. The constructor creates those sets up front. ObjectIdReference has no mapping, so it
 * travels alongside the row without being loaded or stored.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;
using System.Security.Cryptography;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "contact")]
    public class Contact : IDataObject, IChangeAndCreateDate, ICreateDate, IContactObject
    {
        /// <summary>
        /// Holds the ContactGroupItem rows whose ContactId equals this Id. Each such row also
        /// points back here, so this is the contact side of the contact-to-group link.
        /// </summary>
        private EntitySet<ContactGroupItem> _contactGroupItems;
        private EntityRef<Country> _countryRef;
        private EntityRef<CountryState> _countryStateRef;
        private EntityRef<UserRole> _userRoleRef;
        private EntityRef<Dashboard> _dashboardRef;
        private EntitySet<ContactTestAccessRestriction> _contactTestAccessRestriction;
        private EntitySet<ContactRumAccessRestriction> _contactRumAccessRestriction;

        /// <summary>
        /// Creates the three EntitySets so their getters never return null and the setters' Assign
        /// calls have a set to fill. The EntityRefs start empty, so Country, CountryState, UserRole
        /// and Dashboard read null until they are loaded or assigned.
        /// </summary>
        public Contact()
        {
            _contactTestAccessRestriction = new EntitySet<ContactTestAccessRestriction>();
            _contactGroupItems = new EntitySet<ContactGroupItem>();
            _countryRef = default(EntityRef<Country>);
            _countryStateRef = default(EntityRef<CountryState>);
            _userRoleRef = default(EntityRef<UserRole>);
            _dashboardRef = default(EntityRef<Dashboard>);
            _contactRumAccessRestriction = new EntitySet<ContactRumAccessRestriction>();
        }

        /// <summary>
        /// The int Id widens to long, so Id 42 gives 42. It has no Column attribute, so LINQ to SQL
        /// ignores it.
        /// </summary>
        public long ChangeLogId => Id;

        /// <summary>
        /// The database assigns it on insert and AutoSync reads it back. A new Contact holds 0 here
        /// until its changes are submitted.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Association(Storage = "_contactGroupItems", OtherKey = "ContactId")]
        public EntitySet<ContactGroupItem> ContactGroupItems
        {
            get { return _contactGroupItems; }
            // Assign replaces the contents of the existing set instead of swapping in the given
            // instance, so the set LINQ to SQL tracks stays the same object.
            set { _contactGroupItems.Assign(value); }
        }

        [Association(Storage = "_contactTestAccessRestriction", OtherKey = "ContactId")]
        public EntitySet<ContactTestAccessRestriction> ContactTestAccessRestriction
        {
            get { return _contactTestAccessRestriction; }
            set { _contactTestAccessRestriction.Assign(value); }
        }

        [Association(Storage = "_contactRumAccessRestriction", OtherKey = "ContactId")]
        public EntitySet<ContactRumAccessRestriction> ContactRumAccessRestriction
        {
            get { return _contactRumAccessRestriction; }
            set { _contactRumAccessRestriction.Assign(value); }
        }

        [Column(Name = "contact_test_access_restriction_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ContactTestAccessRestrictionTypeId { get; set; }

        /// <summary>
        /// Paired with ObjectId as a type code and identifier. The type code is required, while
        /// ObjectId may be null.
        /// </summary>
        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        [Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ObjectId { get; set; }

        /// <summary>
        /// Has no Column attribute, so it is never loaded or saved. Code that fills it must keep it
        /// in step with ObjectId itself.
        /// </summary>
        public IDataObject ObjectIdReference { get; set; }

        [Column(Name = "email", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Email { get; set; }

        [Column(Name = "archived_email", DbType = "NVARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string ArchivedEmail { get; set; }

        [Column(Name = "is_idp_provisioned", DbType = "BIT", UpdateCheck = UpdateCheck.WhenChanged)]
        public bool IsIdpProvisioned { get; set; }

        [Column(Name = "verified_contact_name", DbType = "BIT", UpdateCheck = UpdateCheck.WhenChanged)]
        public bool VerifiedContactName { get; set; }

        [Column(Name = "user_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? UserId { get; set; }

        [Column(Name = "user_role_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? UserRoleId { get; set; }

        /// <summary>
        /// Loaded by matching UserRoleId. When UserRoleId is null, no role is loaded.
        /// </summary>
        [Association(Storage = "_userRoleRef", ThisKey = "UserRoleId")]
        public UserRole UserRole
        {
            get { return _userRoleRef.Entity; }
            set { _userRoleRef.Entity = value; }
        }

        /// <summary>
        /// DefaultValue is metadata for designers and serializers and does not assign the property.
        /// It starts at the CLR default of 0 until set.
        /// </summary>
        [Column(Name = "status_type_id", CanBeNull = false, DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        [DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "timezone_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? TimeZoneId { get; set; }

        [Column(Name = "language_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? LanguageId { get; set; }

        [Column(Name = "dashboard_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DashboardId { get; set; }

        [Column(Name = "smartboard_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? SmartboardId { get; set; }

        /// <summary>
        /// Only DashboardId drives this association. SmartboardId is a plain column with no
        /// navigation property.
        /// </summary>
        [Association(Storage = "_dashboardRef", ThisKey = "DashboardId")]
        public Dashboard Dashboard
        {
            get { return _dashboardRef.Entity; }
            set { _dashboardRef.Entity = value; }
        }

        [Column(Name = "invitation_expiration", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? InvitationExpiration { get; set; }

        [Column(Name = "invitation_status_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? InvitationStatusId { get; set; }

        [Column(Name = "invitation_guid", DbType = "VARCHAR(40)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string InvitationGuid { get; set; }

        /// <summary>
        /// As with StatusTypeId, the DefaultValue attribute does not assign the property, so a new
        /// Contact carries null here until it is set.
        /// </summary>
        [Column(Name = "notification_bit_flags", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        [DefaultValue((byte)1)]
        public byte? NotificationBitFlags { get; set; }

        /// <summary>
        /// Mapped as INT, so it has room for 32 flag bits, against 8 for the TINYINT notification
        /// flags.
        /// </summary>
        [Column(Name = "contact_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int ContactBitFlags { get; set; }

        [Column(Name = "sms_email", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string SmsEmail { get; set; }

        [Column(Name = "first_name", DbType = "NVARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string FirstName { get; set; }

        [Column(Name = "last_name", DbType = "NVARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string LastName { get; set; }

        [Column(Name = "middle_name", DbType = "NVARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string MiddleName { get; set; }

        [Column(Name = "company_name", DbType = "NVARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string CompanyName { get; set; }

        [Column(Name = "title", DbType = "NVARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Title { get; set; }

        [Column(Name = "address", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Address { get; set; }

        [Column(Name = "address2", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Address2 { get; set; }

        [Column(Name = "city", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string City { get; set; }

        [Column(Name = "country_state_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CountryStateId { get; set; }

        /// <summary>
        /// Stored alongside CountryStateId as a separate free-text column. Only the id drives the
        /// CountryState association, so the two can differ.
        /// </summary>
        [Column(Name = "country_state", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string CountryStateName { get; set; }

        [Association(Storage = "_countryStateRef", ThisKey = "CountryStateId")]
        public CountryState CountryState
        {
            get { return _countryStateRef.Entity; }
            set { _countryStateRef.Entity = value; }
        }

        [Column(Name = "postal_code", DbType = "VARCHAR(16)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string PostalCode { get; set; }

        /// <summary>
        /// SMALLINT maps to a nullable short. The Country association below matches on this value
        /// and loads nothing when it is null.
        /// </summary>
        [Column(Name = "country_id", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? CountryId { get; set; }

        [Association(Storage = "_countryRef", ThisKey = "CountryId")]
        public Country Country
        {
            get { return _countryRef.Entity; }
            set { _countryRef.Entity = value; }
        }

        [Column(Name = "work_phone", DbType = "VARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string WorkPhone { get; set; }

        [Column(Name = "mobile_phone", DbType = "VARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string MobilePhone { get; set; }

        [Column(Name = "home_phone", DbType = "VARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string HomePhone { get; set; }

        [Column(Name = "fax", DbType = "VARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Fax { get; set; }

        [Column(Name = "comments", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Comments { get; set; }

        /// <summary>
        /// Not database-generated yet not nullable, so callers must set it on every insert. Because
        /// it is UpdateCheck.Never, a concurrent change to this column is not detected when
        /// updating.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// Filled by the database on insert and read back afterwards, and never part of the
        /// concurrency comparison.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        [Column(Name = "page_size", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int PageSize { get; set; }

        /// <summary>
        /// Both token GUIDs are nullable and UpdateCheck.Never, so updates to them are not compared
        /// against concurrent edits.
        /// </summary>
        [Column(Name = "wpt_email_verification_guid", DbType = "UNIQUEIDENTIFIER", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public Guid? WptEmailVerificationGuid { get; set; }

        [Column(Name = "wpt_login_token_guid", DbType = "UNIQUEIDENTIFIER", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public Guid? WptLoginTokenGuid { get; set; }

        [Column(Name = "contact_rum_access_restriction_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ContactRumAccessRestrictionTypeId { get; set; }
    }
}
