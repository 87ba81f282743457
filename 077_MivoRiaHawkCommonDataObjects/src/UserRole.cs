/*
 * Maps one row of the user_role table for LINQ to SQL, including the contacts that point to it
 * through their UserRoleId, an optional name string key, and the language strings that share that
 * key. The constructor creates both EntitySet fields, so Contacts and LanguageString are never
 * null on a new object. The name reference starts empty and stays null until a StringKey is
 * assigned or loaded. Audit columns never take part in optimistic concurrency checks, and the
 * database fills Id and CreateDate, which are read back after an insert.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name="user_role")]
  public class UserRole : MivoRia.Hawk.Common.Interfaces.DataObjects.IDataObject, MivoRia.Hawk.Common.Interfaces.DataObjects.IChangeAndCreateDate, MivoRia.Hawk.Common.Interfaces.DataObjects.ICreateDate
  {
    /// <summary>
    /// Backing store for Contacts. The setter refills this set through Assign instead of replacing
    /// it, so the instance LINQ to SQL tracks stays the same.
    /// </summary>
    private EntitySet<Contact> _contacts;

    private EntitySet<LanguageString> _languageStrings;

    private EntityRef<StringKey> _nameStringKeyRef;

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
    public int Id
    {
      get;
      set;
    }

    /// <summary>
    /// Has no Column attribute, so it is not stored. It widens the int Id to long, so a role with
    /// Id 42 reports 42.
    /// </summary>
    public long ChangeLogId
    {
      get
      {
        return Id;
      }
    }

    [global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_contacts", OtherKey="UserRoleId")]
    public EntitySet<Contact> Contacts
    {
      get
      {
        return _contacts;
      }
      set
      {
        _contacts.Assign(value);
      }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="object_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
    public byte ObjectTypeId
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="object_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
    public int? ObjectId
    {
      get;
      set;
    }

    /// <summary>
    /// Neither this property nor AggregateSummary carries a Column or Association attribute, so
    /// both live only on the object and are never loaded or saved by LINQ to SQL.
    /// </summary>
    public MivoRia.Hawk.Common.Interfaces.DataObjects.IDataObject ObjectIdReference
    {
      get;
      set;
    }

    public IDictionary<byte, long> AggregateSummary
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", DbType="NVARCHAR(128)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
    public string Name
    {
      get;
      set;
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="name_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
    public int? NameStringKeyId
    {
      get;
      set;
    }

    /// <summary>
    /// ThisKey names NameStringKeyId, and with no OtherKey the match is on StringKey's primary key.
    /// </summary>
    [global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_nameStringKeyRef", ThisKey="NameStringKeyId")]
    public StringKey NameStringKey
    {
      get
      {
        return _nameStringKeyRef.Entity;
      }
      set
      {
        _nameStringKeyRef.Entity = value;
      }
    }

    /// <summary>
    /// Joins on the string key rather than on this row's Id. Each LanguageString whose StringKeyId
    /// equals this role's NameStringKeyId belongs in this set.
    /// </summary>
    [global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_languageStrings", ThisKey="NameStringKeyId", OtherKey="StringKeyId")]
    public EntitySet<LanguageString> LanguageString
    {
      get
      {
        return _languageStrings;
      }
      set
      {
        _languageStrings.Assign(value);
      }
    }

    /// <summary>
    /// UpdateCheck.Never on this and the other audit columns keeps a changed audit value from
    /// causing a change conflict on update.
    /// </summary>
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

    public UserRole()
    {
      _nameStringKeyRef = default(EntityRef<StringKey>);
      _contacts = new EntitySet<Contact>();
      _languageStrings = new EntitySet<LanguageString>();
    }
  }
}
#pragma warning restore 1591
