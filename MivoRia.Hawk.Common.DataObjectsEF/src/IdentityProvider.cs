/*
 * Maps a row of identity_provider to an Entity Framework entity describing a sign-on provider for
 * one object, named by an object type id and an optional object id. It stores sign-on and log-off
 * URLs, up to three issuers, default level and role ids, and boolean settings. ChangeLogId widens
 * the database-generated Id to long for IDataObject.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
  [Table("identity_provider")]
  public class IdentityProvider : IDataObject
  {
    public long ChangeLogId
    {
      get { return Id; }
    }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    [Key]
    public int Id { get; set; }

    [Column("object_type_id")]
    public byte ObjectTypeId { get; set; }

    [Column("object_id")]
    public long? ObjectId { get; set; }

    [Column("append_namespace")]
    public bool AppendNamespace { get; set; }

    [Column("namespace")]
    public string Namespace { get; set; }

    [Column("sign_on_url")]
    public string SignOnUrl { get; set; }

    [Column("log_off_url")]
    public string LogOffUrl { get; set; }

    /// <summary>
    /// Three independent issuer columns; nothing here requires the secondary or tertiary one to be
    /// set.
    /// </summary>
    [Column("issuer")]
    public string Issuer { get; set; }

    [Column("issuer_secondary")]
    public string IssuerSecondary { get; set; }

    [Column("issuer_tertiary")]
    public string IssuerTertiary { get; set; }

    [Column("default_user_level_id")]
    public int? DefaultUserLevelId { get; set; }

    /// <summary>
    /// The property is DefaultRoleId but the column is default_user_role_id; LINQ queries use the
    /// property name, raw SQL the column name.
    /// </summary>
    [Column("default_user_role_id")]
    public int DefaultRoleId { get; set; }

    [Column("use_direct_mapping")]
    public bool UseDirectMapping { get; set; }

    [Column("signed_authn_request")]
    public bool SignedAuthnRequest { get; set; }

    [Column("allow_multiple_contacts")]
    public bool AllowMultipleContacts { get; set; }

    [Column("enforce_issuer_match")]
    public bool EnforceIssuerMatch { get; set; }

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
