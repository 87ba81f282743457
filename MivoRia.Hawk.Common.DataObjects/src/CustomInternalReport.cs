/*
 * Maps each custom_internal_report row for LINQ to SQL: a report with a name, a short alias, an
 * optional division and a status. The database generates Id and returns it after insert, but
 * CreateDate and ChangeDate are ordinary columns the caller must set. On update, name, alias and
 * status join the optimistic concurrency check only when they have changed, and the audit columns
 * are never compared.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;


namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "custom_internal_report")]
    public class CustomInternalReport : IChangeAndCreateDate, ICreateDate
    {
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }
        
        /// <summary>
        /// This column is nullable, unlike the division id on report events and instances, so a
        /// report row can be stored with no division.
        /// </summary>
        [Column(Name = "division_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DivisionId { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }
        
        [Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }
        
        [Column(Name = "alias", DbType = "NVARCHAR(16)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Alias { get; set; }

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
