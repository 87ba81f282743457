/*
 * Holds a test's schedule, grouping, alerting and labelling data behind two views of the same
 * state. The public properties expose collections as read-only types, and the explicit
 * ITestManagementMutable members hand out the same underlying List and Dictionary objects so they
 * can be edited in place. Assigning a collection through either view goes through the public
 * setter, which copies the input into a fresh list or dictionary and keeps null as null. Scalar
 * members of both views read and write the same auto-properties, so no call order is needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.ValueTypes;
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Domain.Entities.Test.Models;

internal class TestManagement : ITestManagement, ITestManagementMutable
{
    /// <summary>
    /// Backing stores for the collection properties. Their setters are private, so a new instance
    /// arrives only through the copying public setters, while the stored instance itself is handed
    /// out for mutation by the ITestManagementMutable getters.
    /// </summary>
    protected List<IAlertGroupItem> AlertGroupItemsMutable { get; private set; }
    protected List<ICustomDataElement> CustomTestDataElementsMutable { get; private set; }
    protected Dictionary<string, int> DictionaryDivisionInsightIndicatorsMutable { get; private set; }
    protected Dictionary<string, int> DictionaryDivisionInsightTracepointsMutable { get; private set; }
    protected List<IMultiTestType> MultiTestInfoMutable { get; private set; }
    protected List<ILabel> LabelsMutable { get; private set; }

    public AvailableApiTransactionScriptType? ApiTransactionScriptType { get; set; }
    public DateTime ActualRuntime { get; set; }
    public TimeSpan ActualRuntimeSpanOffset { get; set; }
    public short ContinuousFrequencyMSec { get; set; }
    public DateTime CreationTime { get; set; }
    /// <summary>
    /// The getter returns the stored list itself, not a copy, so edits made through
    /// ITestManagementMutable.CustomTestDataElements show up here. The setter copies, so if a
    /// caller assigns a three-item list and then clears it, this property still reads back three
    /// items.
    /// </summary>
    public IReadOnlyList<ICustomDataElement> CustomTestDataElements { get => CustomTestDataElementsMutable; set => CustomTestDataElementsMutable = value is null ? null : [.. value]; }
    public DateTime ExpectedRuntime { get; set; }
    public int GroupNumber { get; set; }
    public bool IsUsingCloudStorageOverride { get; set; }
    public AvailableMonitorTypeFlags MonitorTypeBitFlags { get; set; }
    public DateTime ReportWindowTime { get; set; }
    public int RunMinutesFrequency { get; set; }
    public ZoneRegex? ZoneRegexSettings { get; set; }

    public LocationId NodeLocationId { get; set; }
    public AvailableTestType TestTypeId { get; set; }
    public DivisionId DivisionId { get; set; }

    public IReadOnlyList<IAlertGroupItem> AlertGroupItems { get => AlertGroupItemsMutable; set => AlertGroupItemsMutable = value is null ? null : [.. value]; }
    /// <summary>
    /// ToDictionary builds the copy with the default string comparer, so a source created with a
    /// case-insensitive comparer loses that behavior: after copying, a key stored as "abc" is no
    /// longer found by a lookup for "ABC".
    /// </summary>
    public IReadOnlyDictionary<string, int> DictionaryDivisionInsightIndicators { get => DictionaryDivisionInsightIndicatorsMutable; set => DictionaryDivisionInsightIndicatorsMutable = value is null ? null : value.ToDictionary(pair => pair.Key, pair => pair.Value); }
    public IReadOnlyDictionary<string, int> DictionaryDivisionInsightTracepoints { get => DictionaryDivisionInsightTracepointsMutable; set => DictionaryDivisionInsightTracepointsMutable = value is null ? null : value.ToDictionary(pair => pair.Key, pair => pair.Value); }

    public IReadOnlyList<IMultiTestType> MultiTestInfo { get => MultiTestInfoMutable; set => MultiTestInfoMutable = value is null ? null : [.. value]; }
    public IReadOnlyList<ILabel> Labels { get => LabelsMutable; set => LabelsMutable = value is null ? null : [.. value]; }

    #region ITestManagementMutable
    AvailableApiTransactionScriptType? ITestManagementMutable.ApiTransactionScriptType { get => ApiTransactionScriptType; set => ApiTransactionScriptType = value; }
    DateTime ITestManagementMutable.ActualRuntime { get => ActualRuntime; set => ActualRuntime = value; }
    TimeSpan ITestManagementMutable.ActualRuntimeSpanOffset { get => ActualRuntimeSpanOffset; set => ActualRuntimeSpanOffset = value; }
    short ITestManagementMutable.ContinuousFrequencyMSec { get => ContinuousFrequencyMSec; set => ContinuousFrequencyMSec = value; }
    DateTime ITestManagementMutable.CreationTime { get => CreationTime; set => CreationTime = value; }
    /// <summary>
    /// Goes through the public setter, so the assigned IList is copied. The value must also
    /// implement IReadOnlyList&lt;ICustomDataElement&gt;, as List&lt;T&gt; and arrays do, or the
    /// cast throws InvalidCastException. Null passes the cast and leaves the property null.
    /// </summary>
    IList<ICustomDataElement> ITestManagementMutable.CustomTestDataElements { get => CustomTestDataElementsMutable; set => CustomTestDataElements = (IReadOnlyList<ICustomDataElement>)value; }
    DateTime ITestManagementMutable.ExpectedRuntime { get => ExpectedRuntime; set => ExpectedRuntime = value; }
    int ITestManagementMutable.GroupNumber { get => GroupNumber; set => GroupNumber = value; }
    bool ITestManagementMutable.IsUsingCloudStorageOverride { get => IsUsingCloudStorageOverride; set => IsUsingCloudStorageOverride = value; }
    AvailableMonitorTypeFlags ITestManagementMutable.MonitorTypeBitFlags { get => MonitorTypeBitFlags; set => MonitorTypeBitFlags = value; }
    DateTime ITestManagementMutable.ReportWindowTime { get => ReportWindowTime; set => ReportWindowTime = value; }
    int ITestManagementMutable.RunMinutesFrequency { get => RunMinutesFrequency; set => RunMinutesFrequency = value; }
    ZoneRegex? ITestManagementMutable.ZoneRegexSettings { get => ZoneRegexSettings; set => ZoneRegexSettings = value; }
    
    LocationId ITestManagementMutable.NodeLocationId { get => NodeLocationId; set => NodeLocationId = value; }
    AvailableTestType ITestManagementMutable.TestTypeId { get => TestTypeId; set => TestTypeId = value; }
    DivisionId ITestManagementMutable.DivisionId { get => DivisionId; set => DivisionId = value; }

    /// <summary>
    /// Same cast-then-copy path as the other list members: assigning a List&lt;IAlertGroupItem&gt;
    /// stores a new list with the same items, not the caller's instance.
    /// </summary>
    IList<IAlertGroupItem> ITestManagementMutable.AlertGroupItems { get => AlertGroupItemsMutable; set => AlertGroupItems = (IReadOnlyList<IAlertGroupItem>)value; }
    /// <summary>
    /// Dictionary&lt;string, int&gt; implements IReadOnlyDictionary&lt;string, int&gt;, so
    /// assigning one passes the cast and is copied with the default comparer. An IDictionary
    /// implementation without that interface makes the cast throw.
    /// </summary>
    IDictionary<string, int> ITestManagementMutable.DictionaryDivisionInsightIndicators { get => DictionaryDivisionInsightIndicatorsMutable; set => DictionaryDivisionInsightIndicators = (IReadOnlyDictionary<string, int>)value; }
    IDictionary<string, int> ITestManagementMutable.DictionaryDivisionInsightTracepoints { get => DictionaryDivisionInsightTracepointsMutable; set => DictionaryDivisionInsightTracepoints = (IReadOnlyDictionary<string, int>)value; }

    IList<IMultiTestType> ITestManagementMutable.MultiTestInfo { get => MultiTestInfoMutable; set => MultiTestInfo = (IReadOnlyList<IMultiTestType>)value; }
    IList<ILabel> ITestManagementMutable.Labels { get => LabelsMutable; set => Labels = (IReadOnlyList<ILabel>)value; }
    #endregion
}
