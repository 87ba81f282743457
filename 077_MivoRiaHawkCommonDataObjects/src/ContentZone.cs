/*
 * Maps a content_zone row for LINQ to SQL: a name and a description, each of which can also point
 * at a StringKey. The LanguageString rows for each key are reached through a second association on
 * the same key column. An optional object type and object id pair, a required status type id and
 * audit columns for change and create complete the row.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
  using MivoRia.Hawk.Common.Interfaces.DataObjects;
  using System;
  using System.Data.Linq;
  using System.Data.Linq.Mapping;

  [Table( Name = "content_zone" )]
  public class ContentZone : IDataObject, IChangeAndCreateDate, ICreateDate
  {
    #region interface implementation

    /// <summary>
    /// Widens the int Id to long to satisfy the shared interface.
    /// </summary>
    public long ChangeLogId { get { return this.Id; } }

    #endregion interface implementation

    #region database properties

    [Column( Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert )]
    public int Id { get; set; }

    /// <summary>
    /// Nullable, like ObjectId; the mapping does not force the two to be set together.
    /// </summary>
    [Column( Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
    public byte? ObjectTypeId { get; set; }

    [Column( Name = "object_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
    public int? ObjectId { get; set; }

    [Column( Name = "name", DbType = "NVARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public string Name { get; set; }

    /// <summary>
    /// Optional; when null, neither NameStringKey nor NameLanguageString finds related rows.
    /// </summary>
    [Column( Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
    public int? NameStringKeyId { get; set; }
    /// <summary>
    /// EntityRef defers loading the StringKey until the property is first read, when the data
    /// context allows deferred loading.
    /// </summary>
    private EntityRef<StringKey> _nameStringKeyRef;

    /// <summary>
    /// No OtherKey is given, so NameStringKeyId is matched to the primary key of StringKey.
    /// </summary>
    [Association( Storage = "_nameStringKeyRef", ThisKey = "NameStringKeyId" )]
    public StringKey NameStringKey
    {
      get { return _nameStringKeyRef.Entity; }
      set { _nameStringKeyRef.Entity = value; }
    }

    private EntitySet<LanguageString> _nameLanguageStrings = new EntitySet<LanguageString>();

    /// <summary>
    /// Joins NameStringKeyId to LanguageString.StringKeyId, giving every LanguageString row that
    /// shares this name's key.
    /// </summary>
    [Association( Storage = "_nameLanguageStrings", ThisKey = "NameStringKeyId", OtherKey = "StringKeyId" )]
    public EntitySet<LanguageString> NameLanguageString
    {
      get { return _nameLanguageStrings; }
      // Assign replaces the set's contents with the given items instead of swapping in the
      // caller's collection object.
      set { _nameLanguageStrings.Assign( value ); }
    }

    [Column( Name = "description", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged )]
    public string Description { get; set; }

    [Column( Name = "description_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
    public int? DescriptionStringKeyId { get; set; }

    private EntityRef<StringKey> _descriptionStringKeyRef;

    /// <summary>
    /// Works like NameStringKey but reads DescriptionStringKeyId.
    /// </summary>
    [Association( Storage = "_descriptionStringKeyRef", ThisKey = "DescriptionStringKeyId" )]
    public StringKey DescriptionStringKey
    {
      get { return _descriptionStringKeyRef.Entity; }
      set { _descriptionStringKeyRef.Entity = value; }
    }

    private EntitySet<LanguageString> _descriptionLanguageStrings = new EntitySet<LanguageString>();

    /// <summary>
    /// Same join as NameLanguageString, keyed on DescriptionStringKeyId.
    /// </summary>
    [Association( Storage = "_descriptionLanguageStrings", ThisKey = "DescriptionStringKeyId", OtherKey = "StringKeyId" )]
    public EntitySet<LanguageString> DescriptionLanguageString
    {
      get { return _descriptionLanguageStrings; }
      set { _descriptionLanguageStrings.Assign( value ); }
    }

    [Column( Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public byte StatusTypeId { get; set; }

    [Column( Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
    public DateTime ChangeDate { get; set; }

    [Column( Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
    public int? ChangeContactId { get; set; }

    [Column( Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
    public DateTime CreateDate { get; set; }

    [Column( Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
    public int? CreateContactId { get; set; }

    #endregion database properties
  }
}
