/*
 * Maps one row of the integration table column by column through data annotations, with an int
 * identity key that ChangeLogId widens to long.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
  /// <summary>
  /// Maps one row of integration (EF twin of the LINQ to SQL entity in DataObjects).
  /// </summary>
  [Table("integration")]
  public class Integration : IDataObject
  {
    /// <summary>
    /// Getter only, so EF Core conventions do not map it as a column; the int Id widens without
    /// loss, so an Id of 42 comes back as 42L.
    /// </summary>
    public long ChangeLogId
    {
      get { return Id; }
    }

    /// <summary>
    /// Identity means EF Core omits id from the INSERT and fills this property from the database
    /// after saving.
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    [Column("division_id")]
    public int DivisionId { get; set; }

    [Column("integration_type_id")]
    public byte IntegrationTypeId { get; set; }

    [Column("url")]
    public string Url { get; set; }

    [Column("name")]
    public string Name { get; set; }

    [Column("account_name")]
    public string AccountName { get; set; }

    [Column("status_type_id")]
    public byte StatusTypeId { get; set; }

    [Column("default_application")]
    public string DefaultApplication { get; set; }

    /// <summary>
    /// The property is spelled username in lower case while its neighbours use Pascal case; the
    /// Column attribute fixes the column name either way, so code must use this exact spelling.
    /// </summary>
    [Column("username")]
    public string username { get; set; }

    [Column("password")]
    public string Password { get; set; }

    [Column("change_date")]
    public DateTime ChangeDate { get; set; }

    [Column("change_contact_id")]
    public int? ChangeContactId { get; set; }

    [Column("create_date")]
    public DateTime CreateDate { get; set; }

    [Column("create_contact_id")]
    public int? CreateContactId { get; set; }
  }
}
