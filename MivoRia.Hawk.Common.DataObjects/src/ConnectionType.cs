using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

using MivoRia.Common.Core;
using MivoRia.Common.Interfaces;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// Linq Class for table connection_type.
    /// </summary>
    [Table(Name = "connection_type")]
    public class ConnectionType
    {
        /// <summary>
        /// id field
        /// </summary>
        [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte Id { get; set; }
        /// <summary>
        /// name field
        /// </summary>
        [Column(Name = "name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public String Name { get; set; }
        /// <summary>
        /// name_string_key_id field
        /// </summary>
        [Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? NameStringKeyId { get; set; }
        /// <summary>
        /// create_date field
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public DateTime CreateDate { get; set; }

    }
}
