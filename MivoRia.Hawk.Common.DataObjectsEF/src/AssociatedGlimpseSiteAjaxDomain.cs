namespace MivoRia.Hawk.Common.DataObjectsEF
{
  using MivoRia.Hawk.Common.Interfaces.DataObjects;
  using System;
  using System.ComponentModel.DataAnnotations.Schema;
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// Ajax Tracking Domain
  /// </summary>
  [Table("associated_glimpse_site_ajax_domain")]
  public partial class AssociatedGlimpseSiteAjaxDomain : IDataObject, IChangeAndCreateDate, ICreateDate
  {
    /// <summary>
    /// ID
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
    /// Url to monitor for AJAX;
    /// </summary>
    [Column("domain_url")]
    public string DomainUrl { get; set; }

    /// <summary>
    /// Division ID
    /// </summary>
    [Column("division_id")]
    public int DivisionId { get; set; }

    /// <summary>
    /// Glimpse Site ID
    /// </summary>
    [Column("glimpse_site_id")]
    public int GlimpseSiteId { get; set; }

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
