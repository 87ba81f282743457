/*
 * Gathers the scheduling and ownership data that travels with a synthetic test: expected and
 * actual run times with an offset, report window time, division, monitor set group, location, test
 * type, monitor type flags, alert groups, custom data elements and per-division insight lookups.
 * ITestManagement exposes these as getters mapped onto ISyntheticNodeTest, with read-only lists
 * and dictionaries. ITestManagementMutable exposes setters and swaps those for IList and
 * IDictionary so callers can fill them in place. Several members combine or rename source
 * properties, so the attributes, not the member names, show where each value comes from.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Test.ValueTypes;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
    /// <summary>
    /// Each getter's attribute names the ISyntheticNodeTest property it reads. DivisionId,
    /// ZoneRegexSettings and NodeLocationId carry CpValueType(null) in both forms.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest))]
    public interface ITestManagement
    {
        /// <summary>
        /// ISyntheticNodeTest.ActualRuntime
        /// </summary>

        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "ActualRuntime")]
        DateTime ActualRuntime { get; }

        /// <summary>
        /// ISyntheticNodeTest.ActualRuntimeSpanOffset
        /// </summary>

        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "ActualRuntimeSpanOffset")]
        TimeSpan ActualRuntimeSpanOffset { get; }

        /// <summary>
        /// ISyntheticNodeTest.ApiTransactionScriptType
        /// </summary>
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "ApiTransactionScriptType")]
        AvailableApiTransactionScriptType ApiTransactionScriptType { get; }

        /// <summary>
        /// ISyntheticNodeTest.ExpectedRuntime
        /// </summary>

        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "ExpectedRuntime")]
        DateTime ExpectedRuntime { get; }
        
        /// <summary>
        /// ISyntheticNodeTest.ListAlertGroupItems
        /// </summary>
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "ListAlertGroupItems")]
        IReadOnlyList<IAlertGroupItem> AlertGroupItems { get; }

        /// <summary>
        /// ISyntheticNodeTest.DictionaryDivisionInsightIndicators
        /// </summary>
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "DictionaryDivisionInsightIndicators")]
        IReadOnlyDictionary<string, int> DictionaryDivisionInsightIndicators { get; }

        /// <summary>
        /// ISyntheticNodeTest.DictionaryDivisionInsightTracepoints
        /// </summary>
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "DictionaryDivisionInsightTracepoints")]
        IReadOnlyDictionary<string, int> DictionaryDivisionInsightTracepoints { get; }

        /// <summary>
        /// ISyntheticNodeTest.DivisionId
        /// </summary>
        [CpValueType(null)]
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "DivisionId")]
        DivisionId DivisionId { get; }

        /// <summary>
        /// ISyntheticNodeTest.GroupNumber - Monitor Set ID
        /// </summary>
        [CpValueType("MonitorSetId")]
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "GroupNumber")]
        int GroupNumber { get; }

        /// <summary>
        /// ISyntheticNodeTest.IsUsingCloudStorageOverride
        /// </summary>
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "IsUsingCloudStorageOverride")]
        bool IsUsingCloudStorageOverride { get; }

        /// <summary>
        /// ISyntheticNodeTest.ListCustomTestDataElements
        /// </summary>
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "ListCustomTestDataElements")]
        IReadOnlyList<ICustomDataElement> CustomTestDataElements { get; }

        /// <summary>
        /// ISyntheticNodeTest.MonitorTypeBitFlags
        /// </summary>
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "MonitorTypeBitFlags")]
        AvailableMonitorTypeFlags MonitorTypeBitFlags { get; }

        /// <summary>
        /// ISyntheticNodeTest.ReportWindowTime
        /// </summary>
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "ReportWindowTime")]
        DateTime ReportWindowTime { get; }

        /// <summary>
        /// ISyntheticNodeTest.SelfZonePattern
        /// ISyntheticNodeTest.SelfZoneRegexFlag
        /// ISyntheticNodeTest.IsSelfZonePatternInRegexFormat
        /// </summary>
        [CpValueType(null)]
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "SelfZonePattern", RelatedProperty1 = "SelfZoneRegexFlag", RelatedProperty2 = "IsSelfZonePatternInRegexFormat")]
        ZoneRegex? ZoneRegexSettings { get; }

        /// <summary>
        /// ISyntheticNodeTest.SyntheticLocationId
        /// </summary>
        [CpValueType(null)]
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "SyntheticLocationId")]
        LocationId NodeLocationId { get; }

        /// <summary>
        /// ISyntheticNodeTest.TestTypeId
        /// </summary>
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "TestTypeId")]
        AvailableTestType TestTypeId { get; }
    }

    /// <summary>
    /// Does not inherit ITestManagement, so an implementation offering both has to declare both.
    /// </summary>
    public interface ITestManagementMutable
    {
        /// <summary>
        /// ActualRuntime, ExpectedRuntime and ActualRuntimeSpanOffset are separate values with
        /// separate setters, and none is computed from the others here, so each is set
        /// independently.
        /// </summary>
        DateTime ActualRuntime { get; set; }
        TimeSpan ActualRuntimeSpanOffset { get; set; }
        AvailableApiTransactionScriptType ApiTransactionScriptType { get; set; }
        DateTime ExpectedRuntime { get; set; }

        /// <summary>
        /// Replaces the read-only lists with IList so elements can be added after construction,
        /// while the element types stay the read-only IAlertGroupItem and ICustomDataElement.
        /// </summary>
        IList<IAlertGroupItem> AlertGroupItems { get; set; }
        /// <summary>
        /// Both dictionaries map a string key to an int, the same shapes ITestManagement exposes
        /// read-only.
        /// </summary>
        IDictionary<string, int> DictionaryDivisionInsightIndicators {get; set ;}
        IDictionary<string, int> DictionaryDivisionInsightTracepoints {get; set; }

        [CpValueType(null)]
        DivisionId DivisionId { get; set; }
        /// <summary>
        /// GroupNumber carries no CpValueType here, although the read-only form tags it as
        /// MonitorSetId.
        /// </summary>
        int GroupNumber { get; set; }
        bool IsUsingCloudStorageOverride { get; set; }
        IList<ICustomDataElement> CustomTestDataElements { get; set; }
        AvailableMonitorTypeFlags MonitorTypeBitFlags { get; set; }
        DateTime ReportWindowTime { get; set; }

        /// <summary>
        /// Nullable, so having no zone pattern at all is distinct from any ZoneRegex value. The
        /// read-only form draws it from three related source properties.
        /// </summary>
        [CpValueType(null)]
        ZoneRegex? ZoneRegexSettings { get; set; }
        
        /// <summary>
        /// Named NodeLocationId here but mapped from SyntheticLocationId on the read-only form.
        /// </summary>
        [CpValueType(null)]
        LocationId NodeLocationId { get; set; }
        AvailableTestType TestTypeId { get; set; }
    }
}
