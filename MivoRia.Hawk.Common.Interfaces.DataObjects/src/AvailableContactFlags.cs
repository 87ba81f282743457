/*
 * Bit flags for contact settings and report subscriptions. Each member is a single bit from 1 up
 * to 131072, so they combine with bitwise or. For example, LockedToDashboard |
 * WaterfallOpensInNewTab is 3.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Stores the flags that can be attributed to a contact.
/// </summary>
[System.Flags]
public enum AvailableContactFlags
{
None = 0,
LockedToDashboard = 1,
WaterfallOpensInNewTab = 2,
SubscribeNodeRunRate = 4,
ViewAllTestsForRestrictedContact = 8,
SubscribeOverviewReportPerformance = 16, 
SubscribePreAggregatedPerformanceOverviewReport = 32, 
SubscribeDataviewAggregatedOverviewReport = 64, 
SubscribeOverviewReportTransaction = 128 , 
SubscribeClientAccountActivity = 256 , 
SubscribeDivisionAccountActivity = 512, 
SubscribeClientsActivity = 1024, 
SubscribeTrialUsage = 2048, 
SubscribeClientsContractSummary = 4096, 
SubscribeNonTrialUsage = 8192, 
SubscribeUserList = 16384, 
SubscribePointsUsage = 32768,
/// <summary>
/// These two take bits 16 and 17; the next free bit is 262144.
/// </summary>
IsNewUIEnabled = 65536,
ViewAllRumAppsForRestrictedContact = 131072
}
}
