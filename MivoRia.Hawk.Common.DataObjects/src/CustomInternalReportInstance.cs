/*
 * Maps each custom_internal_report_instance row for LINQ to SQL: a named, aliased record tied to
 * one required report id and one required division id, with its own status. The database generates
 * Id and AutoSync writes it back after insert, while the caller supplies CreateDate, ChangeDate
 * and the contact ids. An edited column enters the update's concurrency check only when its value
 * differs from the original.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;


namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "custom_internal_report_instance")]
    public class CustomInternalReportInstance : IChangeAndCreateDate, ICreateDate
    {
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }
        
        [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DivisionId { get; set; }
        
        [Column(Name = "custom_internal_report_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int CustomInternalReportId { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }
        
        /// <summary>
        /// The name is required and limited to 128 characters; the alias below it allows only 16.
        /// </summary>
        [Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }
        
        [Column(Name = "alias", DbType = "NVARCHAR(16)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Alias { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// The database does not supply this column, so it must be set before insert.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
