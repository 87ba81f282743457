/*
 * Maps one row of onprem_agent_license for LINQ to SQL. The row holds a division id, a status
 * byte, two required binary fields declared as VARBINARY(64), and change and creation audit
 * columns. ChangeLogId exposes the key a second time.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "onprem_agent_license")]
    public class OnPremAgentLicense : IChangeAndCreateDate, ICreateDate, IDataObject //changeLog
    {
        /// <summary>
        /// BIGINT key assigned by the database and copied back after insert, so it is 0 on a new
        /// object.
        /// </summary>
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DivisionId { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// Both binary columns are non-nullable, so neither may be null when the row is written.
        /// </summary>
        [Column(Name = "license_data", DbType = "VARBINARY(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte[] LicenseData { get; set; }

        [Column(Name = "license_data_key", DbType = "VARBINARY(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte[] LicenseDataKey { get; set; }


        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// Here the contact ids use WhenChanged and join the concurrency check once modified, while
        /// both dates use Never.
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// Not database-generated, so the value set by the caller is written on insert, and an
        /// unset DateTime is MinValue.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// Has no Column attribute, so LINQ to SQL does not map it. It returns Id unchanged, which
        /// is 0 before insert.
        /// </summary>
        public long ChangeLogId
        {
            get
            {
                return Id;
            }
        }
    }
}
