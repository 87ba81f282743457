/*
 * Maps rows of the permission_bit_flag table to objects for LINQ to SQL. Each property is bound to
 * one column by its Column attribute, with id as the primary key. Only CreateDate is filled by the
 * database itself.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "permission_bit_flag")]
    public class PermissionBitFlag
    {
        /// <summary>
        /// TINYINT holds 0 to 255, the same range as byte, so every stored id loads without
        /// overflow.
        /// </summary>
        [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        public byte Id { get; set; }
        [Column(Name = "name", DbType = "VARCHAR(32)", UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
        public string Name { get; set; }
        [Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? NameStringKeyId { get; set; }
        [Column(Name = "description", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.Never)]
        public string Description { get; set; }
        [Column(Name = "description_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? DescriptionStringKeyId { get; set; }
        /// <summary>
        /// The database sets this value on insert, and AutoSync.OnInsert reads it back into the
        /// object after the insert.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime CreateDate { get; set; }
    }
}
