/*
 * Builds an ITestMonitorStatsMessage. The parameter order puts monitorType before testId, unlike
 * the property order on the message.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;


namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng
{
    public interface ITestMonitorStatsMessageFactory
    {
        ITestMonitorStatsMessage Create(AvailableMonitorType monitorType, TestId testId, Milliseconds testTime, bool hasFailure, bool hasPageFailure);
    }
}
