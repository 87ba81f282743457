/*
 * Maps a row of business_contract, tying a time window, a point count and two prices to an object
 * given by ObjectTypeId and an optional ObjectId. Id and CreateDate are produced by the database
 * and read back after insert. ChangeDate and the contact ids are set by callers and skipped by the
 * concurrency check. Every other column is compared only when its value changed, so editing Points
 * alone checks just Points against the stored row.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    #region BusinessContract Table

    [Table(Name = "business_contract")]
    public class BusinessContract : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// Returns the Int32 Id widened to Int64, the form the IDataObject contract expects.
        /// </summary>
        public Int64 ChangeLogId
        {
            get { return this.Id; }
        }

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

        /// <summary>
        /// This is nullable here, unlike the non-null ObjectId of the association tables, so a
        /// contract row can carry an object type with no object id.
        /// </summary>
        [Column(Name = "object_id",
                DbType = "BIGINT",
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64? ObjectId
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

        /// <summary>
        /// BIGINT maps to Int64, so point counts above Int32.MaxValue (2147483647) are kept intact.
        /// </summary>
        [Column(Name = "points",
                DbType = "BIGINT",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64 Points
        { get; set; }

        /// <summary>
        /// REAL maps to Single, which holds about seven significant digits, so a price of 1234.5678
        /// is stored as about 1234.56775.
        /// </summary>
        [Column(Name = "average_price",
                DbType = "REAL",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Single AveragePrice
        { get; set; }

        [Column(Name = "overage_price",
                DbType = "REAL",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Single OveragePrice
        { get; set; }

        [Column(Name = "salesforce_id",
                DbType = "NVARCHAR(32)",
                UpdateCheck = UpdateCheck.WhenChanged)]
        public String SalesforceId
        { get; set; }

        /// <summary>
        /// Marked nullable in the database, so a row with a NULL here loads with a null
        /// PricingModelId.
        /// </summary>
        [Column(Name = "pricing_model_id",
                DbType = "TINYINT",
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte? PricingModelId
        { get; set; }

        /// <summary>
        /// Nullable like PricingModelId, here with a SMALLINT mapped to Int16.
        /// </summary>
        [Column(Name = "storage_model_id",
                DbType = "SMALLINT",
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Int16? StorageModelId
        { get; set; }

        /// <summary>
        /// This column is required and not generated, so it must be set before SubmitChanges. The
        /// default DateTime value falls below the DATETIME range and would be refused.
        /// </summary>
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

        [Column(Name = "create_contact_id",
                DbType = "INT",
                UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId
        { get; set; }
    }

    #endregion BusinessContract Table
}
