/*
 * Maps a row of the browser_type lookup table. Its TINYINT Id is not database-generated, so
 * whoever inserts a row chooses the key, from 0 to 255. NameStringKeyId may stay null, and
 * CreateDate is filled by the database and read back after insert.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    #region BrowserType

    /// <summary>
    /// Implements neither IDataObject nor a date interface, so it has no ChangeLogId.
    /// </summary>
    [Table(Name = "browser_type")]
    public class BrowserType
    {
        [Column(Name = "id",
                DbType = "TINYINT",
                IsPrimaryKey = true,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte Id
        { get; set; }

        [Column(Name = "name",
                DbType = "VARCHAR(64)",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public String Name
        { get; set; }

        [Column(Name = "name_string_key_id",
                DbType = "INT",
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? NameStringKeyId
        { get; set; }

        [Column(Name = "create_date",
                DbType = "DATETIME",
                IsDbGenerated = true,
                AutoSync = AutoSync.OnInsert,
                CanBeNull = false,
                UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate
        { get; set; }
    }

    #endregion BrowserType
}
