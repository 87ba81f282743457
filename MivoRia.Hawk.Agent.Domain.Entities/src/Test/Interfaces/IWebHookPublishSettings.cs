/*
 * Describes how test results are posted to a web hook. It covers the target URI, the payload
 * format and custom format data, the number of attempts before an alert, the division parent,
 * summary alert group items, request headers and the test name. IWebHookPublishSettings exposes
 * these read-only, each mapped by attribute to an ISyntheticNodeTest member whose name often
 * differs, such as PostUrl from ApiPostUrlRealTime. IWebHookPublishSettingsMutable offers the same
 * members with setters.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
    [SourceEntityMapping(typeof (ISyntheticNodeTest))]
    public interface IWebHookPublishSettings
    {
        [SourceEntityMapping(typeof (ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.ApiPostUrlRealTime))]
        Uri PostUrl { get; }

        [SourceEntityMapping(typeof (ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.ApiPostUrlRealTimeFormatType))]
        AvailableApiPostFormatType PostUrlFormatType { get; }

        /// <summary>
        /// Taken from ApiPostUrlRealTimeNumOfAttemptsBeforeAlert as a plain int, so no range is
        /// enforced at this level.
        /// </summary>
        [SourceEntityMapping(typeof (ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert))]
        int PostUrlNumOfAttemptsBeforeAlert { get; }

        [SourceEntityMapping(typeof (ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.CustomizedFormatData))]
        String CustomizedFormatData { get; }

        /// <summary>
        /// DivisionParentId is the only property carrying CpValueType(null), and it carries it on
        /// both the read-only and mutable interfaces.
        /// </summary>
        [CpValueType(null)]
        [SourceEntityMapping(typeof (ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.DivisionParentId))]
        DivisionId DivisionParentId { get; }

        [SourceEntityMapping(typeof (ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.DivisionParentType))]
        AvailableObjectType DivisionParentType { get; }

        /// <summary>
        /// Both lists are read-only here, while the mutable counterpart exposes them as IList so
        /// callers can add, remove or replace items.
        /// </summary>
        [SourceEntityMapping(typeof (ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.ListApiRealTimeSummaryAlertGroupItems))]
        IReadOnlyList<IAlertGroupItem> SummaryAlertGroupItems { get; }

        [SourceEntityMapping(typeof (ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.ListApiRealTimeSummaryRequestHeaders))]
        IReadOnlyList<IRequestHeader> SummaryRequestHeaders { get; }

        [SourceEntityMapping(typeof (ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.TestName))]
        String TestName { get; }
    }

    /// <summary>
    /// Carries no SourceEntityMapping attributes, so the source member for each property is found
    /// on the matching read-only property above.
    /// </summary>
    public interface IWebHookPublishSettingsMutable
    {
        Uri PostUrl { get; set; }
        AvailableApiPostFormatType PostUrlFormatType { get; set; }
        int PostUrlNumOfAttemptsBeforeAlert { get; set; }
        String CustomizedFormatData { get; set; }
        
        [CpValueType(null)]
        DivisionId DivisionParentId { get; set; }
        AvailableObjectType DivisionParentType { get; set; }
        IList<IAlertGroupItem> SummaryAlertGroupItems { get; set; }
        IList<IRequestHeader> SummaryRequestHeaders { get; set; }
        String TestName { get; set; }
    }
}
