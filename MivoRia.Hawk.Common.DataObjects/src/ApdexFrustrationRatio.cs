/*
 * Maps one row of the apdex_frustration_ratio table for LINQ to SQL. Each property carries a
 * Column attribute naming its column and database type, so a DataContext reads and writes rows
 * through these properties with no other code.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System.Data.Linq.Mapping;

    [Table(Name = "apdex_frustration_ratio")]
    public class ApdexFrustrationRatio
    {
        /// <summary>
        /// The database assigns the id on insert, and AutoSync.OnInsert copies it back into Id once
        /// SubmitChanges has inserted the row.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }
        [Column(Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ObjectTypeId { get; set; }
        [Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ObjectId { get; set; }
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }
        [Column(Name = "frustration_ratio", DbType = "REAL", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public float FrustrationRatio { get; set; }
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.DateTime ChangeDate { get; set; }
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public System.Int32? ChangeContactId { get; set; }
        /// <summary>
        /// create_date is not marked database-generated here, so CreateDate is sent on insert as
        /// set and must hold a real date.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public System.Int32? CreateContactId { get; set; }
    }
}
