/*
 * Gives each tracked key a timer made from a CancellationTokenSource, whose cancellation callback
 * runs when the timeout elapses. Put starts the timer and Remove stops it when the work finishes
 * in time. Remove and the timeout callback both try to remove the key from TestResultsTracker, and
 * only the one that succeeds acts on it. When the timeout succeeds, the callback takes the
 * matching envelope from the data shelf, retrying while it is missing, and marks it with
 * "Tracker-Expired". It then posts the envelope back to this microservice as either an
 * execute-test message or a results-available message.
 */
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TestEng;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Workflow.Library.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement
{
    // Tracks TestEnvelope's that are stored in a test env tracker data shelf (for lack of a better word) waiting for their child tests to arrive
    // and pick up the primary test envelope to join it back up for processing as an aggregated result set.
    public class TestEnvelopeTracker: ITestEnvelopeTracker
    {
        /// <summary>
        /// Every dependency is required; a null argument fails here with ArgumentNullException
        /// rather than later inside the timeout callback.
        /// </summary>
        public TestEnvelopeTracker(
            IExecuteTestMessageFactory executeTestMessageFactory,
            IMessageDispatcher messageDispatcher,
            ITestEnvelopeTrackerPolicy policy,
            ITestEnvelopeDataShelf testEnvelopeDataShelf,
            ITransactionResultAvailableMessageFactory transactionResultAvailableMessageFactory)
        {
            ExecuteTestMessageFactory = executeTestMessageFactory ?? throw new ArgumentNullException(nameof(executeTestMessageFactory));
            MessageDispatcher = messageDispatcher ?? throw new ArgumentNullException(nameof(messageDispatcher));
            Policy = policy ?? throw new ArgumentNullException(nameof(policy));
            TestEnvelopeDataShelf = testEnvelopeDataShelf ?? throw new ArgumentNullException(nameof(testEnvelopeDataShelf));
            TransactionResultAvailableMessageFactory = transactionResultAvailableMessageFactory ?? throw new ArgumentNullException(nameof(transactionResultAvailableMessageFactory));
            TestResultsTracker = new ConcurrentDictionary<string, (CancellationTokenSource TokenSource, CancellationTokenRegistration RegisteredCallback)>();
        }

        #region Properties

        /// <summary>
        /// Maps each key to its timer source and callback registration so both can be released
        /// together, by Remove or by the timeout.
        /// </summary>
        ConcurrentDictionary<string, (CancellationTokenSource TokenSource, CancellationTokenRegistration RegisteredCallback)> TestResultsTracker { get; }
        protected virtual IExecuteTestMessageFactory ExecuteTestMessageFactory { get; }
        protected virtual IMessageDispatcher MessageDispatcher { get; }
        protected virtual ITestEnvelopeTrackerPolicy Policy { get; set; }
        protected virtual ITestEnvelopeDataShelf TestEnvelopeDataShelf { get; set; }
        protected virtual ITransactionResultAvailableMessageFactory TransactionResultAvailableMessageFactory { get; }

        #endregion

        /// <summary>
        /// Reports only whether a timer is still pending for the key, not whether an envelope is on
        /// the data shelf.
        /// </summary>
        public bool ContainsKey(string key) => TestResultsTracker.ContainsKey(key);

        public void Put(string key, int? timeoutOverride = null)
        {
            // The override is used as given; otherwise the policy value is cast to int. Either way
            // it is milliseconds for CancelAfter, where -1 means never expire and any other
            // negative value throws ArgumentOutOfRangeException.
            var timeout = timeoutOverride.HasValue ? timeoutOverride.Value : (int)Policy.TestEnvelopeTrackerTimeout;
            var cancellationTokenSource = new CancellationTokenSource();
            // The key is passed as the callback's state object, and TestEnvelopeTrackerTimeout
            // casts it back to a string.
            var callbackRegistration = cancellationTokenSource.Token.Register(TestEnvelopeTrackerTimeout, key);
            cancellationTokenSource.CancelAfter(timeout);
            if (!TestResultsTracker.TryAdd(key, (cancellationTokenSource, callbackRegistration)))
            {
                // Releasing the new registration and source stops their timer, so a rejected
                // duplicate can never fire a timeout for the key that is already tracked.
                callbackRegistration.Dispose();
                cancellationTokenSource.Dispose();
                throw new NotSupportedException(
                    $"INTERNAL INTEGRITY FAILURE!{Environment.NewLine}" +
                    $"An item with key '{key}' already exists in {nameof(TestResultsTracker)} dictionary.");
            }
        }

        public void Remove(string key)
        {
            // Unregistering and disposing cancel the pending timeout for this key. A key that is
            // not tracked, including one the timeout callback has already removed, raises
            // KeyNotFoundException, so callers must handle losing that race.
            if (TestResultsTracker.TryRemove(key, out var entry))
            {
                entry.RegisteredCallback.Unregister();
                entry.TokenSource.Dispose();
            }
            else
                throw new KeyNotFoundException("The requested KeyID " + key + " is not found in the tracker.");
        }

        // This method makes retries with delay. If an error occurs while executing the specified function and if it does not exceed retry count,
        // then the operation is retried after a delay.
        private ITestEnvelope RetryMethodWithInterval(Func<ITestEnvelope> func)
        {
            var attempts = 0;
            // Worked example with MaxRetryCount 3: attempts 0, 1 and 2 each call func. After each
            // failure the counter rises and the thread waits, including after the third failure,
            // and then the final KeyNotFoundException is thrown. With MaxRetryCount 0 or less,
            // func is never called.
            while (attempts < Policy.MaxRetryCount)
            {
                // Only KeyNotFoundException is retried; any other exception from func leaves the
                // method at once.
                try
                { return func.Invoke(); }
                catch (KeyNotFoundException ex)
                { TestEnvelopeNotFoundExceptionInfo($"Exception caught on attempt {attempts} - will retry after delay {(int)Policy.DelayTime} second.", ex); }
                attempts++;
                // Task.Delay takes milliseconds here, and Wait blocks the calling thread (in this
                // class, the timeout callback's thread) for the whole delay.
                Task.Delay((int)Policy.DelayTime).Wait();
            }
            throw new KeyNotFoundException($"Failed to execute operation after {Policy.MaxRetryCount} attempts.");
        }

        void TestEnvelopeTrackerTimeout(object stateObj)
        {
            var primaryTestIdentifier = (string)stateObj;
            // Removing the key first settles the race with Remove: if this succeeds, a Remove for
            // the same key throws, and only this callback acts on the entry.
            if (TestResultsTracker.TryRemove(primaryTestIdentifier, out var entry))
            {
                entry.RegisteredCallback.Unregister();
                entry.TokenSource.Dispose();
                try
                {
                    // Take removes the envelope from the shelf, so once this returns no other
                    // caller can claim it. If every retry misses, the final KeyNotFoundException
                    // is caught below.
                    var primaryTest = RetryMethodWithInterval(() => TestEnvelopeDataShelf.Take(primaryTestIdentifier));
                    // The shelved envelope must also implement ITestEnvelopeMutable so the expiry
                    // marker can be written into its context settings.
                    var primaryMutable = (ITestEnvelopeMutable)primaryTest;
                    // The stored value is "True" from bool.ToString, but IsTrackerExpired checks
                    // only that the key is present.
                    primaryMutable.ContextSettings["Tracker-Expired"] = true.ToString();
                    // A heartbeat-context envelope with no results yet is sent back for execution.
                    // Every other envelope goes on as a results-available message, including a
                    // non-heartbeat one with no results.
                    if (primaryTest.TestResults == null && primaryTest.ContextSettings.ContainsKey("IsHeartbeatTest"))
                    {
                        PostExecuteTestMesssageToSelf(primaryTest);
                    }
                    else
                    {
                        PostTestResultAvailableMessageToSelf(primaryTest);
                    }
                }
                catch (KeyNotFoundException)
                {
                    TestResultsTrackerKeyIdNotFoundInfo($"If the KeyID {primaryTestIdentifier} is not found in the data-shelf, then exit from processing. " +
                        $"This means the KeyID {primaryTestIdentifier} in data-shelf was externally cleaned up when all child tests completed. " +
                        $"There is nothing more to do.");
                }
            }
            else   //When the key is not found, it means that the tracker has been removed. Expiry and removal has occurred simultaneously.
            {
                TestResultsTrackerKeyIdNotFoundInfo($"If the KeyID {primaryTestIdentifier} is not found, then exit from processing. " +
                    $"This means the tracker timeout triggered at the same time the tracker was externally cleaned up when all child tests completed. " +
                    $"There is nothing more to do.");
            }
        }

        /// <summary>
        /// Both posts address MicroserviceAddress.Self, so the expired envelope re-enters this
        /// service's own message handling.
        /// </summary>
        protected virtual void PostExecuteTestMesssageToSelf(ITestEnvelope testEnvelope)
        {
            var message = ExecuteTestMessageFactory.Create(MicroserviceAddress.Self, testEnvelope);
            MessageDispatcher.DeliverMessage(message);
        }

        protected virtual void PostTestResultAvailableMessageToSelf(ITestEnvelope testEnvelope)
        {
            var message = TransactionResultAvailableMessageFactory.Create(MicroserviceAddress.Self, testEnvelope, null);
            MessageDispatcher.DeliverMessage(message);
        }

        /// <summary>
        /// Empty hooks that subclasses can override to log the lost-race and retry cases; by
        /// default those messages are dropped.
        /// </summary>
        protected virtual void TestResultsTrackerKeyIdNotFoundInfo(string message) { }
        protected virtual void TestEnvelopeNotFoundExceptionInfo(string message, KeyNotFoundException keyNotFoundException) { }
    }
}
