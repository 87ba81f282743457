/*
 * Maps each row of the custom_internal_event table onto one object for LINQ to SQL, which reads
 * and writes the columns through the properties named in the Column attributes. The database
 * assigns Id and CreateDate on insert, and AutoSync copies them back into the object afterwards;
 * the caller supplies every other column. On update, an editable column joins the optimistic
 * concurrency check only when its value has changed, and the four audit columns are never
 * compared.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;


namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "custom_internal_event")]
    public class CustomInternalEvent : IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// A value set here before insert is not sent, because the column is database-generated;
        /// the key the database creates is written back after SubmitChanges.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true,
             AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }
        
        [Column(Name = "division_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DivisionId { get; set; }
        
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }
        
        [Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }
        
        [Column(Name = "alias", DbType = "NVARCHAR(16)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Alias { get; set; }
        
        [Column(Name = "description", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description { get; set; }
        
        [Column(Name = "custom_internal_segment_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CustomInternalSegmentId { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// Because the column is database-generated, a CreateDate set in code is left out of the
        /// INSERT and then replaced by the stored value.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME",
            IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
