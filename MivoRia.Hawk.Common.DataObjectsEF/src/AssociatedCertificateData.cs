namespace MivoRia.Hawk.Common.DataObjectsEF
{
  using MivoRia.Hawk.Common.Interfaces.DataObjects;
  using System;
  using System.ComponentModel.DataAnnotations.Schema;
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// Structure for Associated_Certificate_Data
  /// </summary>
  [Table("associated_certificate_data")]
  public partial class AssociatedCertificateData : IDataObject, ICreateDate
  {
    /// <summary>
    /// AssociatedCertificateData ID
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// ChangeLog ID
    /// </summary>
    public long ChangeLogId => Id;

    /// <summary>
    /// ObjectTypeId
    /// </summary>
    [Column("object_type_id")]
    public byte ObjectTypeId { get; set; }

    /// <summary>
    /// Object Id, Id of the division, test etc
    /// </summary>
    [Column("object_id")]
    public Int64? ObjectId { get; set; }

    /// <summary>
    /// Division Id
    /// </summary>
    [Column("division_id")]
    public Int32? DivisionId { get; set; }

    /// <summary>
    /// CertificateDataId
    /// </summary>
    [Column("certificate_data_id")]
    public int CertificateDataId { get; set; }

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
