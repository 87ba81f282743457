/*
 * Maps one row of test_bulk_urls for LINQ to SQL: a file name and a byte payload tied to a single
 * test through TestId, which Test.TestBulkUrls matches against Test.Id.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = ("test_bulk_urls"))]
    public class TestBulkUrls : IChangeAndCreateDate, ICreateDate
    {
        [Column(Name = ("id"), DbType = "INT", IsDbGenerated = true, IsPrimaryKey = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// BIGINT, so it matches the long Test.Id. UpdateCheck.Never keeps it out of concurrency
        /// checks.
        /// </summary>
        [Column(Name = ("test_id"), UpdateCheck = UpdateCheck.Never, DbType = "BIGINT", CanBeNull = false, IsDbGenerated = false)]
        public long TestId { get; set; }

        [Column(Name = ("file_name"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "NVARCHAR(255)", CanBeNull = false)]
        public string FileName { get; set; }

        /// <summary>
        /// Generated by the database; the attribute sets no AutoSync option.
        /// </summary>
        [Column(Name = ("stream_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "UNIQUEIDENTIFIER", CanBeNull = false,  IsDbGenerated = true)]
        public Guid StreamId { get; set; }

        /// <summary>
        /// Raw bytes with no size cap and may be null; nothing in this class reads or converts
        /// them.
        /// </summary>
        [Column(Name = ("urls"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "VARBINARY(MAX)", CanBeNull = true)]
        public byte[] Urls { get; set; }

        /// <summary>
        /// Excluded from concurrency checks here, whereas the ChangeDate column in Test uses
        /// WhenChanged.
        /// </summary>
        [Column(Name = ("change_date"), UpdateCheck = UpdateCheck.Never, DbType = "DATETIME", CanBeNull = false)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = ("change_contact_id"), UpdateCheck = UpdateCheck.Never, DbType = "INT")]
        public int? ChangeContactId { get; set; }

        [Column(Name = ("create_date"), UpdateCheck = UpdateCheck.Never, DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public DateTime CreateDate { get; set; }

        [Column(Name = ("create_contact_id"), UpdateCheck = UpdateCheck.Never, DbType = "INT")]
        public int? CreateContactId { get; set; }
    }
}
