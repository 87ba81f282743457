using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the Comparative Times that can be assigned.
/// </summary>
public enum AvailableComparativeTimeLookbackType
{
/// <summary>
/// Implicit numbers 0 to 5; MinutesPrior and CalendarDaysPrior have no Display attribute, so any
/// localized label lookup finds none for them.
/// </summary>
[Display(Name = nameof(LocalizedStrings.HoursPrior), ResourceType = typeof(LocalizedStrings))]
HoursPrior,
[Display(Name = nameof(LocalizedStrings.DaysPrior), ResourceType = typeof(LocalizedStrings))]
DaysPrior,
[Display(Name = nameof(LocalizedStrings.WeeksPrior), ResourceType = typeof(LocalizedStrings))]
WeeksPrior,
[Display(Name = nameof(LocalizedStrings.MonthsPrior), ResourceType = typeof(LocalizedStrings))]
MonthsPrior,
// Added at the end due to DB restrictions.
MinutesPrior,
CalendarDaysPrior
}
}
