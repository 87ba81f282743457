/*
 * Receives execute-script messages and runs each one on a thread-pool task. There it picks the
 * test's execution mode, creates a scoped ITxTestContext for it, tracks the context in
 * ActiveExecutionContexts and starts it. When the context raises TestEnded, the handler
 * unsubscribes, cleans the context up through the factory and drops it from the table. A context
 * whose start fails is unwound on the same path before the exception is rethrown.
 */
using MivoRia.Agent.Services.TxEng.Library.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace MivoRia.Agent.Services.TxEng.Library.Internal
{
    internal class TxEngModel : ITxEngModel
    {
        private IScopedTxTestContextFactory _TxTestContextFactory { get; set; }
        private ICancellationToken _CancellationToken { get; set; }
        private ITestExecutionModeSelector _TestExecutionModeSelector { get; set; }

        /// <summary>
        /// Used as a concurrent set whose values are always true, because starting tasks and
        /// TestEnded callbacks can touch it from different threads.
        /// </summary>
        protected virtual ConcurrentDictionary<ITxTestContext, bool> ActiveExecutionContexts { get; } = new ConcurrentDictionary<ITxTestContext, bool>();

        public TxEngModel(IScopedTxTestContextFactory txTestContextFactory,
                          ICancellationToken cancellationToken,
                          ITestExecutionModeSelector testExecutionModeSelector)
        {
            _TxTestContextFactory = txTestContextFactory;
            _CancellationToken = cancellationToken;
            _TestExecutionModeSelector = testExecutionModeSelector;
        }

        public virtual void DoExecuteTxScriptMessage(ITransactionExecuteScriptMessage message)
        {
            // The task is neither awaited nor stored, so the caller returns at once. A token that
            // is already cancelled keeps the task from starting.
            Task.Run(() => ExecuteTxScriptTaskProc(message), _CancellationToken.Token);
        }

        protected virtual void ExecuteTxScriptTaskProc(ITransactionExecuteScriptMessage message)
        {
            try
            {
                _CancellationToken.Token.ThrowIfCancellationRequested();
                var testExecutionMode = _TestExecutionModeSelector.IsSingleUrlTxTest(message.TestEnvelope.Test) ?
                                        TestExecutionMode.Single :
                                        TestExecutionMode.Multi;

                var testContext = _TxTestContextFactory.Create(testExecutionMode);

                // Subscribing before StartExecution, and adding to the table before it too, means
                // an end raised during startup is still handled and its removal finds the context.
                testContext.TestEnded += TxTestContext_TestEnded;

                if (!ActiveExecutionContexts.TryAdd(testContext, true))
                {
                    throw new InvalidOperationException("INTERNAL INTEGRITY FAILURE! The new test execution context ITxTestContext " +
                                                        "already exists in the internal ActiveExecutionContexts table. This likely " +
                                                        "indicates there is one or more programming errors.");
                }

                // A failed start is cleaned up here and rethrown; only cancellation is caught below.
                try
                {
                    testContext.StartExecution(message.TestEnvelope, message.Source);
                }
                catch
                {
                    testContext.TestEnded -= TxTestContext_TestEnded;
                    // Cleanup runs only if this removal succeeds. A context whose TestEnded
                    // handler already removed and cleaned it is therefore not cleaned twice.
                    if (ActiveExecutionContexts.TryRemove(testContext, out _))
                    {
                        _TxTestContextFactory.Cleanup(testContext);
                    }
                    throw;
                }
            }
            catch (OperationCanceledException e)
            {
                // Only OperationCanceledException ends up here, including one rethrown from a
                // failed start; any other exception escapes the task.
                ExecuteTxScriptCanceled(e);
            }
        }

        protected virtual void TxTestContext_TestEnded(object sender, EventArgs e)
        {
            var testContext = (ITxTestContext)sender;

            testContext.TestEnded -= TxTestContext_TestEnded;

            // Cleanup happens before removal, so the exception below is raised after the context
            // has already been released.
            _TxTestContextFactory.Cleanup(testContext);

            if (!ActiveExecutionContexts.TryRemove(testContext, out _))
            {
                throw new InvalidOperationException("INTERNAL INTEGRITY FAILURE! Unable to remove ITxTestContext object " +
                                                    "from the internal ActiveExecutionContexts table. This likely indicates " +
                                                    "there is one or more programming errors.");
            }
        }

        protected virtual void ExecuteTxScriptCanceled(OperationCanceledException ex)
        {
        }
    }
}
