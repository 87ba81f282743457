using System;
using System.Collections.Generic;
using System.IO;

using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;

using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;

using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;

using MivoRia.Agent.Services.Workflow.Library.Workflows;
using MivoRia.Agent.Foundation.Logging;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Receive;

/// <summary>
/// Checks DNS test results for a detected network outage and notifies the network outage notifier.
/// </summary>
/// <seealso cref="AbstractWorkflowStep{T}" />
internal class WfTestResultsCheckNetworkOutage : AbstractWorkflowStep<ITestEnvelope>
{
    /// <summary>
    /// May be null; Process then skips notification but still continues the workflow.
    /// </summary>
    private readonly INotifyNetworkOutage2 _networkOutageNotifier;

    /// <summary>
    /// Initializes a new instance of the <see cref="WfTestResultsCheckNetworkOutage"/> class.
    /// </summary>
    /// <param name="workflowStep">Instance of next WorkflowStep to handle.</param>
    /// <param name="cancellationToken">Instance of cancellation token for cancelling task.</param>
    /// <param name="networkOutageNotifier">Instance of <see cref="INotifyNetworkOutage2"/> to notify network outages</param>
    public WfTestResultsCheckNetworkOutage(
        IWorkflowStep<ITestEnvelope> workflowStep,
        ICancellationToken cancellationToken,
        INotifyNetworkOutage2 networkOutageNotifier
        )
        : base(workflowStep, cancellationToken)
    {
        _networkOutageNotifier = networkOutageNotifier;
    }

    /// <summary>
    /// Checks for network outage and notifies the network outage notifier.
    /// </summary>
    /// <param name="value">TestEnvelope to be processed.</param>
    /// <exception cref="System.IO.InvalidDataException">
    /// Thrown when <paramref name="value"/> is null or when <paramref name="value"/>.TestResults is null.
    /// </exception>
    public override void Process(ITestEnvelope value)
    {
        ValidateTestEnvelope(value);

        // Notification does not stop the pipeline; the envelope always continues to the next step.
        if (HasNetworkOutage(value))
        {
            _networkOutageNotifier?.Notify();
        }

        NextStep.Process(value);
    }

    /// <summary>
    /// Validates the test envelope.
    /// </summary>
    /// <param name="value">TestEnvelope to be processed.</param>
    /// <exception cref="System.IO.InvalidDataException">
    /// Thrown when <paramref name="value"/> is null or when <paramref name="value"/>.TestResults is null.
    /// </exception>
    private void ValidateTestEnvelope(ITestEnvelope value)
    {
        if (value == null) throw new InvalidDataException("ITestEnvelope value cannot be null.");
        if (value.GetTestResults() == null) throw new InvalidDataException($"{nameof(value)}.TestResults cannot be null.");
    }

    /// <summary>
    /// Determines whether [has network outage] [the specified value].
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>
    ///   <c>true</c> if [has network outage] [the specified value]; otherwise, <c>false</c>.
    /// </returns>
    private Boolean HasNetworkOutage(ITestEnvelope value)
    {
        // Only DNS tests report outage detection; every other test type returns false without
        // reading results.
        if (value.Test is not IDnsTest) return false;

        IReadOnlyDictionary<string, object>? primaryMonitorOtherData = GetPrimaryMonitorOtherData(value);

        if (primaryMonitorOtherData == null) return false;

        if (primaryMonitorOtherData.TryGetValue("cp-dns.results.is-network-outage-detected", out var networkOutageDetected))
        {
            return IsNetworkOutageDetected(networkOutageDetected);
        }

        return false;
    }

    /// <summary>
    /// Gets the primary monitor other data.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    private IReadOnlyDictionary<string, object>? GetPrimaryMonitorOtherData(ITestEnvelope value)
    {
        // Only the first monitor result is treated as the primary one; outage flags in later
        // monitor results are ignored.
        IReadOnlyList<IMonitorTestResults> monitorResults = value.GetTestResults().MonitorResults;
        if (monitorResults == null || monitorResults.Count == 0) return null;

        return monitorResults[0]?.OtherData;
    }

    /// <summary>
    /// Determines whether the specified network outage detected is detected.
    /// </summary>
    /// <param name="networkOutageDetected">The network outage detected.</param>
    /// <returns>
    ///   <c>true</c> the  network outage detected; otherwise, <c>false</c>.
    /// </returns>
    private Boolean IsNetworkOutageDetected(Object networkOutageDetected)
    {
        // Accepts a bool or a bool-parseable string such as "True"; any other type or an
        // unparseable string counts as no outage.
        return networkOutageDetected switch
        {
            bool b => b,
            string s when bool.TryParse(s, out var parsed) => parsed,
            _ => false
        };
    }
}
