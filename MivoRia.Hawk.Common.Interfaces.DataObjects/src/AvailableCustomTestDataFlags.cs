/*
 * The low codes 0 to 13 are plain sequential numbers, not separate bits (3 equals 1 | 2). The last
 * three members are single bits 0x1000, 0x2000 and 0x4000, which lie above all the low codes. One
 * low code can therefore be or'ed with them: FormatJson | IncludeInRequest gives 0x1007.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
public enum AvailableCustomTestDataFlags
{
None = 0,
FormatHttpHeaderKey = 1,
MetricCounter = 2,
ChildrenChecking = 3,
MetricTimingSeconds = 4,
MetricTimingMicroSeconds = 5,
ForGlimpseFlex = 6,
FormatJson = 7,
        // members the BackEndDataObjects code (022/084) uses
        ApplyInsightDimensionsToChildren = 8,
        DataFormatHTTPHeaderKey = 9,
        DataFormatUsePathJSON = 10,
        MetricIsCounter = 11,
        MetricIsMicroSeconds = 12,
        MetricIsSeconds = 13,
        // names used by the Hawk synthetic library (009)
        IncludeInRequest = 0x1000, IncludeInResponse = 0x2000, ApplyForOnlyFirstOccurrence = 0x4000
    }
}
