/*
 * Maps associated_benchmark_index rows, each linking an object, given by type id and object id, to
 * one benchmark index. LINQ to SQL resolves the BenchmarkIndex association by matching
 * BenchmarkIndexId against the BenchmarkIndex key, and that class's AssociatedBenchmarkIndexItems
 * set is the reverse side of the link.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System;

    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    [Table(Name = "associated_benchmark_index")]
    public class AssociatedBenchmarkIndex
    {
        #region Fields
        /// <summary>
        /// Backing store named by the Association attribute; LINQ to SQL fills it with the
        /// referenced BenchmarkIndex.
        /// </summary>
        private EntityRef<BenchmarkIndex> _benchmarkIndexRef;
        #endregion

        #region Properties
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }
        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }
        [Column(Name = "object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long ObjectId { get; set; }
        [Column(Name = "benchmark_index_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int BenchmarkIndexId { get; set; }
        [Association(Storage = "_benchmarkIndexRef", ThisKey = "BenchmarkIndexId")]
        public BenchmarkIndex BenchmarkIndex
        {
            get => this._benchmarkIndexRef.Entity;

            // Only the reference changes here. This setter does not update BenchmarkIndexId, so
            // keep the two consistent.
            set => this._benchmarkIndexRef.Entity = value;
        }
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? CreateContactId { get; set; }
        #endregion
    }
}
