/*
 * Maps internet_service_provider_global rows: a Unicode name of up to 255 characters, an optional
 * StringKey for it, and the LanguageString rows sharing that key. Only Id is generated by the
 * database; CreateDate is a plain column the caller supplies. The class implements none of the
 * data-object interfaces, so it has no ChangeLogId.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name = "internet_service_provider_global")]
  public class InternetServiceProviderGlobal
  {
    #region Fields

    private EntityRef<StringKey> _nameStringKeyRef;
    private EntitySet<LanguageString> _nameLanguageStrings;

    #endregion Fields

    #region Columns

    [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false)]
    public int Id { get; set; }

    [Column(Name = "name", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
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
    /// Rows match where LanguageString.StringKeyId equals NameStringKeyId. The setter fills the
    /// constructor's set through Assign rather than swapping the instance.
    /// </summary>
    [Association(Storage = "_nameLanguageStrings", ThisKey = "NameStringKeyId", OtherKey = "StringKeyId")]
    public EntitySet<LanguageString> NameLanguageString
    {
      get { return this._nameLanguageStrings; }
      set { this._nameLanguageStrings.Assign(value); }
    }

    [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public DateTime CreateDate { get; set; }

    #endregion Columns

    #region Constructors

    public InternetServiceProviderGlobal()
    {
      this._nameStringKeyRef = default(EntityRef<StringKey>);
      this._nameLanguageStrings = new EntitySet<LanguageString>();
    }

    #endregion Constructors
  }
}
