/*
 * Maps associated_app_private_benchmark rows for LINQ to SQL and IDataObject; each row links an
 * app id to a private benchmark id. Only columns are mapped and no Association is declared, so the
 * linked rows are not loaded through this class.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System;

    using System.Data.Linq.Mapping;

    using Interfaces.DataObjects;

    [Table(Name = "associated_app_private_benchmark")]
    public class AssociatedAppPrivateBenchmark : IDataObject
    {
        #region IDataObject Properties
        /// <summary>
        /// Id is already a long here, so ChangeLogId returns it unchanged.
        /// </summary>
        public long ChangeLogId => this.Id;
        #endregion

        #region Properties
        /// <summary>
        /// A BIGINT key generated by the database and synced back on insert; it stays 0 until then.
        /// </summary>
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }
        [Column(Name = "app_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 AppId { get; set; }
        [Column(Name = "private_benchmark_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 PrivateBenchmarkId { get; set; }
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        /// <summary>
        /// The contact columns use UpdateCheck.Never and are excluded from concurrency checks.
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? ChangeContactId { get; set; }
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId { get; set; }
        #endregion
    }
}
