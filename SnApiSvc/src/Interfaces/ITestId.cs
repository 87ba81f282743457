using System;

namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    /// <summary>
    /// Id of one test execution (a run of one or more test instances).
    /// </summary>
    public interface ITestId : IBaseId<Guid>
    {
    }
}
