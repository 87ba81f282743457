/*
 * Maps one row of the push_api_endpoint table through LINQ to SQL attributes: an endpoint owned by
 * a division, with a URL, endpoint, format, protocol and HTTP method types, an optional template,
 * authentication settings, alert settings, bit flags and change and create audit fields. Columns
 * marked UpdateCheck.WhenChanged take part in the optimistic concurrency check only when their
 * value changed, while both dates use UpdateCheck.Never and are never compared. Besides
 * IDataObject the class implements the two date interfaces, so shared code can handle it through
 * those contracts.
 */
#region Using Directives

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "push_api_endpoint")]
    public class PushApiEndpoint : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Not a mapped column; it returns the int primary key widened to long, so it reads 0 until
        /// the row has been inserted and the generated id synced back.
        /// </summary>
        public long ChangeLogId => Id;

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DivisionId { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "endpoint_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? EndpointTypeId { get; set; }

        [Column(Name = "format_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? FormatTypeId { get; set; }

        [Column(Name = "template_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? TemplateId { get; set; }

        /// <summary>
        /// Nullable, so a null flags column and a value of 0 stay distinct on the object.
        /// </summary>
        [Column(Name = "push_api_endpoint_bit_flags", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? PushApiEndpointBitFlags { get; set; }

        [Column(Name = "name", DbType = "VARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "url", DbType = "NVARCHAR(1024)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Url { get; set; }

        /// <summary>
        /// A non-nullable byte, so the stored attempt count ranges from 0 to 255 and a new object
        /// starts at 0 unless set.
        /// </summary>
        [Column(Name = "api_post_url_alerts_num_of_attempts_before_alert", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ApiPostUrlAlertsNumOfAttemptsBeforeAlert { get; set; }

        [Column(Name = "api_post_url_alerts_alert_group_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ApiPostUrlAlertsAlertGroupId { get; set; }
        
        [Column(Name = "authentication_method_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? AuthenticationMethodTypeId { get; set; }

        [Column(Name = "authentication_username", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string AuthenticationUsername { get; set; }

        /// <summary>
        /// The password is held as raw bytes, at most 64 in the column, next to a separate key
        /// column of the same size; both properties are byte arrays and may be null.
        /// </summary>
        [Column(Name = "authentication_password", DbType = "VARBINARY(64)", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte[] AuthenticationPassword { get; set; }

        [Column(Name = "authentication_password_key", DbType = "VARBINARY(64)", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte[] AuthenticationPasswordKey { get; set; }
        
        /// <summary>
        /// Unlike the other type ids in this class, the property is a non-nullable byte, so a new
        /// endpoint carries 0 here unless code sets it.
        /// </summary>
        [Column(Name = "protocol_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ProtocolTypeId { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }

        [Column(Name = "http_method_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? HttpMethodTypeId { get; set; }
    }
}
