/*
 * Maps the custom_internal_report_event table, linking a report id to an event id within a
 * division. Each link carries its own status and the same audit columns as the report.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "custom_internal_report_event")]
    public class CustomInternalReportEvent : IChangeAndCreateDate
    {
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.Always)]
        public int Id { get; set; }

        [Column(Name = "division_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public int DivisionId { get; set; }

        /// <summary>
        /// Stored as plain ids with no Association, so the data context loads no report or event
        /// object from them, and matching rows must be queried separately.
        /// </summary>
        [Column(Name = "custom_internal_report_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public int CustomInternalReportId { get; set; }

        [Column(Name = "custom_internal_event_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public int CustomInternalEventId { get; set; }

        /// <summary>
        /// With WhenChanged, an update compares this column's original value only if this object
        /// changed it, so a concurrent edit to another column raises no conflict here.
        /// </summary>
        [Column(Name = "status_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public byte StatusTypeId { get; set; }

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
