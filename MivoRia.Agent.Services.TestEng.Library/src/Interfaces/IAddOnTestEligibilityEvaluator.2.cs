/*
 * Contract for deciding whether a test envelope, given its primary monitor type and error code,
 * qualifies for add-on tests.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces
{
    public interface IAddOnTestEligibilityEvaluator
    {
        bool IsEligibleForAddOnTests(ITestEnvelope testEnvelope, AvailableMonitorTypeFlags primaryMonitorType, string errorCode);
    }
}
