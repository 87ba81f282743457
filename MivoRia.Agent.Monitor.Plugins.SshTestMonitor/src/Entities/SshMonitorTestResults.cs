/*
 * Keeps one page's steps in the order they were added. The newest step is the current one, and
 * there is none until AddStep is called.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Entities;

namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Entities;

internal class SshMonitorTestResults : IMonitorTestResults
{
    public SshStepResults CurrentStep
    {
        get
        {
            // With no steps yet, CurrentStep returns null instead of throwing.
            if (_stepResults.Count <= 0)
                return null;

            return _stepResults.Last();
        }
    }

    public IReadOnlyDictionary<string, object> OtherData
    {
        get
        {
            // A new empty dictionary is returned on every read.
            return new Dictionary<string, object>();
        }
    }

    public IReadOnlyList<IStepResults> StepResults
    {
        get
        {
            // The live internal list is exposed, so steps added later show up through a reference
            // taken earlier.
            return _stepResults;
        }
    }

    public SshStepResults AddStep()
    {
        SshStepResults sshStepResults = new SshStepResults();

        _stepResults.Add(sshStepResults);
        return sshStepResults;
    }

    private readonly List<SshStepResults> _stepResults = new List<SshStepResults>();
}
