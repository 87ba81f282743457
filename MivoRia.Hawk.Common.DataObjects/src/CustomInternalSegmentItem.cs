/*
 * Maps each custom_internal_segment_item row for LINQ to SQL, attaching one item id to one segment
 * within one division, with a status, a required alias and an optional description. Apart from the
 * database-generated Id, the division, segment and item ids are required ints, so any one left
 * unassigned is stored as 0 rather than NULL. After insert, AutoSync copies the new Id back, and
 * the caller sets the dates and contact ids.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;


namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "custom_internal_segment_item")]
    public class CustomInternalSegmentItem : IChangeAndCreateDate, ICreateDate
    {
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }
        
        [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DivisionId { get; set; }
        
        [Column(Name = "custom_internal_segment_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int CustomInternalSegmentId { get; set; }
        
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }
        
        /// <summary>
        /// The item id is stored as a plain int, and nothing in the mapping ties it to a particular
        /// table.
        /// </summary>
        [Column(Name = "item_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int ItemId { get; set; }
        
        [Column(Name = "alias", DbType = "NVARCHAR(16)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Alias { get; set; }
        
        /// <summary>
        /// The description is nullable and capped at 64 characters, while the alias is required and
        /// capped at 16.
        /// </summary>
        [Column(Name = "description", DbType = "NVARCHAR(64)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description { get; set; }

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
