/*
 * Maps one internet_service_provider row for LINQ to SQL. It holds the plain name and abbreviation
 * text, an optional StringKey link for each, and the LanguageString rows that share the name key.
 * Id and CreateDate are filled by the database on insert and copied back to the object by
 * AutoSync. ChangeDate is an ordinary column the caller must set.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name = "internet_service_provider")]
  public class InternetServiceProvider : IDataObject, IChangeAndCreateDate
  {
    #region Fields

    /// <summary>
    /// Backing stores for the associations below. LINQ to SQL reads and writes through them, which
    /// lets related rows load on first access when the object came from a DataContext.
    /// </summary>
    private EntityRef<StringKey> _nameStringKeyRef;
    private EntityRef<StringKey> _abbreviationStringKeyRef;
    private EntitySet<LanguageString> _nameLanguageStrings;

    #endregion Fields

    #region Columns

    [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
    public int Id { get; set; }

    /// <summary>
    /// Returns Id widened to long for the change-log interface. It has no Column attribute, so it
    /// is never stored.
    /// </summary>
    public long ChangeLogId => this.Id;

    [Column(Name = "abbreviation", DbType = "VARCHAR(8)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public string Abbreviation { get; set; }

    [Column(Name = "abbreviation_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
    public int? AbbreviationStringKeyId { get; set; }

    [Association(Storage = "_abbreviationStringKeyRef", ThisKey = "AbbreviationStringKeyId")]
    public StringKey AbbreviationStringKey
    {
      get { return this._abbreviationStringKeyRef.Entity; }
      set { this._abbreviationStringKeyRef.Entity = value; }
    }

    [Column(Name = "name", DbType = "VARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public string Name { get; set; }

    [Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
    public int? NameStringKeyId { get; set; }

    [Association(Storage = "_nameStringKeyRef", ThisKey = "NameStringKeyId")]
    public StringKey NameStringKey
    {
      get { return this._nameStringKeyRef.Entity; }
      set { this._nameStringKeyRef.Entity = value; }
    }

    /// <summary>
    /// Matches every LanguageString whose StringKeyId equals NameStringKeyId. The setter copies
    /// rows into the existing set with Assign instead of replacing it, so the set created in the
    /// constructor stays the tracked instance.
    /// </summary>
    [Association(Storage = "_nameLanguageStrings", ThisKey = "NameStringKeyId", OtherKey = "StringKeyId")]
    public EntitySet<LanguageString> NameLanguageString
    {
      get { return this._nameLanguageStrings; }
      set { this._nameLanguageStrings.Assign(value); }
    }

    [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public byte StatusTypeId { get; set; }

    /// <summary>
    /// The database does not generate this value, so the caller sets it before insert.
    /// UpdateCheck.Never keeps it out of the optimistic concurrency check.
    /// </summary>
    [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public DateTime ChangeDate { get; set; }

    [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
    public int? ChangeContactId { get; set; }

    [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public DateTime CreateDate { get; set; }

    [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
    public int? CreateContactId { get; set; }

    #endregion Columns

    #region Constructors

    public InternetServiceProvider()
    {
      this._nameStringKeyRef = default(EntityRef<StringKey>);
      this._abbreviationStringKeyRef = default(EntityRef<StringKey>);
      // The set must exist before the first get or set, because the getter returns it and the
      // setter calls Assign on it. The two EntityRef lines only restate the struct defaults.
      this._nameLanguageStrings = new EntitySet<LanguageString>();
    }

    #endregion Constructors
  }
}
