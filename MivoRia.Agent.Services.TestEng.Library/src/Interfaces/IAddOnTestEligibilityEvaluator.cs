/*
 * Decides from a test envelope, its primary monitor type and an error code whether add-on tests
 * should run.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces {

    public interface IAddOnTestEligibilityEvaluator {

        bool IsEligibleForAddOnTests(ITestEnvelope testEnvelope, AvailableMonitorTypeFlags primaryMonitorType, string errorCode);
    }
}
