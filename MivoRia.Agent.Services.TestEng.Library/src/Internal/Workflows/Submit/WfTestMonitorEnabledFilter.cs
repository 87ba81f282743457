/*
 * Filter step that lets an envelope through only when the scheme of its first URL is not in the
 * policy's deactivated monitor id list. The set is built once in the constructor and reused for
 * every envelope.
 */
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using JetBrains.Annotations;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Submit;

internal class WfTestMonitorEnabledFilter : AbstractFilterWorkflowStep<ITestEnvelope>
{
    private ISet<string> _DisabledMonitorSetSchemeId { get; }

    public WfTestMonitorEnabledFilter([NotNull] IWorkflowStep<ITestEnvelope> nextStep, [NotNull] ISubmitTestWorkflowPolicy policy, ICancellationToken cancellationToken) : base(nextStep, cancellationToken)
    {
        _DisabledMonitorSetSchemeId = GetMonitorSchemeIdsFromPolicy(policy);
    }

    protected override bool IsAllowed(ITestEnvelope testEnvelope)
    {
        // This assumes the test has at least one URL, and only Urls[0] is checked. The match uses
        // the HashSet's default, case-sensitive string comparison.
        return !_DisabledMonitorSetSchemeId.Contains(testEnvelope.Test.Test.Urls[0].Scheme);
    }

    protected virtual ISet<string> GetMonitorSchemeIdsFromPolicy(ISubmitTestWorkflowPolicy policy)
    {
        // Duplicate ids in the policy list collapse into a single set entry.
        ISet<string> disabledSets = new HashSet<string>(policy.DeactivatedTestMonitorIdsList);

        return disabledSets;
    }
}
