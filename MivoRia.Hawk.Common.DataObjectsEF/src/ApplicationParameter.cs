namespace MivoRia.Hawk.Common.DataObjectsEF
{
  using MivoRia.Hawk.Common.Interfaces.DataObjects;
  using System;
  using System.ComponentModel.DataAnnotations.Schema;
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// parameters exposed/supported on an application/service
  /// </summary>
  [Table("application_parameter")]
  public partial class ApplicationParameter : IChangeAndCreateDate, ICreateDate
  {
    /// <summary>
    /// ID
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// ApplicationType ID
    /// </summary>
    [Column("application_type_id")]
    public Int16 ApplicationTypeId { get; set; }

    /// <summary>
    /// Parameter Key
    /// </summary>
    [Column("parameter_key")]
    public string ParameterKey { get; set; }

    /// <summary>
    /// Parameter Description
    /// </summary>
    [Column("parameter_description")]
    public string ParameterDescription { get; set; }

    /// <summary>
    /// StatusTypeID
    /// </summary>
    [Column("status_type_id")]
    public byte StatusTypeId { get; set; }

    /// <summary>
    /// Application Parameter Type ID
    /// </summary>
    [Column("application_parameter_type_id")]
    public byte ApplicationParameterTypeId { get; set; }

    /// <summary>
    /// Parameter Value
    /// </summary>
    [Column("parameter_value")]
    public String ParameterValue { get; set; }

    /// <summary>
    /// Min value used in validating 
    /// </summary>
    [Column("min_value")]
    public Int64? MinValue { get; set; }

    /// <summary>
    /// Max value used in validating 
    /// </summary>
    [Column("max_value")]
    public Int64? MaxValue { get; set; }

    /// <summary>
    /// Contains the regex value used in validating patterns
    /// </summary>
    [Column("regex_validation")]
    public string RegexValidation { get; set; }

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

    /// <summary>
    /// If it is a system parameter or custom parameter
    /// </summary>
    [Column("application_parameter_flags")]
    public int ApplicationParameterFlags { get; set; }
  }
}
