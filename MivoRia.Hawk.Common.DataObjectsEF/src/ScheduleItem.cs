/*
 * Maps a schedule_item row that belongs to a Schedule through ScheduleId and describes when it
 * applies: optional bit masks for month, week of year, week of month, day of month, day of week,
 * hour and minute, an optional date range, an optional minute-of-day window, and a free-text
 * intervals string.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("schedule_item")]
    public class ScheduleItem : IDataObject , IChangeAndCreateDate , ICreateDate
    {

        /// <summary>
        /// No setter, so no column is mapped; it widens the int Id to long.
        /// </summary>
        public long ChangeLogId
        {
            get { return this.Id; }
        }

        [Column("name")]
        public string Name { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("schedule_id")]
        public int ScheduleId { get; set; }

        /// <summary>
        /// Each mask type is sized to its unit: short for months, long for weeks of the year and
        /// minutes of the hour, byte for weeks of the month and days of the week, and int for days
        /// of the month and hours.
        /// </summary>
        [Column("month_of_year_bit_flags")]
        public short? MonthOfYearBitFlags { get; set; }

        [Column("week_of_year_bit_flags")]
        public long? WeekOfYearBitFlags { get; set; }

        [Column("week_of_month_bit_flags")]
        public byte? WeekOfMonthBitFlags { get; set; }

        [Column("day_of_month_bit_flags")]
        public int? DayOfMonthBitFlags { get; set; }

        [Column("day_of_week_bit_flags")]
        public byte? DayOfWeekBitFlags { get; set; }

        [Column("hour_of_day_bit_flags")]
        public int? HourOfDayBitFlags { get; set; }

        [Column("minute_of_hour_bit_flags")]
        public long? MinuteOfHourBitFlags { get; set; }

        [Column("range_start")]
        public DateTime? RangeStart { get; set; }

        [Column("range_end")]
        public DateTime? RangeEnd { get; set; }

        /// <summary>
        /// Start and end are nullable shorts, and nothing here checks their order or range.
        /// </summary>
        [Column("minute_of_day_start")]
        public short? MinuteOfDayStart { get; set; }

        [Column("minute_of_day_end")]
        public short? MinuteOfDayEnd { get; set; }

        [Column("schedule_intervals")]
        public string ScheduleIntervals { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
