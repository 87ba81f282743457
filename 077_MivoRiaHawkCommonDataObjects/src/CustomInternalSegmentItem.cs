/*
 * Maps the custom_internal_segment_item table: one item id placed in a segment within a division.
 * Each row has an alias, an optional description, a status and audit columns.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "custom_internal_segment_item")]
    public class CustomInternalSegmentItem : IChangeAndCreateDate
    {
        /// <summary>
        /// The database generates the key, and AutoSync.Always reads it back after insert and
        /// update.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.Always)]
        public int Id { get; set; }

        [Column(Name = "division_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public int DivisionId { get; set; }

        [Column(Name = "custom_internal_segment_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public int CustomInternalSegmentId { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// A plain required int with no association, so this mapping does not resolve what the id
        /// refers to.
        /// </summary>
        [Column(Name = "item_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public int ItemId { get; set; }

        [Column(Name = "alias", DbType = "NVARCHAR(16)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public string Alias { get; set; }

        /// <summary>
        /// The only text column here that may be null, holding up to 64 characters.
        /// </summary>
        [Column(Name = "description", DbType = "NVARCHAR(64)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
        public System.DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// Unlike CustomInternalMetricType.CreateDate, this date is not database-generated, so the
        /// caller must set it, and UpdateCheck.Never keeps it out of the update concurrency check.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
        public System.DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
