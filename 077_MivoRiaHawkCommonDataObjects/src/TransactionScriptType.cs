/*
 * Maps the transaction_script_type lookup table, keyed by an ID the caller assigns, with a
 * required name, an optional description and a database-filled creation date.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "transaction_script_type")]
    public class TransactionScriptType
    {
        /// <summary>
        /// IsDbGenerated = false, so the key value set on the object is what gets inserted; a new
        /// row needs it assigned first.
        /// </summary>
        [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, IsDbGenerated = false , UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
        public Int64 ID { get; set; }

        [Column(Name = "name", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public string Name { get; set; }

        [Column(Name = "description", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
        public string Description { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, IsDbGenerated = true, AutoSync =AutoSync.OnInsert, CanBeNull = false)]
        public DateTime CreateDate { get; set; }
    }
}
