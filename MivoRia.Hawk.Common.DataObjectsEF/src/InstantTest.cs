/*
 * Maps a row of instant_test to an Entity Framework entity describing a one-off test for a
 * division: URL, monitor and display types, HTTP method and post data, DNS, authentication, FTP
 * and size options, and template and application version links. It implements ICreateDate and has
 * change_date but no change contact. ChangeLogId returns the long Id directly, the same type as
 * InstantTestItem.InstantTestId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
  [Table("instant_test")]
  public class InstantTest : IDataObject, ICreateDate
  {
    public long ChangeLogId
    {
      get { return Id; }
    }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public long Id { get; set; }

    [Column("division_id")]
    public int DivisionId { get; set; }

    [Column("url")]
    public string Url { get; set; }

    [Column("monitor_type_id")]
    public byte MonitorTypeId { get; set; }

    /// <summary>
    /// Several properties differ from their columns, such as this one, RequestPostDataFormatType
    /// and ApiTransactionScriptTypeId; raw SQL must use the column names.
    /// </summary>
    [Column("instant_test_type_display_id")]
    public byte DisplayInstantTestTypeId { get; set; }

    /// <summary>
    /// A nullable 64-bit flag set; FtpTestBitFlags below is a separate 32-bit set.
    /// </summary>
    [Column("instant_test_bit_flags")]
    public long? InstantTestBitFlags { get; set; }

    [Column("filmstrip_frequency")]
    public short? FilmstripFrequency { get; set; }

    [Column("status_type_id")]
    public byte StatusTypeId { get; set; }

    [Column("http_method_type_id")]
    public byte HttpMethodTypeId { get; set; }

    [Column("request_post_data")]
    public string RequestPostData { get; set; }

    [Column("request_post_data_format_type_id")]
    public byte? RequestPostDataFormatType { get; set; }

    [Column("dns_query_type_id")]
    public int? DnsQueryTypeId { get; set; }

    [Column("authentication_method_type_id")]
    public byte? AuthenticationMethodTypeId { get; set; }

    /// <summary>
    /// No other authentication column is mapped on this entity.
    /// </summary>
    [Column("authentication_username")]
    public string AuthenticationUserName { get; set; }

    [Column("ftp_test_bit_flags")]
    public int? FtpTestBitFlags { get; set; }

    [Column("emulated_plus_user_agent_type_id")]
    public short? EmulatedPlusUserAgentTypeId { get; set; }

    /// <summary>
    /// Width and height are nullable shorts, so each is at most 32767 when set.
    /// </summary>
    [Column("width")]
    public short? Width { get; set; }

    [Column("height")]
    public short? Height { get; set; }

    [Column("create_date")]
    public DateTime CreateDate { get; set; }

    [Column("create_contact_id")]
    public int? CreateContactId { get; set; }

    [Column("change_date")]
    public DateTime ChangeDate { get; set; }

    [Column("billable_nodes")]
    public byte? BillableNodes { get; set; }

    [Column("application_version_type_id")]
    public byte? ApplicationVersionTypeId { get; set; }

    [Column("application_version_id")]
    public int? ApplicationVersionId { get; set; }

    [Column("transaction_script_type_id")]
    public byte? ApiTransactionScriptTypeId { get; set; }

    [Column("test_template_id")]
    public int? TestTemplateId { get; set; }

    [Column("object_type_id")]
    public byte ObjectTypeId { get; set; }
  }
}
