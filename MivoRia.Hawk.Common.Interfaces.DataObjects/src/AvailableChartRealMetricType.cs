/*
 * Real user monitoring metric codes, set explicitly from None at 0 to TimeToFirstByteTimePage at
 * 66. No member has 15, so casting 15 gives an unnamed value.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the available chart metric types.
/// </summary>
public enum AvailableChartRealMetricType
{
None = 0,
ExitToEntryTime = 1,
ExitToOnLoadTime = 2,
EntryToOnLoadTime = 3,
RedirectRequestCount = 4,
DnsLookupTime = 5,
FullConnectTime = 6,
ConnectTime = 7,
SslTime = 8,
WaitTime = 9,
LoadTime = 10,
ResponseTime = 11,
DomInteractiveTime = 12,
DomLoadedTime = 13,
DocumentCompleteTime = 14,
JSErrorsPerPageCount = 16,
UniqueVisitCount = 17,
PageViewsCount = 18,
PagesPerVisitCount = 19,
BounceCount = 20,
BounceRate = 21,
ContentLoadTime = 22,
RedirectTime = 23,
Revenue = 24,
ConversionCount = 25,
ItemsSoldCount = 26,
ConversionRate = 27,
BounceRatePerAverageDocumentCompleteTime = 28,
ConversionRatePerAverageDocumentCompleteTime = 29,
RevenueRatePerAverageDocumentCompleteTime = 30,
PageViewRatePerAverageDocumentCompleteTime = 31,
TimeToFirstByte = 32,
ProcessTime = 33,
AppearTime = 34,
WireTime = 35,
ClientTime = 36,
CrashCount = 37,
MemoryWarningCount = 38,
ScreenViewsCount = 39,
ScreenPerVisitCount = 40,
RequestCount = 41,
SublevelRequestCount = 42,
TotalAjaxTime = 43,
VisuallyCompleteTime = 44,
WaterfallsCount = 45,
/// <summary>
/// The average forms get their own codes, 46 to 51, with no fixed offset from the base metric.
/// DnsLookupTime is 5 and its average is 46, while ConnectTime is 7 and its average is 47.
/// </summary>
DnsLookupTimeAvg = 46,		
ConnectTimeAvg = 47,		
SslTimeAvg = 48	,
WaitTimeAvg = 49,	
LoadTimeAvg = 50,
ResponseTimeAvg = 51,
	
NetworkErrors = 52,

/// <summary>
/// Later additions continue the sequence without gaps from 52 to 66, so a new member would take 67.
/// </summary>
FirstPaint = 53,
FirstContentfulPaint = 54,

TimeToInteractive = 55,
FirstInputDelay = 56,

EngagementTime = 57,
FirstEngagement = 58,

PageAborts = 59,

FullyLoadedMark= 60,
FullyVisibleMark= 61,
AboveTheFoldMark= 62,
TimeToUserActionMark= 63,
TimeonPage = 64,
 AverageFramesPerSecond= 65,
TimeToFirstByteTimePage= 66
}
}
