/*
 * Settable counterpart of IBaseTest's three members. It does not inherit IBaseTest and carries no
 * mapping attributes.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

public interface IBaseTestMutable
{
    ITestSettings Test { get; set; }
    IWebHookPublishSettings WebHookPublishSettings { get; set; }
    ITestManagement TestManagement { get; set; }
}
