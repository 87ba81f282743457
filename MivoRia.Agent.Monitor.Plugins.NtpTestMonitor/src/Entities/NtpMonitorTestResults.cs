/*
 * Keeps the ordered steps of one NTP test page; CurrentStep is the step added last, or null when
 * there are none, and OtherData returns a new empty dictionary on each read.
 */
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Entities;

internal class NtpMonitorTestResults : IMonitorTestResults
{
    private readonly List<NtpStepResults> _stepResults = new();

    public NtpStepResults CurrentStep => _stepResults.Count <= 0 ? null : _stepResults.Last();

    public IReadOnlyDictionary<string, object> OtherData => new Dictionary<string, object>();

    public IReadOnlyList<IStepResults> StepResults => _stepResults;

    public void AddStep(NtpStepResults stepResults)
    {
        _stepResults.Add(stepResults);
    }
}
