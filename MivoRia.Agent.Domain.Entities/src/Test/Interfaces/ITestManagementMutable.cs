/*
 * Declares a settable contract for a test's scheduling and management data: run times and an
 * offset, frequencies, division and location identifiers, alert groups, labels, custom data
 * elements and multi-test entries. It has only properties, so implementers hold all of the state
 * and decide whether values are checked.
 */
#region Using Directives

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.Entities.Test.ValueTypes;

#endregion

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

public interface ITestManagementMutable
{
    DateTime ActualRuntime { get; set; }
    TimeSpan ActualRuntimeSpanOffset { get; set; }
    AvailableApiTransactionScriptType? ApiTransactionScriptType { get; set; }
    DateTime ExpectedRuntime { get; set; }
    IList<IAlertGroupItem> AlertGroupItems {get; set;}
    /// <summary>
    /// Being a short, this value tops out at 32767, which is about 32.8 seconds if counted in
    /// milliseconds.
    /// </summary>
    short ContinuousFrequencyMSec { get; set; }
    DateTime CreationTime { get; set; }
    IDictionary<string, int> DictionaryDivisionInsightIndicators { get; set; }
    IDictionary<string, int> DictionaryDivisionInsightTracepoints { get; set; }
    [CpValueType(null)]
    DivisionId DivisionId { get; set; }
    int GroupNumber { get; set; }
    bool IsUsingCloudStorageOverride { get; set; }
    IList<ICustomDataElement> CustomTestDataElements { get; set; }
    AvailableMonitorTypeFlags MonitorTypeBitFlags { get; set; }
    DateTime ReportWindowTime { get; set; }
    /// <summary>
    /// Tagged with the "Minutes" value type, while DivisionId, ZoneRegexSettings and NodeLocationId
    /// carry a null one.
    /// </summary>
    [CpValueType("Minutes")]
    int RunMinutesFrequency { get; set; }
    [CpValueType(null)]
    ZoneRegex? ZoneRegexSettings { get; set; }
    [CpValueType(null)]
    LocationId NodeLocationId { get; set; }
    AvailableTestType TestTypeId { get; set; }
    
    IList<IMultiTestType> MultiTestInfo { get; set; }
    IList<ILabel> Labels { get; set; }
}
