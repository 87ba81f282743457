/*
 * Runs results processing for a test envelope. A factory supplied at construction picks a results
 * processor for the envelope, and that processor then handles it. The step checks for cancellation
 * first and does not forward the envelope to a next step.
 */
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.Workflows;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.ResultsPostProcessing
{
    /// <summary>
    /// Result Processing
    /// </summary>
    /// <remarks>
    /// History: new for SW-37738.  Test multi results in message before forwarding to CR.
    /// </remarks>
    internal class WfPostProcessing : AbstractWorkflowStep<ITestEnvelope>
    {
        /// <summary>
        /// This property is virtual so that a derived step can supply a different factory.
        /// </summary>
        protected virtual IResultsProcessorFactory ResultsProcessorFactory { get; }

        public WfPostProcessing(IWorkflowStep<ITestEnvelope> nextStep, IResultsProcessorFactory resultsProcessorFactory, ICancellationToken cancellationToken)
            : base(nextStep, cancellationToken)
        {
            ResultsProcessorFactory = resultsProcessorFactory;
        }

        public override void Process(ITestEnvelope value)
        {
            CancellationToken.Token.ThrowIfCancellationRequested();

            // The factory receives the envelope, so the processor it returns can depend on the
            // envelope's contents.
            var resultsProcessor = ResultsProcessorFactory.Create(value);
            resultsProcessor.Process(value);
        }
    }
}
