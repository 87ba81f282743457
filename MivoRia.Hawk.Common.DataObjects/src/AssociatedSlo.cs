/*
 * Maps a row of associated_slo for LINQ to SQL, tying an SLO id to an object given by a type id
 * and an object id, with a status. Only the key is generated by the database; both dates and both
 * contact ids are sent as the object holds them.
 */
#region Imports

using System.Data.Linq.Mapping;

#endregion

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "associated_slo")]
    public class AssociatedSlo
    {
        /// <summary>
        /// BIGINT key, filled in from the database after insert through AutoSync.OnInsert.
        /// </summary>
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true,
            IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        [Column(Name = "object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long ObjectId { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "slo_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int SloId { get; set; }

        /// <summary>
        /// The dates skip the concurrency check while the contact ids use WhenChanged, so a contact
        /// id is compared only when this object modified it.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }
    }
}
