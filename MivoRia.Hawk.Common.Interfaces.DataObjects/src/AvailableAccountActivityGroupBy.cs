/*
 * Names the groupings available for account activity data, from Month through
 * AccountDailyActivity.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
   public enum AvailableAccountActivityGroupBy
   {
      Month,
      Test,
      DistinctTests,
      TimeRange,
      TestByDay,
      SingleTestByDay,
      AccountDailyActivity,
   }
}
