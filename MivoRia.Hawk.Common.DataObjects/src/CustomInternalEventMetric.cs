/*
 * Maps each custom_internal_event_metric row for LINQ to SQL, linking one required event id to one
 * metric type held as a TINYINT id. Only Id is generated by the database, so the caller fills
 * CreateDate and ChangeDate before the row is inserted. On update, changed editable columns join
 * the concurrency check and the audit columns never do.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;


namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "custom_internal_event_metric")]
    public class CustomInternalEventMetric : IChangeAndCreateDate, ICreateDate
    {
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }
        
        [Column(Name = "custom_internal_event_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int CustomInternalEventId { get; set; }

        [Column(Name = "custom_internal_metric_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte CustomInternalMetricTypeId { get; set; }
        
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }
        
        [Column(Name = "name", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }
        
        [Column(Name = "alias", DbType = "NVARCHAR(4)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Alias { get; set; }
        
        /// <summary>
        /// A null value is stored as NULL; a set value, being a byte, lies between 0 and 255.
        /// </summary>
        [Column(Name = "float_precision", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? FloatPrecision { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// The database does not generate this column here, so a CreateDate left at its default of
        /// year 1 is below the SQL Server DATETIME range and the insert fails.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
