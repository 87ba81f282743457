/*
 * Maps one row of test_mini_har through LINQ to SQL: a binary payload column keyed by an object
 * type and an object id, plus the create and change audit columns.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "test_mini_har")]
    public class TestMiniHar : IChangeAndCreateDate
    {
        /// <summary>
        /// ObjectTypeId and ObjectId together form a composite primary key; the caller supplies
        /// both, and neither is compared in concurrency checks.
        /// </summary>
        [Column(Name = "object_type_id", IsPrimaryKey = true, IsDbGenerated = false, DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public byte ObjectTypeId { get; set; }

        [Column(Name = "object_id", IsPrimaryKey = true, IsDbGenerated = false, DbType = "BIGINT", CanBeNull = false, UpdateCheck =UpdateCheck.Never)]
        public long ObjectId { get; set; }

        [Column(Name = "mini_har_data_gzip", DbType = "VARBINARY(max)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte[] MiniHarDataGzip { get; set; }
        
        /// <summary>
        /// ChangeDate is set by the caller and is compared on update only when it has changed,
        /// while both contact ids are never compared.
        /// </summary>
        [Column(IsPrimaryKey = false, Name = "change_date", UpdateCheck = UpdateCheck.WhenChanged, IsDbGenerated = false, CanBeNull = false, DbType = "DATETIME")]
        public DateTime ChangeDate { get; set; }

        [Column(IsPrimaryKey = false, Name = "change_contact_id", UpdateCheck = UpdateCheck.Never, IsDbGenerated = false, DbType = "INT", AutoSync = AutoSync.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// The database fills create_date on insert and LINQ to SQL reads it back afterwards, so a
        /// value set here before insert is not written.
        /// </summary>
        [Column(IsPrimaryKey = false, IsDbGenerated = true, Name = "create_date", UpdateCheck = UpdateCheck.Never, CanBeNull = false, DbType = "DATETIME", AutoSync = AutoSync.OnInsert)]
        public DateTime CreateDate { get; set; }

        [Column(IsPrimaryKey = false, Name = "create_contact_id", UpdateCheck = UpdateCheck.Never, IsDbGenerated = false, DbType = "INT", AutoSync = AutoSync.Never)]
        public int? CreateContactId { get; set; }
    }
}
