/*
 * Maps a row of the spotlight table for LINQ to SQL: a spotlight of some type over an object type,
 * optionally a specific object and metric, with its settings held as a JSON string. It implements
 * IChangeAndCreateDate but not IDataObject, so it has no ChangeLogId. Only the key is generated by
 * the database; the dates are written as set.
 */
#region Imports

using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "spotlight")]
    public class Spotlight : IChangeAndCreateDate
    {
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true,
            IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "spotlight_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte SpotlightTypeId { get; set; }

        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        /// <summary>
        /// ObjectId and MetricTypeId are nullable, so a row may carry an object type with no
        /// specific object, or no metric.
        /// </summary>
        [Column(Name = "object_id", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ObjectId { get; set; }

        [Column(Name = "metric_type_id", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? MetricTypeId { get; set; }

        /// <summary>
        /// Required JSON text of up to 4000 characters; the content is not parsed here.
        /// </summary>
        [Column(Name = "json_parameters", DbType = "NVARCHAR(4000)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string JsonParameters { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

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
