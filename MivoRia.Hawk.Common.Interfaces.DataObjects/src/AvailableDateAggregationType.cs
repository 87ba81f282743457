/*
 * Date aggregation codes set explicitly from 0 to 62 with no gaps. Names that read alike carry
 * different values: Minutes5 is 4, Minute05 is 58 and Minute5 is 62, so they never compare equal.
 * Compare against the exact member expected.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Specifies how should the dates be aggregated.
/// </summary>
public enum AvailableDateAggregationType
{
None = 0,
Total= 1,
HourOfDay = 2,
DayOfWeek = 3,
Minutes5 = 4,
Minutes10 =  5,
Minutes15 = 6,
Minutes30 = 7,
Hour = 8,
Day = 9,
/// <summary>
/// Minutes1 sits at 10, after Day at 9, so sorting by value does not sort by interval length.
/// </summary>
Minutes1 = 10,
Hours2 = 11,
Hours3 = 12,
Hours4 = 13,
Hours6 = 14,
Hours8 = 15,
Hours12 = 16,
Week = 17,
MinuteOfHour = 18, 
Minute5OfHour = 19,
DayOfWeekHourOfDay = 20,
DayOfWeekMinute5OfHour = 21,
WeekMoving = 22,
/// <summary>
/// Millisecond, Second and Microsecond, at 23 to 25, come after coarser units, so numeric order
/// does not follow time span.
/// </summary>
Millisecond = 23,
Second = 24,
Microsecond = 25,
        // members the BackEndDataObjects code (022/084) uses
        ByAM_PM = 26,
        ByDate = 27,
        ByDateAndHalfHour = 28,
        ByDateAndHour = 29,
        ByDateAndHourAndFifteenMinutes = 30,
        ByDateAndHourAndFiveMinutes = 31,
        ByDateAndHourAndFourMinutes = 32,
        ByDateAndHourAndSixMinutes = 33,
        ByDateAndHourAndTenMinutes = 34,
        ByDateHourAndMinutes = 35,
        ByDateTimeHourWithMaxDate = 36,
        ByDayOfWeek = 37,
        ByDayOfWeekAndFiveMinutesOfHour = 38,
        ByDayOfWeekAndHourOfDay = 39,
        ByEightHours = 40,
        ByFiveMinutesOfHour = 41,
        ByFourHours = 42,
        ByHourOfDay = 43,
        ByMinutesOfHour = 44,
        BySixHours = 45,
        ByThreeHours = 46,
        ByTwoHours = 47,
        /// <summary>
        /// Day01 at 48 and Day at 9 are distinct values, as are Hour at 8, Hour01 at 49 and Hourly
        /// at 56.
        /// </summary>
        Day01 = 48,
        Hour01 = 49,
        Hour02 = 50,
        Hour03 = 51,
        Hour04 = 52,
        Hour06 = 53,
        Hour08 = 54,
        Hour12 = 55,
        Hourly = 56,
        Minute01 = 57,
        Minute05 = 58,
        Minute10 = 59,
        Minute15 = 60,
        Minute30 = 61,
        Minute5 = 62
    }
}
