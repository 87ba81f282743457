/*
 * Maps one row of user_filter, which records a status for a contact against an object identified
 * by a type byte and a BIGINT id. The class implements only the date interfaces, not IDataObject,
 * so it has no ChangeLogId. The database generates Id and CreateDate on insert, and AutoSync reads
 * them back.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    [Table(Name = "user_filter")]
    public class UserFilter : IChangeAndCreateDate, ICreateDate
    {
        [Column(Name = "id", DbType = ("INT"), IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }
        /// <summary>
        /// Non-null, so every row names the contact it belongs to.
        /// </summary>
        [Column(Name = "contact_id", DbType = ("INT"), CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int ContactId { get; set; }
        /// <summary>
        /// Together with ObjectId, this byte picks the target object. The same ObjectId can point
        /// at different objects under different type values.
        /// </summary>
        [Column(Name = "object_type_id", DbType = ("TINYINT"), CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }
        /// <summary>
        /// BIGINT, so the target id may exceed the int range used by Id.
        /// </summary>
        [Column(Name = "object_id", DbType = ("BIGINT"), CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long ObjectId { get; set; }
        /// <summary>
        /// A non-null byte holding the filter's status, 0 to 255.
        /// </summary>
        [Column(Name = "status_type_id", DbType = ("TINYINT"), CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }
        [Column(Name = "change_date", DbType = ("DATETIME"), CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        [Column(Name = "change_contact_id", DbType = ("INT"), UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }
        /// <summary>
        /// The database sets this value on insert, and AutoSync.OnInsert copies it back.
        /// </summary>
        [Column(Name = "create_date", DbType = ("DATETIME"), CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = ("INT"), UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
