/*
 * Maps a domain_global row to an object for LINQ to SQL: a generated id, a required name of up to
 * 255 characters and a creation date.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "domain_global")]
    public class DomainGlobal
    {
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false)]
        public int Id { get; set; }

        [Column(Name = "name", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        /// <summary>
        /// Not generated by the database, so the caller must set it before insert.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
    }
}
