/*
 * Maps one row of the push_api_endpoint table to an Entity Framework entity: a named URL owned by
 * a division, with optional type codes for endpoint, format, template, authentication and HTTP
 * method, an alert attempt threshold, and create/change audit columns. Each property binds to the
 * snake_case column named in its Column attribute, so renaming a property leaves the database
 * mapping unchanged.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("push_api_endpoint")]
    public class PushApiEndpoint : IDataObject , IChangeAndCreateDate , ICreateDate
    {

        /// <summary>
        /// Getter-only, so Entity Framework's convention maps no column for it; it widens the int
        /// Id to Int64 and reads 0 until the database has assigned Id on insert.
        /// </summary>
        public Int64 ChangeLogId
        {
            get { return this.Id; }
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("division_id")]
        public int DivisionId { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("endpoint_type_id")]
        public byte? EndpointTypeId { get; set; }

        [Column("format_type_id")]
        public byte? FormatTypeId { get; set; }

        [Column("template_id")]
        public int? TemplateId { get; set; }

        [Column("push_api_endpoint_bit_flags")]
        public int? PushApiEndpointBitFlags { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("url")]
        public string Url { get; set; }

        /// <summary>
        /// A byte column, so the stored threshold is limited to 0 through 255.
        /// </summary>
        [Column("api_post_url_alerts_num_of_attempts_before_alert")]
        public byte ApiPostUrlAlertsNumOfAttemptsBeforeAlert { get; set; }

        [Column("api_post_url_alerts_alert_group_id")]
        public int? ApiPostUrlAlertsAlertGroupId { get; set; }

        [Column("authentication_method_type_id")]
        public byte? AuthenticationMethodTypeId { get; set; }

        [Column("authentication_username")]
        public string AuthenticationUsername { get; set; }

        /// <summary>
        /// The password and its key are both held as raw byte arrays, and this class does no
        /// conversion of either.
        /// </summary>
        [Column("authentication_password")]
        public byte[] AuthenticationPassword { get; set; }

        [Column("authentication_password_key")]
        public byte[] AuthenticationPasswordKey { get; set; }

        [Column("protocol_type_id")]
        public byte ProtocolTypeId { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        [Column("http_method_type_id")]
        public byte? HttpMethodTypeId { get; set; }

    }
}
