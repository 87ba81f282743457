/*
 * Workflow step that turns each test envelope into a transaction-execute-script message and hands
 * it to the message dispatcher before passing the envelope on to the next step. Cancellation is
 * checked first. If it has been requested, nothing is dispatched, the next step is not called, and
 * ThrowCancelledException runs instead.
 */
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.Workflow.Library.Workflows;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Submit;

internal class WfTestDispatchTxEng : AbstractWorkflowStep<ITestEnvelope>
{
    private IMessageDispatcher _Dispatcher { get; set; }
    private ITransactionExecuteScriptMessageFactory _Factory { get; set; }

    public WfTestDispatchTxEng(IWorkflowStep<ITestEnvelope> nextStep,
        IMessageDispatcher dispatcher,
        ITransactionExecuteScriptMessageFactory factory,
        ISubmitTestWorkflowPolicy policy,
        ICancellationToken cancellationToken) : base(nextStep, cancellationToken)
    {
        _Dispatcher = dispatcher;
        _Factory = factory;
    }

    public override void Process(ITestEnvelope value)
    {
        if (!CancellationToken.Token.IsCancellationRequested)
        {
            // Dispatch happens before forwarding, so the message has already been delivered by the
            // time any later step runs or fails.
            DispatchTestTxEng(value);

            NextStep.Process(value);
        }
        else
        {
            ThrowCancelledException();
        }
    }

    private void DispatchTestTxEng(ITestEnvelope envelope)
    {
        var message = _Factory.Create(envelope);
        _Dispatcher.DeliverMessage(message);
    }
}
