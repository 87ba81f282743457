/*
 * Maps each row of associated_glimpse_site_benchmark_item, attaching an object of a given type to
 * one benchmark row. The class has no change or creation columns, so it implements only
 * IDataObject. ChangeLogId returns the key as a long.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System.Data.Linq.Mapping;
    using System;

    [Table(Name = "associated_glimpse_site_benchmark_item")]
    public class AssociatedGlimpseSiteBenchmarkItem : IDataObject
    {
        #region Public Properties
        /// <inheritdoc />
        public long ChangeLogId => Id;

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true,
            IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public Int32 Id { get; set; }

        /// <summary>
        /// Holds the Id of an AssociatedGlimpseSiteBenchmark row. No association is mapped here, so
        /// queries join on this value themselves.
        /// </summary>
        [Column(Name = "associated_glimpse_site_benchmark_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 AssociatedGlimpseSiteBenchmarkId { get; set; }

        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        [Column(Name = "object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64 ObjectId { get; set; }
        #endregion
    }
}
