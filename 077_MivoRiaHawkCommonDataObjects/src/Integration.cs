using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// Mapped to the integration table, a link to an outside alerting service. Name is required,
    /// limited to VARCHAR(32) and cannot be null, while the optional credentials and URL may be
    /// null.
    /// </summary>
    [Table(Name="integration")]
    public class Integration : IDataObject
    {
        /// <summary>
        /// Widens the int Id to long for the change log. The value is 0 until the insert syncs the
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
        /// [PK] Auto-increment as data object.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// [FK Division] Division for this data object.
        /// </summary>
        [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DivisionId { get; set; }

        /// <summary>
        /// [FK IntegrationType] 
        /// </summary>
        [Column(Name = "integration_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte IntegrationTypeId { get; set; }

        /// <summary>
        /// The URL to the integration's API.
        /// </summary>
        [Column(Name = "url", DbType = "NVARCHAR(2048)", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Url { get; set; }

        /// <summary>
        /// The API username or pagerduty service key.
        /// </summary>
        [Column(Name = "name", DbType = "VARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        /// <summary>
        /// The account name of the integration.
        /// </summary>
        [Column(Name = "account_name", DbType = "VARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string AccountName { get; set; }

        /// <summary>
        /// [FK Status] The status id.
        /// </summary>
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// The webhook to the application.
        /// </summary>
        [Column(Name = "default_application", DbType = "VARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string DefaultApplication { get; set; }

        /// <summary>
        /// The API username or pagerduty service key.
        /// </summary>
        [Column(Name = "username", DbType = "VARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string username { get; set; }

        /// <summary>
        /// The API token or pagerduty view key.
        /// </summary>
        [Column(Name = "password", DbType = "VARCHAR(128)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Password { get; set; }

        /// <summary>
        /// The date on which this data object last changed.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// [FK Contact] The contact that last changed this data object.
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// The date on which this data object was created.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// [FK Contact] The contact that created this data object.
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
