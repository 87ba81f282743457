/*
 * Maps each row of the onprem_agent_license table to an object that LINQ to SQL reads and writes
 * through the Column-attributed properties. The class implements IChangeAndCreateDate alongside
 * its license fields.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "onprem_agent_license")]
    public class OnPremAgentLicense : IChangeAndCreateDate
    {
        #region Properties

        /// <summary>
        /// Not mapped to a column; it returns Id, so it matches the database key only after insert,
        /// when AutoSync copies the generated Id back.
        /// </summary>
        public long ChangeLogId
        {
            get { return Id; }
        }

        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DivisionId { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// Both byte arrays must be non-null and at most 64 bytes to fit their VARBINARY(64)
        /// columns.
        /// </summary>
        [Column(Name = "license_data", DbType = "VARBINARY(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte[] LicenseData { get; set; }

        [Column(Name = "license_data_key", DbType = "VARBINARY(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte[] LicenseDataKey { get; set; }

        /// <summary>
        /// UpdateCheck.Never leaves both dates out of the optimistic concurrency check on update,
        /// while WhenChanged columns join it only when modified.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// Nullable, so a row may record no contact.
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }
        #endregion
    }
}
