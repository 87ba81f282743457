/*
 * Maps the custom_internal_report table: a named, aliased report with a status, an optional
 * division, and audit columns for who changed or created it and when.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "custom_internal_report")]
    public class CustomInternalReport : IChangeAndCreateDate
    {
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.Always)]
        public int Id { get; set; }

        /// <summary>
        /// Nullable here, so a report may have no division, while the event, instance and
        /// segment-item rows require one.
        /// </summary>
        [Column(Name = "division_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DivisionId { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "name", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public string Name { get; set; }

        [Column(Name = "alias", DbType = "NVARCHAR(16)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public string Alias { get; set; }

        /// <summary>
        /// Neither date is database-generated, so the caller must set both before insert, because
        /// the default DateTime.MinValue lies below the 1753 start of the SQL Server DATETIME
        /// range.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
        public System.DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
        public System.DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
