/*
 * Maps a row of the schedule table: a named schedule that belongs to a division. Its schedule
 * items load through an EntitySet and its division through an EntityRef. Both associations use
 * Storage fields, so LINQ to SQL fills them directly, and the set is created up front so that
 * ScheduleItems is never null. Id and CreateDate are generated by the database and copied back on
 * insert.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table( Name = "schedule" )]
    public class Schedule : IDataObject , IChangeAndCreateDate
    {
        #region IDataObject Members

        /// <summary>
        /// Unmapped; it widens the int Id to long, so Id 7 gives 7L.
        /// </summary>
        public long ChangeLogId
        {
            get { return Id; }
        }
        [Column( Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert )]
        public int Id { get; set; }
        [Column( Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public int DivisionId { get; set; }
        [Column( Name = "schedule_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public byte ScheduleTypeId { get; set; }
        [Column( Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public string Name { get; set; }

        private EntitySet<ScheduleItem> _scheduleItems = new EntitySet<ScheduleItem>();
        /// <summary>
        /// OtherKey joins this schedule's Id to ScheduleItem.ScheduleId.
        /// </summary>
        [Association( Storage = "_scheduleItems", OtherKey = "ScheduleId" )]
        public EntitySet<ScheduleItem> ScheduleItems
        {
            get { return _scheduleItems; }
            // Assign copies the incoming items into the existing set rather than swapping the
            // instance that the Storage mapping uses.
            set { _scheduleItems.Assign( value ); }
        }

        private EntityRef<Division> _divisionRef = new EntityRef<Division>();
        /// <summary>
        /// Only ThisKey is given, so DivisionId is matched against Division's primary key; with
        /// deferred loading on, the EntityRef loads the division when it is first read.
        /// </summary>
        [Association( Storage = "_divisionRef", ThisKey = "DivisionId" )]
        public Division Division
        {
            get { return _divisionRef.Entity; }
            set { _divisionRef.Entity = value; }
        }
        /// <summary>
        /// DefaultValue is descriptive metadata and assigns nothing; a new instance holds 0 because
        /// that is byte's default.
        /// </summary>
        [Column( Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        [DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }


        #endregion

        #region IChangeAndCreateDate Members

        [Column( Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        [Column( Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }
        [Column( Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
        [Column( Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        #endregion
    }
}
