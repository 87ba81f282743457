/*
 * Groups the settings for posting to a URL: the target and its format, attempts allowed before an
 * alert, custom format data and type, the parent division, a test name, and summary alert groups
 * and headers. Each member maps to a named ISyntheticNodeTest property, none with
 * ManualImplementation or a related property.
 */
#region Using Directives

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;

#endregion

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

[SourceEntityMapping(typeof(ISyntheticNodeTest))]
public interface IWebHookPublishSettings
{
    /// <summary>
    /// Nullable, so a test may carry no post URL at all.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "ApiPostUrlRealTime")]
    Uri? PostUrl { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "ApiPostUrlRealTimeFormatType")]
    AvailableApiPostFormatType PostUrlFormatType { get; }

    /// <summary>
    /// An int, so the type itself admits zero and negative counts.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "ApiPostUrlRealTimeNumOfAttemptsBeforeAlert")]
    int PostUrlNumOfAttemptsBeforeAlert { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "CustomizedFormatData")]
    string? CustomizedFormatData { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "CustomizedFormatType")]
    AvailableApiPostFormatType CustomizedFormatType { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "DivisionParentId")]
    [CpValueType(null)]
    DivisionId DivisionParentId { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "DivisionParentType")]
    AvailableObjectType DivisionParentType { get; }

    /// <summary>
    /// Alert groups and headers here both come from source lists named for the real-time summary.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "ListApiRealTimeSummaryAlertGroupItems")]
    IReadOnlyList<IAlertGroupItem> SummaryAlertGroupItems { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "ListApiRealTimeSummaryRequestHeaders")]
    IReadOnlyList<IRequestHeader> SummaryRequestHeaders { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "TestName")]
    string? TestName { get; }
}
