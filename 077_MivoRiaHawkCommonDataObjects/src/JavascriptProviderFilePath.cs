/*
 * Maps javascript_provider_file_path rows. Each row is a file path of up to 256 characters for one
 * version and one command, with a status type id and a 64-bit database-generated Id. VersionId and
 * CommandId are foreign keys that the Version and Command associations resolve to
 * JavascriptProviderVersion and JavascriptProviderCommand rows by their Id.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name = "javascript_provider_file_path")]
  public class JavascriptProviderFilePath
  {
    #region Fields

    /// <summary>
    /// These stay as default EntityRef structs until LINQ to SQL fills them through the association
    /// attributes, for rows loaded by a DataContext.
    /// </summary>
    private EntityRef<JavascriptProviderVersion> _javascriptProviderVersionRef;
    private EntityRef<JavascriptProviderCommand> _javascriptProviderCommandRef;

    #endregion Fields

    #region Columns

    [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
    public long Id { get; set; }

    [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public byte StatusTypeId { get; set; }

    [Column(Name = "version_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public int VersionId { get; set; }

    [Column(Name = "command_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public byte CommandId { get; set; }

    [Column(Name = "file_path", DbType = "VARCHAR(256)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public string FilePath { get; set; }

    #endregion Columns

    #region Associations

    /// <summary>
    /// Both associations name OtherKey explicitly. The foreign-key columns are non-nullable, so
    /// every saved row carries both a version id and a command id.
    /// </summary>
    [Association(Storage = "_javascriptProviderVersionRef", ThisKey = "VersionId", OtherKey = "Id")]
    public JavascriptProviderVersion Version
    {
      get { return this._javascriptProviderVersionRef.Entity; }
      set { this._javascriptProviderVersionRef.Entity = value; }
    }

    [Association(Storage = "_javascriptProviderCommandRef", ThisKey = "CommandId", OtherKey = "Id")]
    public JavascriptProviderCommand Command
    {
      get { return this._javascriptProviderCommandRef.Entity; }
      set { this._javascriptProviderCommandRef.Entity = value; }
    }

    #endregion Associations
  }
}
