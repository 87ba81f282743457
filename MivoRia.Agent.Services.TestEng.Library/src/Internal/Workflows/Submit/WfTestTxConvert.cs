/*
 * A workflow step that turns a test with no transaction script into a one-line script opening its
 * first URL, then hands the envelope to the next step. Tests that already have a script pass
 * through unchanged.
 */
using System;
using System.Threading;
using Newtonsoft.Json;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Submit
{
    internal class WfTestTxConvert : AbstractWorkflowStep<ITestEnvelope>
    {
        public WfTestTxConvert(IWorkflowStep<ITestEnvelope> nextStep, ISubmitTestWorkflowPolicy submitTestWorkflowPolicy, ICancellationToken cancellationToken)
            : base(nextStep, cancellationToken)
        {
        }

        public override void Process(ITestEnvelope value)
        {
            // Cancellation is checked before any change, so a cancelled chain stops here and
            // leaves the settings untouched.
            if (CancellationToken.Token.IsCancellationRequested)
            {
                throw new OperationCanceledException("Workflow chain WfTestTxConvert cancelled");
            }
            
            if (!IsTxTest(value))
            {
                // The cast throws InvalidCastException if the envelope does not also implement the
                // mutable interface.
                var mutableValue = (ITestEnvelopeMutable)value;
                ConvertSingleUrlToTxTest(mutableValue);
            }
            NextStep.Process(value);
        }

        protected virtual Boolean IsTxTest(ITestEnvelope value)
        {
            // Any non-null script, even an empty one, counts as a transaction test and is not
            // converted.
            return value.Test.Test.TransactionScript != null;
        }

        protected virtual void ConvertSingleUrlToTxTest(ITestEnvelopeMutable mutableValue)
        {
            var url = mutableValue.Test.Test.Urls[0];
            ((ITestSettingsMutable)mutableValue.Test.Test).TransactionScript = $"open({JsonConvert.ToString(url?.ToString(), '\'')});";
        }
    }
}
