/*
 * Maps a benchmark_index row for LINQ to SQL and links it to its AssociatedBenchmarkIndex rows
 * through an EntitySet. The constructor creates that EntitySet first, because the
 * AssociatedBenchmarkIndexItems setter calls Assign on the existing set rather than replacing the
 * field.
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
    [Table(Name = "benchmark_index")]
    public class BenchmarkIndex : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        public long ChangeLogId
        {
            get { return this.Id; }
        }

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        private EntitySet<AssociatedBenchmarkIndex> _associatedItems;
        /// <summary>
        /// OtherKey names the child's BenchmarkIndexId; with no ThisKey given, it is matched
        /// against this class's primary key Id.
        /// </summary>
        [Association(Storage = "_associatedItems", OtherKey = "BenchmarkIndexId")]
        public EntitySet<AssociatedBenchmarkIndex> AssociatedBenchmarkIndexItems
        {
            get { return _associatedItems; }
            // Assign replaces the set's contents with the given items, so the field keeps the
            // instance created in the constructor.
            set { _associatedItems.Assign(value); }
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
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// IsDbGenerated keeps this value out of the INSERT, so the database supplies the creation
        /// time.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// Has no Column attribute, so LINQ to SQL neither loads nor saves it; it stays null unless
        /// code sets it.
        /// </summary>
        public int? NumberOfTests { get; set; }

        public BenchmarkIndex()
        {
            _associatedItems = new EntitySet<AssociatedBenchmarkIndex>();
        }
    }
}
