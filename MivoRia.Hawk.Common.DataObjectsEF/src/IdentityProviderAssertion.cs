/*
 * Maps a row of identity_provider_assertion to an Entity Framework entity holding assertion text
 * with a priority, a user role, a division and an object type and id. ChangeLogId widens the
 * database-generated Id to long for IDataObject.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
  [Table("identity_provider_assertion")]
  public class IdentityProviderAssertion : IDataObject
  {
    public long ChangeLogId
    {
      get { return Id; }
    }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// Stored as plain text; UseRegex is a separate flag, and nothing here evaluates either.
    /// </summary>
    [Column("assertions")]
    public string Assertions { get; set; }

    /// <summary>
    /// A short, so values range from -32768 to 32767.
    /// </summary>
    [Column("priority")]
    public short Priority { get; set; }

    [Column("user_role_id")]
    public int UserRoleId { get; set; }

    [Column("division_id")]
    public int DivisionId { get; set; }

    [Column("object_type_id")]
    public byte ObjectTypeId { get; set; }

    [Column("object_id")]
    public long? ObjectId { get; set; }

    [Column("use_regex")]
    public bool UseRegex { get; set; }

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
