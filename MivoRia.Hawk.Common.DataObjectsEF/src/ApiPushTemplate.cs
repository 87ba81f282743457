namespace MivoRia.Hawk.Common.DataObjectsEF
{
  using MivoRia.Hawk.Common.Interfaces.DataObjects;
  using System;
  using System.ComponentModel.DataAnnotations.Schema;
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// Table structure for Api_Push_Template
  /// </summary>
  [Table("api_push_template")]
  public partial class ApiPushTemplate : IDataObject, IChangeAndCreateDate, ICreateDate
  {
    /// <summary>
    /// ChangeLog ID
    /// </summary>
    public long ChangeLogId => Id;

    /// <summary>
    /// ID
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// Object_Type_ID
    /// </summary>
    [Column("object_type_id")]
    public byte? ObjectTypeId { get; set; }

    /// <summary>
    /// Object_ID
    /// </summary>
    [Column("object_id")]
    public long? ObjectId { get; set; }

    /// <summary>
    /// Structure of Api_Push_Template
    /// </summary>
    [Column("api_push_template_type_id")]
    public byte ApiPushTemplateTypeId { get; set; }

    /// <summary>
    /// Name of the Api
    /// </summary>
    [Column("name")]
    public string Name { get; set; }

    /// <summary>
    /// StatusTypeID
    /// </summary>
    [Column("status_type_id")]
    public byte StatusTypeId { get; set; }

    /// <summary>
    /// Format json data
    /// </summary>
    [Column("format_data")]
    public string FormatData { get; set; }

    /// <summary>
    /// Api Format TypeID
    /// </summary>
    [Column("format_type_id")]
    public byte FormatTypeId { get; set; }

    /// <summary>
    /// Change date
    /// </summary>
    [Column("change_date")]
    public DateTime ChangeDate { get; set; }

    /// <summary>
    /// Change Contact ID
    /// </summary>
    [Column("change_contact_id")]
    public int? ChangeContactId { get; set; }

    /// <summary>
    /// Create date
    /// </summary>
    [Column("create_date")]
    public DateTime CreateDate { get; set; }

    /// <summary>
    /// Create Contact ID
    /// </summary>
    [Column("create_contact_id")]
    public int? CreateContactId { get; set; }
  }
}
