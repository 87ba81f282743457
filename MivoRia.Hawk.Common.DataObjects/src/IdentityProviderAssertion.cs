/*
 * Maps rows of the identity_provider_assertion table for LINQ to SQL, pairing an assertions string
 * with a priority, a user role and a division. UserRole and Division are reached through EntityRef
 * fields keyed by UserRoleId and DivisionId and loaded when first read. Like IdentityProvider,
 * each row carries an object type code with an optional object id, and ChangeLogId exposes the int
 * key as a long.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
  using System;
  using System.Data.Linq.Mapping;
  using MivoRia.Hawk.Common.Interfaces;
  using MivoRia.Hawk.Common.Interfaces.DataObjects;
  using System.Data.Linq;

  [Table( Name = "identity_provider_assertion" )]
  public class IdentityProviderAssertion : IDataObject
  {
    public long ChangeLogId
    {
      get
      {
        return Id;
      }
    }

    /// <summary>
    /// Start both association stores empty, so neither related entity is attached until one is
    /// assigned or loaded.
    /// </summary>
    public IdentityProviderAssertion()
    {
      this._userRole = default( EntityRef<UserRole> );
      this._division = default( EntityRef<Division> );
    }

    #region Fields

    [Column( Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert )]
    public int Id
    {
      get;
      set;
    }

    /// <summary>
    /// Required non-Unicode text of up to 8000 characters.
    /// </summary>
    [Column( Name = "assertions", DbType = "VARCHAR(8000)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public String Assertions
    {
      get;
      set;
    }

    /// <summary>
    /// SMALLINT, so values range from -32768 to 32767.
    /// </summary>
    [Column( Name = "priority", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public short Priority
    {
      get;
      set;
    }

    [Column( Name = "user_role_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public Int32 UserRoleId
    {
      get;
      set;
    }

    private EntityRef<UserRole> _userRole;
    /// <summary>
    /// ThisKey names UserRoleId as the foreign key, so the UserRole loaded here is the one whose
    /// key matches that column; the setter replaces the entity held in _userRole.
    /// </summary>
    [Association( Storage = "_userRole", ThisKey = "UserRoleId" )]
    public UserRole UserRole
    {
      get
      {
        return this._userRole.Entity;
      }
      set
      {
        this._userRole.Entity = value;
      }
    }

    [Column( Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public Int32 DivisionId
    {
      get;
      set;
    }

    private EntityRef<Division> _division;
    /// <summary>
    /// Same pattern as UserRole, keyed by DivisionId and stored in _division.
    /// </summary>
    [Association( Storage = "_division", ThisKey = "DivisionId" )]
    public Division Division
    {
      get
      {
        return this._division.Entity;
      }
      set
      {
        this._division.Entity = value;
      }
    }

    [Column( Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public byte ObjectTypeId
    {
      get;
      set;
    }

    [Column( Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged )]
    public Int64? ObjectId
    {
      get;
      set;
    }

    [Column( Name = "use_regex", DbType = "BIT", UpdateCheck = UpdateCheck.WhenChanged )]
    public bool UseRegex
    {
      get;
      set;
    }

    #region IChangeAndCreateDate Members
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

    /// <summary>
    /// Generated by the database and synced back on insert, and UpdateCheck.Never keeps it out of
    /// concurrency checks.
    /// </summary>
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
