/*
 * Maps a business_license_contract row for LINQ to SQL: a contract type and sub-type, a time
 * window, a status, an auto-renew flag and an optional package, tied to an object identified by
 * ObjectTypeId and the optional ObjectId. It follows the key, audit and ChangeLogId pattern of
 * BusinessContract. Id and CreateDate come from the database on insert and are synced back, and
 * the contact ids are excluded from concurrency checks.
 */
using System;
using System.Data.Common;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using DataObjects = MivoRia.Hawk.Common.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "business_license_contract")]
    public class BusinessLicenseContract : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Unmapped and read-only; returns Id as a long.
        /// </summary>
        public long ChangeLogId
        {
            get { return this.Id; }
        }

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        [Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ObjectId { get; set; }

        /// <summary>
        /// ContractTypeId and ContractSubTypeId are both required single-byte values from 0 to 255.
        /// </summary>
        [Column(Name = "contract_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ContractTypeId { get; set; }

        [Column(Name = "contract_sub_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ContractSubTypeId { get; set; }

        [Column(Name = "start_time", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime StartTime { get; set; }

        [Column(Name = "end_time", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime EndTime { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// BIT maps to bool, and the column is non-nullable, so a new object saves false unless the
        /// flag is set.
        /// </summary>
        [Column(Name = "is_autorenew", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public bool IsAutorenew { get; set; }

        [Column(Name = "salesforce_id", DbType = "NVARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string SalesforceId { get; set; }

        /// <summary>
        /// CanBeNull = true with int? lets a contract exist without a package; null is written as
        /// NULL.
        /// </summary>
        [Column(Name = "package_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? PackageId { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// UpdateCheck.Never keeps the contact ids out of the WHERE clause that LINQ to SQL builds
        /// for updates.
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
