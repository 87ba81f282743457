/*
 * Maps a user_role_permission row that links one UserRole and one Permission by non-null foreign
 * keys and stores an integer of permission bit flags for that pair. Both references start as empty
 * EntityRefs, so UserRole and Permission return null until LINQ to SQL loads them or a caller
 * assigns them. The database fills Id and CreateDate on insert, and the audit columns never take
 * part in update conflict checks.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name="user_role_permission")]
  public class UserRolePermission : MivoRia.Hawk.Common.Interfaces.DataObjects.IDataObject, MivoRia.Hawk.Common.Interfaces.DataObjects.IChangeAndCreateDate, MivoRia.Hawk.Common.Interfaces.DataObjects.ICreateDate
  {
    private EntityRef<Permission> _permissionRef;

    private EntityRef<UserRole> _userRoleRef;

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
    public int Id
    {
      get;
      set;
    }

    /// <summary>
    /// Not mapped. Returns the int Id widened to long.
    /// </summary>
    public long ChangeLogId
    {
      get
      {
        return Id;
      }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="user_role_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
    public int UserRoleId
    {
      get;
      set;
    }

    /// <summary>
    /// ThisKey names UserRoleId, and with no OtherKey the match is on UserRole's primary key.
    /// </summary>
    [global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_userRoleRef", ThisKey="UserRoleId")]
    public UserRole UserRole
    {
      get
      {
        return _userRoleRef.Entity;
      }
      set
      {
        _userRoleRef.Entity = value;
      }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="permission_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
    public int PermissionId
    {
      get;
      set;
    }

    /// <summary>
    /// Resolved the same way as UserRole, through PermissionId against Permission's primary key.
    /// </summary>
    [global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_permissionRef", ThisKey="PermissionId")]
    public Permission Permission
    {
      get
      {
        return _permissionRef.Entity;
      }
      set
      {
        _permissionRef.Entity = value;
      }
    }

    /// <summary>
    /// The whole flag word is one INT column, so changing any single bit changes the column value.
    /// Under WhenChanged, that column then enters the conflict check.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="permission_bit_flags", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
    public int PermissionBitFlags
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
    public DateTime ChangeDate
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
    public int? ChangeContactId
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", IsDbGenerated=true, AutoSync=AutoSync.OnInsert, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
    public DateTime CreateDate
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
    public int? CreateContactId
    {
      get;
      set;
    }

    public UserRolePermission()
    {
      // default leaves each reference with no entity, so both getters return null on a new object.
      _permissionRef = default(EntityRef<Permission>);
      _userRoleRef = default(EntityRef<UserRole>);
    }
  }
}
#pragma warning restore 1591
