/*
 * Maps a business_contract row for LINQ to SQL: a time window from StartTime to EndTime, a point
 * count and two prices, tied to whatever ObjectTypeId and the optional ObjectId identify. Id and
 * CreateDate are both produced by the database on insert and read back, and ChangeLogId exposes Id
 * as a long. Both contact columns, like the dates, are never used in concurrency checks.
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
    [Table(Name = "business_contract")]
    public class BusinessContract : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Has no Column attribute, so this computed value is not mapped; an Id of 42 gives a
        /// ChangeLogId of 42L.
        /// </summary>
        public long ChangeLogId
        {
            get { return this.Id; }
        }

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        /// <summary>
        /// A nullable BIGINT, so a row can carry a type id with no object id.
        /// </summary>
        [Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ObjectId { get; set; }

        [Column(Name = "start_time", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime StartTime { get; set; }

        [Column(Name = "end_time", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime EndTime { get; set; }

        /// <summary>
        /// BIGINT maps to Int64, so counts beyond the int range fit.
        /// </summary>
        [Column(Name = "points", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64 Points { get; set; }

        /// <summary>
        /// REAL maps to the 4-byte float, so prices hold about seven significant digits.
        /// </summary>
        [Column(Name = "average_price", DbType = "REAL", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public float AveragePrice { get; set; }

        [Column(Name = "overage_price", DbType = "REAL", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public float OveragePrice { get; set; }

        /// <summary>
        /// Optional text of at most 32 characters, loaded as null when the column is NULL.
        /// </summary>
        [Column(Name = "salesforce_id", DbType = "NVARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string SalesforceId { get; set; }

        /// <summary>
        /// The columns do not set CanBeNull = false, so the CLR types are nullable and a NULL read
        /// from the database loads as null.
        /// </summary>
        [Column(Name = "pricing_model_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? PricingModelId { get; set; }

        [Column(Name = "storage_model_id", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? StorageModelId { get; set; }
        
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// IsDbGenerated with AutoSync.OnInsert means the database sets the creation time and it is
        /// copied into the object after insert.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
