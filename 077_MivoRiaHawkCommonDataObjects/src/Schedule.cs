/*
 * Maps one row of the schedule table through LINQ to SQL, linking it to its ScheduleItem rows and
 * to the Division it belongs to. Items join on ScheduleItem.ScheduleId and the division on
 * DivisionId, and both associations name private storage fields that LINQ to SQL fills directly.
 * Id and CreateDate are read back from the database after insert.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "schedule")]
    public class Schedule : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// Created in the constructor so the ScheduleItems setter has a set to Assign into.
        /// </summary>
        private EntitySet<ScheduleItem> _scheduleItems;
        private EntityRef<Division> _divisionRef;

        /// <summary>
        /// Widens the INT key to long for the change-log interface; it has no Column attribute.
        /// </summary>
        public long ChangeLogId => Id;
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// The association names OtherKey, so the mapping joins Id to
        /// ScheduleItem.ScheduleId.
        /// </summary>
        [Association(Storage = "_scheduleItems", OtherKey = "ScheduleId")]
        public EntitySet<ScheduleItem> ScheduleItems
        {
            get => _scheduleItems;
            set => _scheduleItems.Assign(value);
        }

        [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DivisionId { get; set; }

        /// <summary>
        /// ThisKey is DivisionId and OtherKey is left out, so it defaults to Division's primary
        /// key. The setter only stores the reference and does not write DivisionId.
        /// </summary>
        [Association(Storage = "_divisionRef", ThisKey = "DivisionId")]
        public Division Division
        {
            get => _divisionRef.Entity;
            set => _divisionRef.Entity = value;
        }

        [Column(Name = "schedule_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ScheduleTypeId { get; set; }

        [Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        /// <summary>
        /// DefaultValue is component metadata and does not assign the property; the value is 0 on a
        /// new object only because byte defaults to 0.
        /// </summary>
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        [DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        public Schedule()
        {
            _scheduleItems = new EntitySet<ScheduleItem>();
            // EntityRef is a struct, so default gives an empty reference whose Entity is null
            // until loaded or set.
            _divisionRef = default;
        }
    }
}
