/*
 * Filters test envelopes by asking the monitor director whether a monitor is available for the
 * test's URL, and the base filter step acts on the answer. The constructor keeps only the
 * director.
 */
using MivoRia.Agent.Foundation.Logging;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.Workflow.Library.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using Newtonsoft.Json.Linq;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows
{
    internal class WfIsMonitorSupported : AbstractFilterWorkflowStep<ITestEnvelope>
    {
        private ITestMonitorsDirector _MonitorDirector { get; set; }
        private string _PluginDirPath { get; set; }

        public WfIsMonitorSupported(
            IWorkflowStep<ITestEnvelope> nextStep,
            ISubmitTestWorkflowPolicy policy,
            ITestMonitorsDirector director,
            ICancellationToken cancellationToken)
            : base(nextStep, cancellationToken)
        {
            _MonitorDirector = director;
        }

        protected override bool IsAllowed(ITestEnvelope value)
        {
            // Only the first URL is checked, so the list must hold at least one entry.
            return _MonitorDirector.IsMonitorAvailable(value.Test.Test.Urls[0]);
        }
    }
}
