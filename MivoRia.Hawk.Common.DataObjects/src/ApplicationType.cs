/*
 * Maps application_type rows for LINQ to SQL. Each type has a name, a description, an optional
 * string key id beside each of them, and a status.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System;

    using System.Data.Linq.Mapping;

    [Table(Name = "application_type")]
    public class ApplicationType
    {
        /// <summary>
        /// The SMALLINT key is not database-generated, so the caller supplies Id on insert. It
        /// matches the short ApplicationTypeId used by the machine and parameter tables.
        /// </summary>
        [Column(Name = "id", DbType = "SMALLINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short Id { get; set; }
        [Column(Name = "name", DbType = "VARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }
        [Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? NameStringKeyId { get; set; }
        [Column(Name = "description", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description { get; set; }
        [Column(Name = "description_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? DescriptionStringKeyId { get; set; }
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }
        /// <summary>
        /// The database fills create_date on insert, and AutoSync copies it back into CreateDate.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
    }
}
