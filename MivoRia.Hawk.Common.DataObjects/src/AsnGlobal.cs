/*
 * Maps asn_global rows, each an id with a name and a creation date, for LINQ to SQL.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System;

    using System.Data.Linq.Mapping;

    [Table(Name = "asn_global")]
    public class AsnGlobal
    {
        /// <summary>
        /// Id is not database-generated, so the caller assigns it before insert, as with CreateDate
        /// below.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = false, AutoSync = AutoSync.OnInsert, CanBeNull = false)]
        public Int32 Id { get; set; }
        [Column(Name = "name", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
    }
}
