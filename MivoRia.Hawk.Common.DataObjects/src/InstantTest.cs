/*
 * Maps each instant_test row for LINQ to SQL and exposes it through IDataObject and ICreateDate,
 * with ChangeLogId returning the generated Id. InstantTestItems lazily holds the child rows keyed
 * back to this test, and CreateContact resolves the creating Contact from CreateContactId. Most
 * columns are small numeric type ids and flag fields. Only the key and create_date come from the
 * database, and both are read back after insert.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "instant_test")]
    public class InstantTest : IDataObject, ICreateDate
    {
        /// <summary>
        /// One instance for the object's lifetime; the InstantTestItems setter copies into it with
        /// Assign, so tracking and deferred loading stay attached.
        /// </summary>
        private EntitySet<InstantTestItem> _instantTestItems = new EntitySet<InstantTestItem>();
        /// <summary>
        /// Empty struct until the contact is loaded or assigned; with a null CreateContactId no
        /// Contact is linked.
        /// </summary>
        private EntityRef<Contact> _createContactRef = default(EntityRef<Contact>);

        /// <summary>
        /// Returns Id, which stays 0 until the row is inserted and AutoSync.OnInsert copies the
        /// BIGINT key back.
        /// </summary>
        public long ChangeLogId
        {
            get { return Id; }
        }

        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public Int64 Id { get; set; }

        [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 DivisionId { get; set; }

        [Column(Name = "url", DbType = "NVARCHAR(2048)", UpdateCheck = UpdateCheck.WhenChanged)]
        public String Url { get; set; }

        [Column(Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte MonitorTypeId { get; set; }

        /// <summary>
        /// The property reverses the word order of its column instant_test_type_display_id; LINQ
        /// queries use the property name, SQL the column name.
        /// </summary>
        [Column(Name = "instant_test_type_display_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte DisplayInstantTestTypeId { get; set; }

        /// <summary>
        /// Nullable, so null (no value stored) stays distinct from 0 (a value stored with no bits
        /// set).
        /// </summary>
        [Column(Name = "instant_test_bit_flags", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64? InstantTestBitFlags { get; set; }

        /// <summary>
        /// Like Width and Height below, this is a nullable SMALLINT, so stored values are limited
        /// to -32768 through 32767.
        /// </summary>
        [Column(Name = "filmstrip_frequency", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int16? FilmstripFrequency { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte StatusTypeId { get; set; }

        [Column(Name = "http_method_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte HttpMethodTypeId { get; set; }

        [Column(Name = "request_post_data", DbType = "NVARCHAR(MAX)", UpdateCheck = UpdateCheck.WhenChanged)]
        public String RequestPostData { get; set; }

        /// <summary>
        /// The property drops the Id suffix its column has: code uses RequestPostDataFormatType
        /// while SQL sees request_post_data_format_type_id.
        /// </summary>
        [Column(Name = "request_post_data_format_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte? RequestPostDataFormatType { get; set; }

        [Column(Name = "dns_query_type_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? DnsQueryTypeId { get; set; }

        [Column(Name = "authentication_method_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte? AuthenticationMethodTypeId { get; set; }

        [Column(Name = "authentication_username", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged)]
        public String AuthenticationUserName { get; set; }

        [Column(Name = "ftp_test_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? FtpTestBitFlags { get; set; }

        [Column(Name = "emulated_plus_user_agent_type_id", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int16? EmulatedPlusUserAgentTypeId { get; set; }

        [Column(Name = "width", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int16? Width { get; set; }

        [Column(Name = "height", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int16? Height { get; set; }

        /// <summary>
        /// OtherKey joins this test's Id to InstantTestItem.InstantTestId.
        /// </summary>
        [Association(Storage = "_instantTestItems", OtherKey = "InstantTestId")]
        public EntitySet<InstantTestItem> InstantTestItems
        {
            get { return _instantTestItems; }
            // Assign swaps in the given items but keeps this EntitySet rather than replacing it.
            set { _instantTestItems.Assign(value); }
        }

        /// <summary>
        /// Omitted from the INSERT because it is database generated; AutoSync.OnInsert then reads
        /// the stored value back, so a value set beforehand is overwritten.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId { get; set; }

        /// <summary>
        /// IsForeignKey marks this side as holding the key; with no OtherKey, CreateContactId is
        /// matched to the primary key of Contact.
        /// </summary>
        [Association(Storage = "_createContactRef", ThisKey = "CreateContactId", IsForeignKey = true)]
        public Contact CreateContact
        {
            get { return this._createContactRef.Entity; }
            set { this._createContactRef.Entity = value; }
        }

        /// <summary>
        /// Unlike in Incident, ChangeDate here is compared for concurrency when changed. It is not
        /// generated, so it must be set before insert for the DATETIME column to accept it.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// UpdateCheck.Never keeps BillableNodes out of concurrency checks, so another writer
        /// changing it never raises a conflict on update.
        /// </summary>
        [Column(Name = "billable_nodes", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public Byte? BillableNodes { get; set; }

        [Column(Name = "application_version_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte? ApplicationVersionTypeId { get; set; }

        [Column(Name = "application_version_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? ApplicationVersionId { get; set; }

        /// <summary>
        /// The property name ApiTransactionScriptTypeId maps to the column
        /// transaction_script_type_id.
        /// </summary>
        [Column(Name = "transaction_script_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte? ApiTransactionScriptTypeId { get; set; }

        [Column(Name = "test_template_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? TestTemplateId { get; set; }

        /// <summary>
        /// Non-nullable TINYINT, so a new object sends 0 unless this is set.
        /// </summary>
        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte ObjectTypeId { get; set; }
    }
}
