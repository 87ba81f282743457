/*
 * Maps the test_template_status_type lookup table, whose byte key is set by the caller rather than
 * the database, and exposes that key as ChangeLogId.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "test_template_status_type")]
    public class TestTemplateStatusType : IDataObject
    {
        /// <summary>
        /// Widens the byte key to long, so status 3 yields 3L.
        /// </summary>
        public long ChangeLogId => this.Id;

        [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Id { get; set; }

        [Column(Name = "name", DbType = "NVARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "description", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description { get; set; }

        /// <summary>
        /// Filled by the database on insert and read back afterwards; never part of the update
        /// conflict check.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
    }
}
