/*
 * Maps rows of the identity_provider table for LINQ to SQL, holding the sign-on settings for one
 * identity provider: its namespace, sign-on and log-off URLs, up to three issuer values, default
 * user level and role, and several flags. Each row is tied to an owner through an object type code
 * and an optional object id. The database generates Id and CreateDate on insert, and ChangeLogId
 * returns Id widened from int to long for change logging. Audit columns carry who created and last
 * changed the row.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
  using System;
  using System.Data.Linq.Mapping;
  using MivoRia.Hawk.Common.Interfaces.DataObjects;
  using System.Data.Linq;

  [Table( Name = "identity_provider" )]
  public class IdentityProvider : IDataObject
  {
    public long ChangeLogId
    {
      get
      {
        return Id;
      }
    }

    #region Fields

    /// <summary>
    /// Database-generated key; AutoSync.OnInsert writes the new identity value back into this
    /// property after the row is inserted.
    /// </summary>
    [Column( Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert )]
    public Int32 Id
    {
      get;
      set;
    }

    [Column( Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public byte ObjectTypeId
    {
      get;
      set;
    }

    /// <summary>
    /// Nullable, unlike ObjectTypeId, so a row may carry a type code with no specific object id.
    /// </summary>
    [Column( Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged )]
    public Int64? ObjectId
    {
      get;
      set;
    }

    [Column( Name = "append_namespace", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public bool AppendNamespace
    {
      get;
      set;
    }

    [Column( Name = "namespace", DbType = "VARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public String Namespace
    {
      get;
      set;
    }

    /// <summary>
    /// Both URL columns are non-Unicode text of up to 2048 characters; only the sign-on URL is
    /// required.
    /// </summary>
    [Column( Name = "sign_on_url", DbType = "VARCHAR(2048)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public String SignOnUrl
    {
      get;
      set;
    }

    [Column( Name = "log_off_url", DbType = "VARCHAR(2048)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
    public String LogOffUrl
    {
      get;
      set;
    }

    [Column( Name = "issuer", DbType = "VARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public string Issuer
    {
      get;
      set;
    }

    /// <summary>
    /// The secondary and tertiary issuers are nullable, while Issuer must always hold a value.
    /// </summary>
    [Column( Name = "issuer_secondary", DbType = "VARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
    public string IssuerSecondary
    {
      get;
      set;
    }

    [Column( Name = "issuer_tertiary", DbType = "VARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
    public string IssuerTertiary
    {
      get;
      set;
    }

    [Column( Name = "default_user_level_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
    public int? DefaultUserLevelId
    {
      get;
      set;
    }

    /// <summary>
    /// The property name differs from the column name default_user_role_id; LINQ queries use
    /// DefaultRoleId and the generated SQL uses the column name.
    /// </summary>
    [Column( Name = "default_user_role_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public Int32 DefaultRoleId
    {
      get;
      set;
    }

    [Column( Name = "use_direct_mapping", DbType = "BIT", UpdateCheck = UpdateCheck.WhenChanged )]
    public bool UseDirectMapping
    {
      get;
      set;
    }

    [Column( Name = "signed_authn_request", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public bool SignedAuthnRequest
    {
      get;
      set;
    }

    [Column( Name = "allow_multiple_contacts", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public bool AllowMultipleContacts { get; set; }

    [Column( Name = "enforce_issuer_match", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public bool EnforceIssuerMatch { get; set; }

    #region IChangeAndCreateDate Members
    /// <summary>
    /// ChangeDate is neither nullable nor generated by the database, so it has to be set before the
    /// row is inserted.
    /// </summary>
    [Column( Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
    public DateTime ChangeDate
    {
      get;
      set;
    }

    [Column( Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
    public Int32? ChangeContactId
    {
      get;
      set;
    }

    [Column( Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never, IsDbGenerated = true, AutoSync = AutoSync.OnInsert )]
    public DateTime CreateDate
    {
      get;
      set;
    }

    [Column( Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
    public Int32? CreateContactId
    {
      get;
      set;
    }
    #endregion
    #endregion Fields
  }
}
