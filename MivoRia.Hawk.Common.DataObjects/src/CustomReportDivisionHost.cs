/*
 * Maps each custom_report_division_host row for LINQ to SQL, recording one host name of up to 64
 * characters for one division, with a status. Its key is a BIGINT read into a long; the database
 * produces it on insert and AutoSync copies it back. The dates and contact ids come from the
 * caller and never take part in the concurrency check.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;


namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "custom_report_division_host")]
    public class CustomReportDivisionHost : IChangeAndCreateDate, ICreateDate
    {
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        /// <summary>
        /// This column stays an INT even though the row's own key is a BIGINT.
        /// </summary>
        [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DivisionId { get; set; }
        
        [Column(Name = "host", DbType = "NVARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Host { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
