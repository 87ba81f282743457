/*
 * Maps each row of the custom_internal_metric_type lookup table for LINQ to SQL. Its byte key has
 * the same type as CustomInternalMetricTypeId on the metric rows. Unlike the other tables here, it
 * has no change date or contact columns.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;


namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "custom_internal_metric_type")]
    public class CustomInternalMetricType
    {
        /// <summary>
        /// The key is not generated by the database, so the caller must choose a distinct value
        /// from 0 to 255 before inserting.
        /// </summary>
        [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Id { get; set; }
        
        [Column(Name = "name", DbType = "VARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }
        
        [Column(Name = "alias", DbType = "VARCHAR(4)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Alias { get; set; }

        [Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? NameStringKeyId { get; set; }

        [Column(Name = "description", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description { get; set; }

        [Column(Name = "description_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DescriptionStringKeyId { get; set; }

        /// <summary>
        /// The database fills this column on insert and AutoSync copies it back; a value set in
        /// code beforehand is not sent.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME",
            IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
        public DateTime CreateDate { get; set; }
    }
}
