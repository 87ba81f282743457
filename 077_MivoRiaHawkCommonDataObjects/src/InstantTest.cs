using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// Mapped to the instant_test table. Id, CreateDate and the generated columns are filled back
    /// from the database on insert, so they hold no real values until the insert has been
    /// submitted.
    /// </summary>
    [Table(Name = "instant_test")]
    public class InstantTest : IDataObject, ICreateDate
    {
        /// <summary>
        /// Created in the constructor and never replaced, so the InstantTestItems setter can always
        /// call Assign on it.
        /// </summary>
        private EntitySet<InstantTestItem> _instantTestItems;
        /// <summary>
        /// Left as the default struct, so the creating contact is loaded through CreateContactId
        /// and is null while that id is null.
        /// </summary>
        private EntityRef<Contact> _createContactRef;

        /// <summary>
        /// The change log key is the row Id itself, so it stays 0 until the insert has synced the
        /// generated Id back.
        /// </summary>
        public long ChangeLogId
        {
            get
            {
                return Id;
            }
        }

        /// <summary>
        /// [PK] Auto-increment. Unique ID for this data object
        /// </summary>
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        /// <summary>
        /// [FK Division] Division for this data object.
        /// </summary>
        [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DivisionId { get; set; }

        /// <summary>
        /// The url the instant test uses
        /// </summary>
        [Column(Name = "url", DbType = "NVARCHAR(2048)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Url { get; set; }

        /// <summary>
        /// [FK] The type of monitoring being used.
        /// </summary>
        [Column(Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte MonitorTypeId { get; set; }

        /// <summary>
        /// [FK InstantTestTypeDisplay]
        /// </summary>
        [Column(Name = "instant_test_type_display_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte DisplayInstantTestTypeId { get; set; }

        /// <summary>
        /// Bit flags for the instant test.
        /// </summary>
        [Column(Name = "instant_test_bit_flags", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public long? InstantTestBitFlags { get; set; }

        /// <summary>
        /// The frequency (in minutes) between instant test filmstrip captures. Null indicates that the instant test does not capture filmstrips.
        /// </summary>
        [Column(Name = "filmstrip_frequency", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? FilmstripFrequency { get; set; }

        /// <summary>
        /// [FK Status] The current status of this instant test
        /// </summary>
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// The http method used to test
        /// </summary>
        [Column(Name = "http_method_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte HttpMethodTypeId { get; set; }

        /// <summary>
        /// The request body used to test
        /// </summary>
        [Column(Name = "request_post_data", DbType = "NVARCHAR(MAX)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string RequestPostData { get; set; }

        /// <summary>
        /// The format of the request post data
        /// </summary>
        [Column(Name = "request_post_data_format_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? RequestPostDataFormatType { get; set; }

        /// <summary>
        /// [FK] The query type used to test
        /// </summary>
        [Column(Name = "dns_query_type_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DnsQueryTypeId { get; set; }

        /// <summary>
        /// The authentication method to use for pass yhrough
        /// </summary>
        [Column(Name = "authentication_method_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? AuthenticationMethodTypeId { get; set; }

        /// <summary>
        /// The authentication username to use for pass through
        /// </summary>
        [Column(Name = "authentication_username", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string AuthenticationUserName { get; set; }

        /// <summary>
        /// The ftp test flags
        /// </summary>
        [Column(Name = "ftp_test_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? FtpTestBitFlags { get; set; }

        /// <summary>
        /// The browser emulation to use if the monitor type is browser
        /// </summary>
        [Column(Name = "emulated_plus_user_agent_type_id", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? EmulatedPlusUserAgentTypeId { get; set; }

        /// <summary>
        /// The browser capture width
        /// </summary>
        [Column(Name = "width", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? Width { get; set; }

        /// <summary>
        /// The browser capture height
        /// </summary>
        [Column(Name = "height", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? Height { get; set; }

        /// <summary>
        /// [FK] The instant test items associated with this instant test.
        /// </summary>
        [Association(Storage = "_instantTestItems", OtherKey = "InstantTestId")]
        public EntitySet<InstantTestItem> InstantTestItems
        {
            // Returns the same set instance for the life of the object, so callers can add items
            // to it directly.
            get { return _instantTestItems; }
            // Assign copies the given items into the existing set rather than swapping the field,
            // which keeps the set that the mapping tracks. A null value is passed on to Assign
            // unchanged.
            set { _instantTestItems.Assign(value); }
        }

        /// <summary>
        /// The date on which this data object was created.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// [FK Contact] The contact who created this data object.
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// [FK Contact] The contact who created this data object.
        /// </summary> 
        [Association(Storage = "_createContactRef", ThisKey = "CreateContactId", IsForeignKey = true)]
        public Contact CreateContact
        {
            // Reading this can load the contact from CreateContactId; it returns null when that id
            // is null.
            get { return _createContactRef.Entity; }
            // Setting the entity goes through the reference, which keeps the association in step
            // with CreateContactId.
            set { _createContactRef.Entity = value; }
        }

        /// <summary>
        /// The date on which this data object last changed.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// [FK Property] the number of billable nodes(ssl is 2 billable nodes)
        /// + </summary>
        [Column(Name = "billable_nodes", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public byte? BillableNodes { get; set; }

        /// <summary>
        /// [FK Property] the id of the application this test is associated to
        /// + </summary>
        [Column(Name = "application_version_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ApplicationVersionTypeId { get; set; }

        /// <summary>
        /// [FK Property] the version id of the application this test is associated to
        /// + </summary>
        [Column(Name = "application_version_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ApplicationVersionId { get; set; }

        /// <summary>
        /// [FK Property] Transaction Type, will be used for determining tests available in API endpoint(BrowserScript and MultiStepML)
        /// + </summary>
        [Column(Name = "transaction_script_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ApiTransactionScriptTypeId { get; set; }

        /// <summary>
        /// Test template id to associate script to the right node
        /// </summary>
        [Column(Name = "test_template_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? TestTemplateId { get; set; }

        /// <summary>
        /// [FK ObjectType] Archetype
        /// </summary>
        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        /// <summary>
        /// Sets up the association storage before the mapper or a caller touches the properties.
        /// Without it, the InstantTestItems setter would fail on a null set.
        /// </summary>
        public InstantTest()
        {
            // An empty set means a new test starts with no items; items are added before the
            // insert is submitted.
            _instantTestItems = new EntitySet<InstantTestItem>();
            // Stays at the default reference until CreateContact is set or loaded.
            _createContactRef = default(EntityRef<Contact>);
        }
    }
}
