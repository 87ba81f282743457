/*
 * Maps benchmark_index rows for LINQ to SQL and exposes them through IDataObject and
 * IChangeAndCreateDate. Each index belongs to a division and owns a set of
 * AssociatedBenchmarkIndex rows, linked where their BenchmarkIndexId equals this Id. The
 * constructor creates that set before LINQ to SQL or any caller uses the association.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System;

    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    using Interfaces.DataObjects;

    [Table(Name = "benchmark_index")]
    public class BenchmarkIndex : IDataObject, IChangeAndCreateDate
    {
        #region Fields
        /// <summary>
        /// Backing set named by the Association attribute. It is created in the constructor, so it
        /// is never null for a constructed object.
        /// </summary>
        private EntitySet<AssociatedBenchmarkIndex> _associatedItems;
        #endregion

        #region IDataObject Properties
        public long ChangeLogId => this.Id;
        #endregion

        #region IChangeAndCreateDate Properties
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }
        [Association(Storage = "_associatedItems", OtherKey = "BenchmarkIndexId")]
        public EntitySet<AssociatedBenchmarkIndex> AssociatedBenchmarkIndexItems
        {
            get => this._associatedItems;

            // Assign replaces the contents of the existing set instead of swapping in the caller's
            // set, so the tracked instance stays the same.
            set => this._associatedItems.Assign(value);
        }
        [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DivisionId { get; set; }
        [Column(Name = "name", DbType = "NVARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }
        [Column(Name = "description", DbType = "NVARCHAR(512)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description { get; set; }
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? ChangeContactId { get; set; }
        /// <summary>
        /// create_date is database-generated, so a CreateDate set in code is not sent on insert.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? CreateContactId { get; set; }
        #endregion

        #region Additional Properties
        /// <summary>
        /// Has no Column attribute, so LINQ to SQL neither loads nor saves it; it is null unless
        /// code sets it.
        /// </summary>
        public Int32? NumberOfTests { get; set; }
        #endregion

        #region Life Cycle
        public BenchmarkIndex()
        {
            this._associatedItems = new EntitySet<AssociatedBenchmarkIndex>();
        }
        #endregion
    }
}
