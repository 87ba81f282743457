/*
 * Settable counterpart of IWebHookPublishSettings, with the same ten members, mutable lists in
 * place of read-only ones, and only DivisionParentId keeping an attribute.
 */
#region Using Directives

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;

#endregion

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

public interface IWebHookPublishSettingsMutable
{
    Uri? PostUrl { get; set; }
    AvailableApiPostFormatType PostUrlFormatType { get; set; }
    int PostUrlNumOfAttemptsBeforeAlert { get; set; }
    string? CustomizedFormatData { get; set; }
    AvailableApiPostFormatType CustomizedFormatType { get; set; }
    [CpValueType(null)]
    DivisionId DivisionParentId { get; set; }
    AvailableObjectType DivisionParentType { get; set; }
    /// <summary>
    /// These lists can be replaced whole or edited in place.
    /// </summary>
    IList<IAlertGroupItem> SummaryAlertGroupItems { get; set; }
    IList<IRequestHeader> SummaryRequestHeaders { get; set; }
    string? TestName { get; set; }
}
