/*
 * Maps one row of test_transaction_step, linking a test through TestId to a step number and a
 * status, with optional URL and script text; it implements IChangeAndCreateDate and, unlike the
 * parameter and status classes, has no ChangeLogId.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "test_transaction_step")]
    public class TestTransactionStep : IChangeAndCreateDate
    {
        /// <summary>
        /// BIGINT key generated by the database and copied back into Id after insert.
        /// </summary>
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        [Column(Name = "test_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public long TestId { get; set; }

        [Column(Name = "step_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public byte StepId { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "real_user_url", DbType = "NVARCHAR(1024)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string RealUserUrl { get; set; }

        [Column(Name = "synthetic_script", DbType = "NVARCHAR(4000)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string SyntheticScript { get; set; }

        /// <summary>
        /// All four audit columns use UpdateCheck.Never, so changing them never leads to an update
        /// conflict.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// Not marked IsDbGenerated, so LINQ to SQL inserts whatever value the object holds and the
        /// caller must set it before insert.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
