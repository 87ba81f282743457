/*
 * Maps a row of schedule_item, one entry of a schedule. It holds nullable bit-flag masks for each
 * calendar unit, an optional date range, and an optional start and end minute. ScheduleId links it
 * to its Schedule: the EntityRef here reads the parent, and Schedule.ScheduleItems reads the same
 * rows from the other side. Id and CreateDate are generated by the database and copied back on
 * insert.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table( Name = "schedule_item" )]
    public class ScheduleItem : IDataObject , IChangeAndCreateDate
    {
        #region IDataObject Members
        /// <summary>
        /// Unmapped; it widens the int Id to long.
        /// </summary>
        public long ChangeLogId
        {
            get { return Id; }
        }
        [Column( Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public string Name { get; set; }
        [Column( Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert )]
        public int Id { get; set; }
        /// <summary>
        /// INT and required, to match Schedule.Id, which both this reference and the parent's
        /// ScheduleItems join on.
        /// </summary>
        [Column( Name = "schedule_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public int ScheduleId { get; set; }

        private EntityRef<Schedule> _scheduleRef = new EntityRef<Schedule>();
        /// <summary>
        /// With only ThisKey set, ScheduleId is compared with Schedule's primary key, Id.
        /// </summary>
        [Association( Storage = "_scheduleRef", ThisKey = "ScheduleId" )]
        public Schedule Schedule
        {
            get { return _scheduleRef.Entity; }
            set { _scheduleRef.Entity = value; }
        }
        /// <summary>
        /// The mask widths differ by column: 16 bits for months, 64 for weeks of the year, 8 for
        /// weeks of the month and days of the week, 32 for days of the month and hours, and 64 for
        /// minutes. Each mask may be null.
        /// </summary>
        [Column( Name = "month_of_year_bit_flags", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged )]
        public short? MonthOfYearBitFlags { get; set; }
        [Column( Name = "week_of_year_bit_flags", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged )]
        public long? WeekOfYearBitFlags { get; set; }
        [Column( Name = "week_of_month_bit_flags", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
        public byte? WeekOfMonthBitFlags { get; set; }
        [Column( Name = "day_of_month_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
        public int? DayOfMonthBitFlags { get; set; }
        [Column( Name = "day_of_week_bit_flags", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
        public byte? DayOfWeekBitFlags { get; set; }
        [Column( Name = "hour_of_day_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
        public int? HourOfDayBitFlags { get; set; }
        [Column( Name = "minute_of_hour_bit_flags", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged )]
        public long? MinuteOfHourBitFlags { get; set; }
        /// <summary>
        /// Either end of the range may be stored as NULL independently of the other.
        /// </summary>
        [Column( Name = "range_start", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public DateTime? RangeStart { get; set; }
        [Column( Name = "range_end", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public DateTime? RangeEnd { get; set; }
        /// <summary>
        /// SMALLINT caps each value at 32767, which is more than the 1440 minutes in a day.
        /// </summary>
        [Column( Name = "minute_of_day_start", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged )]
        public short? MinuteOfDayStart { get; set; }
        [Column( Name = "minute_of_day_end", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged )]
        public short? MinuteOfDayEnd { get; set; }

        #endregion


        #region IChangeAndCreateDate Members

        /// <summary>
        /// The change and create columns are excluded from the optimistic-concurrency check.
        /// </summary>
        [Column( Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
        public DateTime ChangeDate { get; set; }
        [Column( Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
        public int? ChangeContactId { get; set; }
        [Column( Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
        public DateTime CreateDate { get; set; }
        [Column( Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
        public int? CreateContactId { get; set; }

        #endregion
    }
}
