/*
 * Maps each custom_internal_report_event row for LINQ to SQL, pairing one report id with one event
 * id inside a division and giving the pair its own status. All three ids are required columns, so
 * a row cannot be stored with one of them set to NULL. Id comes from the database on insert, and
 * the caller sets the dates.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;


namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "custom_internal_report_event")]
    public class CustomInternalReportEvent : IChangeAndCreateDate, ICreateDate
    {
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true,
           AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }
        
        /// <summary>
        /// This is a non-nullable int, so a value that is never assigned is stored as 0 rather than
        /// NULL.
        /// </summary>
        [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DivisionId { get; set; }
        
        [Column(Name = "custom_internal_report_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int CustomInternalReportId { get; set; }
        
        [Column(Name = "custom_internal_event_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int CustomInternalEventId { get; set; }
        
        /// <summary>
        /// On update, a changed status puts its original value into the WHERE clause, so a row that
        /// someone else altered in between raises a change conflict.
        /// </summary>
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
