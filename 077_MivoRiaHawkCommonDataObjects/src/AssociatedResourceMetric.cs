/*
 * Maps each row of a table named after the class itself through nameof, and columns without a Name
 * take their property names. Each row links an object of a given type and resource type to a
 * metric type and an origin agent. Only Id is generated and read back on insert. ChangeLogId
 * returns the key as a long.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System.Data.Linq.Mapping;
    using System;

    [Table(Name = nameof(AssociatedResourceMetric))]
    public class AssociatedResourceMetric : IDataObject
    {
        /// <summary>
        /// nameof keeps the column name in step if the property is renamed.
        /// </summary>
        [Column(Name = nameof(Id), IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public Int32 Id { get; set; }

        /// <summary>
        /// No UpdateCheck is set, so the LINQ to SQL default Always applies. This column and others
        /// like it are compared on every update.
        /// </summary>
        [Column(CanBeNull = false, DbType = "TINYINT")]
        public Byte ObjectTypeId { get; set; }

        [Column(CanBeNull = false, DbType = "TINYINT")]
        public Byte ObjectResourceTypeId { get; set; }

        [Column(CanBeNull = false, DbType = "BIGINT")]
        public Int64 ObjectId { get; set; }

        [Column(CanBeNull = false, DbType = "TINYINT")]
        public Byte MetricTypeId { get; set; }

        /// <summary>
        /// Neither date is database generated, so the caller must set both before inserting.
        /// </summary>
        [Column(CanBeNull = false, DbType = "DATETIME", UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(CanBeNull = false, DbType = "DATETIME")]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// No DbType, so the column type is inferred from the nullable int property.
        /// </summary>
        [Column(CanBeNull = true)]
        public Int32? CreateContactId { get; set; }

        [Column(CanBeNull = true)]
        public Int32? ChangeContactId { get; set; }

        [Column(CanBeNull = false, DbType = "INT")]
        public Int32 OriginAgentId { get; set; }

        public long ChangeLogId => this.Id;
    }
}
