using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.ValueTypes;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
/// Scheduling, grouping and ownership data shared by every check type, all read from the synthetic
/// node test record.
/// </summary>
[SourceEntityMapping(typeof(ISyntheticNodeTest))]
public interface ITestManagement
{
    #region Instance Properties

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       Sourced from <see cref="ISyntheticNodeTest.ActualRuntime" />, expresses the UTC time of the last execution.
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.ActualRuntime))]
    DateTime ActualRuntime { get; }

    /// <summary>
    /// This offset goes with ActualRuntime, which is stored as UTC.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.ActualRuntimeSpanOffset))]
    TimeSpan ActualRuntimeSpanOffset { get; }

    /// <summary>
    /// Null when the check uses no API transaction script.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.ApiTransactionScriptType))]
    AvailableApiTransactionScriptType? ApiTransactionScriptType { get; }

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       Represents the next expected <see cref="DateTime" /> of the <see cref="ITest" />.<br />
    ///       The default interval is every <c>5</c> minutes.
    ///     </para>
    ///       </description>
    ///       <description>
    ///     <para>
    ///       Handled by the <see cref="ActualRuntime" /> and <see cref="RunMinutesFrequency" /> offset.
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.ExpectedRuntime))]
    DateTime ExpectedRuntime { get; }

    /// <summary>
    /// Alert group items attached to the check, as a read-only list.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.ListAlertGroupItems))]
    // ReSharper disable once UnusedMemberInSuper.Global
    IReadOnlyList<IAlertGroupItem> AlertGroupItems { get; }

    /// <summary>
    ///     Gets the <see cref="ContinuousFrequencyMSec" /> which specifies the rate of continuous <see cref="ITest" />'s.<br />
    ///     Example: <list type="bullet">
    ///         <item>
    ///             <description>A <see cref="ContinuousFrequencyMSec" /> value of <c>5000</c> will specify an rate of 5 seconds for a continuous <see cref="ITest" /></description>
    ///         </item>
    ///     </list>
    /// </summary>
    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       This value is intended to be specified for continuous tests, so that instead of having <br />
    ///       One specified <see cref="ExpectedRuntime" />, <br />
    ///       Tests will instead constantly repeat with a defined millisecond frequency <see cref="ContinuousFrequencyMSec" />.
    ///     </para>
    ///       </description>
    ///         <description>
    ///     <para>
    ///       This value can be between <c>1000</c> and <c>30000</c>. <br />
    ///       By default, or when this value is zero (<c>0</c>) or less than the minimum, <br />
    ///       The continuous test will Execute every <c>1000</c> ms.
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.ContinuousFrequencyMSec))]
    short ContinuousFrequencyMSec { get; }

    // ReSharper disable once UnusedMember.Global
    DateTime CreationTime { get; }

    /// <summary>
    /// Maps an indicator key to an int value.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.DictionaryDivisionInsightIndicators))]
    // ReSharper disable once UnusedMemberInSuper.Global
    IReadOnlyDictionary<String, Int32> DictionaryDivisionInsightIndicators { get; }

    /// <summary>
    /// Maps a tracepoint key to an int value, in the same shape as the indicators dictionary.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.DictionaryDivisionInsightTracepoints))]
    // ReSharper disable once UnusedMember.Global
    IReadOnlyDictionary<String, Int32> DictionaryDivisionInsightTracepoints { get; }

    /// <inheritdoc cref="SyntheticNode.DivisionId" />
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.DivisionId))]
    [CpValueType(null)]
    DivisionId DivisionId { get; }

    /// <summary>
    /// This is an int in the domain but is exported as a MonitorSetId value type.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.GroupNumber))]
    [CpValueType(nameof(MonitorSetId))]
    int GroupNumber { get; }

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       True when the <see cref="ITest" /> has <see cref="ListFileReferences" /> that are configured to be stored by the MivoRia
    ///       Cloud
    ///     </para>
    ///       </description>
    ///       <description>
    ///     <para>
    ///       False when the <see cref="ITest" /> has <see cref="ListFileReferences" /> that are configured to be stored locally by Hawk
    ///       in its configured local cache
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.IsUsingCloudStorageOverride))]
    // ReSharper disable once UnusedMember.Global
    bool IsUsingCloudStorageOverride { get; }

    // ReSharper disable once UnusedMember.Global
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.ListCustomTestDataElements))]
    IReadOnlyList<ICustomDataElement> CustomTestDataElements { get; }

    /// <summary>
    /// Flags enum, so several monitor types can be set at once.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.MonitorTypeBitFlags))]
    // ReSharper disable once UnusedMember.Global
    AvailableMonitorTypeFlags MonitorTypeBitFlags { get; }

    /// <summary>
    ///     Gets the <see cref="ReportWindowTime" /> which specifies the Fixed Reporting Window Time for the <see cref="ITest" />. <br />
    ///     Example: <list type="bullet">
    ///         <item>
    ///             <description>A <see cref="ReportWindowTime" /> of <c>2025-11-17 10:30 AM UTC</c> will schedule the test to execute in the window starting at that time.</description>
    ///         </item>
    ///     </list>
    /// </summary>
    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       This value specifies the first reporting window to be used for the test. <br />
    ///       Between execution, the scheduled <see cref="ExpectedRuntime" /> isn't left to run to whichever timing offset is divisble by <see cref="RunMinutesFrequency" /> <br />
    ///       Instead, our <see cref="AvailableInstrument" />* queries for tests where their <see cref="ReportWindowTime" /> and duration between falls between <br />
    ///       the present time <see cref="DateTime.UtcNow" />. Continuous tests will schedule for their minimum runtime attribute <see cref="RunMinutesFrequency" /> regardless. <br />
    ///     </para>
    ///       </description>
    ///         <description>
    ///     <para>
    ///       Tests will instead constantly repeat with a defined millisecond frequency <see cref="ContinuousFrequencyMSec" />.
    ///     </para>
    ///       </description>
    ///     <description>
    ///         <para>
    ///           A <see cref="ReportWindowTime"/> value will be used by the associated <see cref="ISyntheticNode"/> configuration to determine the first test execution time.
    ///         </para>
    ///     </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.ReportWindowTime))]
    DateTime ReportWindowTime { get; }

    /// <summary>
    /// Exported as Minutes. For example, the documented default of 5 means the next ExpectedRuntime
    /// lands 5 minutes after ActualRuntime.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.RunMinutesFrequency))]
    [CpValueType(nameof(Minutes))]
    int RunMinutesFrequency { get; }

    /// <summary>
    /// The zone pattern is combined with the regex flag and the is-regex indicator. When the
    /// pattern is not in regex form it is not treated as a regular expression.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.SelfZonePattern)
        , RelatedProperty1 = nameof(ISyntheticNodeTest.SelfZoneRegexFlag)
        , RelatedProperty2 = nameof(ISyntheticNodeTest.IsSelfZonePatternInRegexFormat))]
    [CpValueType(null)]
    ZoneRegex? ZoneRegexSettings { get; }

    /// <inheritdoc cref="SyntheticNode.SyntheticLocationId" />
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.SyntheticLocationId))]
    [CpValueType(null)]
    LocationId NodeLocationId { get; }

    /// <summary>
    /// This selects which of the check-specific interfaces applies to the record.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.TestTypeId))]
    AvailableTestType TestTypeId { get; }

    /// <remarks>
    ///     Source: <see cref="ISyntheticNodeTest.ListNodeToNodeInfo" />
    /// </remarks>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.ListNodeToNodeInfo))]
    IReadOnlyList<IMultiTestType> MultiTestInfo { get; }

    /// <summary>
    /// Labels in feed order. A key can carry several values.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.ListLabels))]
    // ReSharper disable once UnusedMember.Global
    // ReSharper disable once UnusedMemberInSuper.Global
    IReadOnlyList<ILabel> Labels { get; }

    #endregion
}
