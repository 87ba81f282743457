/*
 * Maps the custom_internal_metric_type table, a lookup of metric types, each with a short alias
 * and optional string keys for its name and description.
 */
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "custom_internal_metric_type")]
    public class CustomInternalMetricType
    {
        /// <summary>
        /// The key is not database-generated, so the caller chooses Id before insert; TINYINT, like
        /// byte, limits it to 0–255.
        /// </summary>
        [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Id { get; set; }

        [Column(Name = "name", DbType = "VARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public string Name { get; set; }

        [Column(Name = "alias", DbType = "VARCHAR(4)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public string Alias { get; set; }

        [Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? NameStringKeyId { get; set; }

        [Column(Name = "description", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description { get; set; }

        [Column(Name = "description_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DescriptionStringKeyId { get; set; }

        /// <summary>
        /// The database fills this column on insert, so a value set in code is not sent, and
        /// AutoSync.Always copies the stored value back.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", AutoSync = AutoSync.Always, IsDbGenerated = true, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.DateTime CreateDate { get; set; }
    }
}
