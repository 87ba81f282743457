/*
 * Maps javascript_provider_command rows. The one-byte Id is not generated by the database, so the
 * caller must assign a unique key before insert.
 */
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name = "javascript_provider_command")]
  public class JavascriptProviderCommand
  {
    #region Columns

    [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, IsDbGenerated = false)]
    public byte Id { get; set; }

    [Column(Name = "name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public string Name { get; set; }

    #endregion Columns
  }
}
