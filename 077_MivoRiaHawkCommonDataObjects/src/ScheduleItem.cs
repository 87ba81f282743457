/*
 * Maps one row of schedule_item through LINQ to SQL, an entry of the schedule whose Id equals
 * ScheduleId. Its timing is held as nullable bit-flag columns for month, week, day, hour and
 * minute, plus an optional date range and a start and end minute of day, all stored as given with
 * no checks in this class. The Schedule property is the other end of Schedule.ScheduleItems and
 * joins on the same key.
 */
using System;
using System.Data.Linq;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "schedule_item")]
    public class ScheduleItem : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// Storage for the Schedule association; LINQ to SQL writes here directly instead of
        /// calling the setter.
        /// </summary>
        private EntityRef<Schedule> _scheduleRef;
        public long ChangeLogId => Id;
        [Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "schedule_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int ScheduleId { get; set; }

        /// <summary>
        /// The setter only stores the reference; it writes nothing to ScheduleId and does not add
        /// this item to the schedule's ScheduleItems.
        /// </summary>
        [Association(Storage = "_scheduleRef", ThisKey = "ScheduleId")]
        public Schedule Schedule
        {
            get => _scheduleRef.Entity;
            set => _scheduleRef.Entity = value;
        }

        /// <summary>
        /// SMALLINT maps to signed short, 16 bits; with bit 15 set the value reads as negative, for
        /// example (short)(1 &lt;&lt; 15) is -32768.
        /// </summary>
        [Column(Name = "month_of_year_bit_flags", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? MonthOfYearBitFlags { get; set; }

        /// <summary>
        /// BIGINT gives 64 bits, and bit 63 set makes the long negative.
        /// </summary>
        [Column(Name = "week_of_year_bit_flags", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public long? WeekOfYearBitFlags { get; set; }

        [Column(Name = "week_of_month_bit_flags", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? WeekOfMonthBitFlags { get; set; }

        [Column(Name = "day_of_month_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DayOfMonthBitFlags { get; set; }

        [Column(Name = "day_of_week_bit_flags", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? DayOfWeekBitFlags { get; set; }

        [Column(Name = "hour_of_day_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? HourOfDayBitFlags { get; set; }

        /// <summary>
        /// BIGINT gives 64 bits, so if each bit marks one minute of an hour, all 60 fit.
        /// </summary>
        [Column(Name = "minute_of_hour_bit_flags", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public long? MinuteOfHourBitFlags { get; set; }

        /// <summary>
        /// Both range ends are nullable and independent; nothing here orders them.
        /// </summary>
        [Column(Name = "range_start", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? RangeStart { get; set; }

        [Column(Name = "range_end", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? RangeEnd { get; set; }

        /// <summary>
        /// SMALLINT holds up to 32767, so a minute count within one day, at most 1439 when counted
        /// from midnight, fits.
        /// </summary>
        [Column(Name = "minute_of_day_start", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? MinuteOfDayStart { get; set; }

        [Column(Name = "minute_of_day_end", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? MinuteOfDayEnd { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        public ScheduleItem()
        {
            _scheduleRef = default;
        }
    }
}
