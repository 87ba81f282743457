/*
 * Maps a row of business_license_contract, describing a licence term for an object given by
 * ObjectTypeId and an optional ObjectId. Each row holds a contract type and sub-type, start and
 * end times, a status, an auto-renew flag and an optional package. As in the other audited tables,
 * Id and CreateDate come from the database after insert, while ChangeDate and the contact ids come
 * from callers. Those audit columns are left out of the optimistic concurrency check, and the rest
 * are checked only when changed.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    #region BusinessLicenseContract Table

    [Table(Name = "business_license_contract")]
    public class BusinessLicenseContract : IDataObject, IChangeAndCreateDate
    {
        public Int64 ChangeLogId
        {
            get { return this.Id; }
        }

        /// <summary>
        /// This is the identity key: it is 0 until the row is inserted, then AutoSync.OnInsert sets
        /// it from the database.
        /// </summary>
        [Column(Name = "id",
                DbType = "INT",
                IsPrimaryKey = true,
                IsDbGenerated = true,
                AutoSync = AutoSync.OnInsert)]
        public Int32 Id
        { get; set; }

        [Column(Name = "object_type_id",
                DbType = "TINYINT",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte ObjectTypeId
        { get; set; }

        [Column(Name = "object_id",
                DbType = "BIGINT",
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64? ObjectId
        { get; set; }

        /// <summary>
        /// Both type columns are TINYINT and non-null, so each must be a byte from 0 to 255. A new
        /// instance starts at 0 in each unless set.
        /// </summary>
        [Column(Name = "contract_type_id",
                DbType = "TINYINT",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte ContractTypeId
        { get; set; }

        [Column(Name = "contract_sub_type_id",
                DbType = "TINYINT",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte ContractSubTypeId
        { get; set; }

        [Column(Name = "start_time",
                DbType = "DATETIME",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime StartTime
        { get; set; }

        [Column(Name = "end_time",
                DbType = "DATETIME",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime EndTime
        { get; set; }

        [Column(Name = "status_type_id",
                DbType = "TINYINT",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte StatusTypeId
        { get; set; }

        /// <summary>
        /// BIT maps to Boolean. Because the column is non-null, a new row without an explicit value
        /// is saved as false.
        /// </summary>
        [Column(Name = "is_autorenew",
                DbType = "BIT",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Boolean IsAutorenew
        { get; set; }

        [Column(Name = "salesforce_id",
                DbType = "NVARCHAR(32)",
                UpdateCheck = UpdateCheck.WhenChanged)]
        public String SalesforceId
        { get; set; }

        /// <summary>
        /// CanBeNull is spelled out here, but an Int32? column is nullable either way, and leaving
        /// it null stores NULL.
        /// </summary>
        [Column(Name = "package_id",
                DbType = "INT",
                CanBeNull = true,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? PackageId
        { get; set; }

        [Column(Name = "change_date",
                DbType = "DATETIME",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate
        { get; set; }

        [Column(Name = "change_contact_id",
                DbType = "INT",
                UpdateCheck = UpdateCheck.Never)]
        public Int32? ChangeContactId
        { get; set; }

        [Column(Name = "create_date",
                DbType = "DATETIME",
                CanBeNull = false,
                IsDbGenerated = true,
                AutoSync = AutoSync.OnInsert,
                UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate
        { get; set; }

        /// <summary>
        /// Left out of concurrency checks, so a change made elsewhere to this column does not raise
        /// a conflict when this row is updated.
        /// </summary>
        [Column(Name = "create_contact_id",
                DbType = "INT",
                UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId
        { get; set; }
    }

    #endregion BusinessLicenseContract Table
}
