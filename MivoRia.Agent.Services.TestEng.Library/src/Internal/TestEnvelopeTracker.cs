/*
 * Arms a per-key timer for each tracked test. When a timer runs out before its key is removed, the
 * class collects the matching envelope from the data shelf and posts it back to this service. Put
 * registers the timeout callback and starts the countdown, and Remove disarms it when the work
 * ends in time. Whichever of Remove and the callback first takes the entry from the dictionary
 * does the cleanup, and the other finds nothing. On expiry the envelope is marked, then either
 * sent to run as a test again or passed on as an available result.
 */
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TestEng;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Agent.Services.TestEng.Library.Internal
{
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  internal class TestEnvelopeTracker : ITestEnvelopeTracker
  {
    #region Fields

    /// <summary>
    /// Holds, for each key, the timer source and its callback registration. An entry lives from Put
    /// until Remove or the timeout callback takes it out, and whichever removes it unregisters and
    /// disposes both.
    /// </summary>
    private ConcurrentDictionary<string, (CancellationTokenSource, CancellationTokenRegistration)> TestResultsTracker { get; }

    #endregion Fields

    #region Properties

    protected virtual IExecuteTestMessageFactory ExecuteTestMessageFactory { get; }

    protected virtual IMessageDispatcher MessageDispatcher { get; }

    /// <summary>
    /// Supplies the default timeout, the retry count and the retry delay.
    /// </summary>
    protected virtual ITestEnvelopeTrackerPolicy Policy { get; set; }

    protected virtual ITestEnvelopeDataShelf TestEnvelopeDataShelf { get; set; }

    protected virtual ITransactionResultAvailableMessageFactory TransactionResultAvailableMessageFactory { get; }

    #endregion Properties

    #region Constructors

    public TestEnvelopeTracker(IExecuteTestMessageFactory executeTestMessageFactory, IMessageDispatcher messageDispatcher, ITestEnvelopeTrackerPolicy policy, ITestEnvelopeDataShelf testEnvelopeDataShelf, ITransactionResultAvailableMessageFactory transactionResultAvailableMessageFactory)
    {
      ExecuteTestMessageFactory = executeTestMessageFactory ?? throw new ArgumentNullException(nameof(executeTestMessageFactory));
      MessageDispatcher = messageDispatcher ?? throw new ArgumentNullException(nameof(messageDispatcher));
      Policy = policy ?? throw new ArgumentNullException(nameof(policy));
      TestEnvelopeDataShelf = testEnvelopeDataShelf ?? throw new ArgumentNullException(nameof(testEnvelopeDataShelf));
      TransactionResultAvailableMessageFactory = transactionResultAvailableMessageFactory ?? throw new ArgumentNullException(nameof(transactionResultAvailableMessageFactory));
      TestResultsTracker = new ConcurrentDictionary<string, (CancellationTokenSource, CancellationTokenRegistration)>();
    }
    #endregion Constructors

    #region Methods

    public bool ContainsKey(string key) => TestResultsTracker.ContainsKey(key);

    public void Put(string key, int? timeoutOverride = null)
    {
      // The timeout is in milliseconds: an override of 5000 arms a timer of about five seconds,
      // and with no override the policy value is cast to int.
      var ttlTimeout = timeoutOverride ?? (int)Policy.TestEnvelopeTrackerTimeout;
      var cts = new CancellationTokenSource();
      // The key is passed as the callback state, so the callback knows which entry expired.
      var ctr = cts.Token.Register(TestEnvelopeTracker_Timeout, key);
      cts.CancelAfter(ttlTimeout);

      if (!TestResultsTracker.TryAdd(key, (cts, ctr)))
      {
        throw new NotSupportedException($"INTERNAL INTEGRITY FAILURE!{Environment.NewLine}" +
                                        $"An item with key '{key}' already exists in {nameof(TestResultsTracker)} dictionary.");
      }
    }

    public void Remove(string key)
    {
      // A key never put, or already taken by the timeout callback, lands in the else branch and
      // throws KeyNotFoundException.
      if (TestResultsTracker.TryRemove(key, out var value))
      {
        value.Item2.Unregister();
        value.Item1.Dispose();
      }
      else
      {
        throw new KeyNotFoundException("The requested KeyID " + key + " is not found in the tracker.");
      }
    }

    /// <summary>
    /// Calls func up to Policy.MaxRetryCount times and waits Policy.DelayTime milliseconds after
    /// each KeyNotFoundException; any other exception passes straight out. With a count of 3 and
    /// three misses it waits three times and then throws; with 0 it throws without calling func at
    /// all.
    /// </summary>
    private ITestEnvelope RetryMethodWithInterval(Func<ITestEnvelope> func)
    {
      int attempts = 0;
      while (attempts < Policy.MaxRetryCount)
      {
        try
        {
          var result = func();
          return result;
        }
        catch (KeyNotFoundException keyNotFoundException)
        {
          TestEnvelopeNotFoundExceptionInfo($"Exception caught on attempt {attempts} - will retry after delay {(int)Policy.DelayTime} second.", keyNotFoundException);
        }

        attempts++;
        Task.Delay((int)Policy.DelayTime).Wait();
      }

      throw new KeyNotFoundException($"Failed to execute operation after {Policy.MaxRetryCount} attempts.");
    }

    /// <summary>
    /// Runs when a timer fires. Taking the entry out first means a concurrent Remove finds nothing
    /// to dispose. Retrying the shelf lets an envelope that arrives during the retry window still
    /// be collected.
    /// </summary>
    private void TestEnvelopeTracker_Timeout(object stateObj)
    {
      string primaryTestIdentifier = (string)stateObj;
      if (TestResultsTracker.TryRemove(primaryTestIdentifier, out var value))
      {
        value.Item2.Unregister();
        value.Item1.Dispose();

        try
        {
          var testEnvelope = RetryMethodWithInterval(() => TestEnvelopeDataShelf.Take(primaryTestIdentifier));
          // The envelope must implement ITestEnvelopeMutable, and the flag is stored as the string
          // "True".
          var testEnvelopeMutable = (ITestEnvelopeMutable)testEnvelope;
          testEnvelopeMutable.ContextSettings["Tracker-Expired"] = true.ToString();
          // An envelope that has no results yet and carries the heartbeat key (only its presence
          // is checked) is sent back as an execute-test message. Every other envelope goes out as
          // a transaction-result-available message.
          if (testEnvelope.TestResults is null && testEnvelope.ContextSettings.ContainsKey("IsHeartbeatTest"))
          {
            PostExecuteTestMesssageToSelf(testEnvelope);
          }
          else
          {
            PostTestResultAvailableMessageToSelf(testEnvelope);
          }
        }
        catch (KeyNotFoundException)
        {
          // Reached only after every retry missed. Nothing is posted.
          TestResultsTrackerKeyIdNotFoundInfo($"If the KeyID {primaryTestIdentifier} is not found in the data-shelf, then exit from processing. " +
                                              $"This means the KeyID {primaryTestIdentifier} in data-shelf was externally cleaned up when all child tests completed. " +
                                              $"There is nothing more to do.");
        }
      }
      else
      {
        // The entry was already taken out by a concurrent Remove, so there is nothing to dispose
        // or post.
        TestResultsTrackerKeyIdNotFoundInfo($"If the KeyID {primaryTestIdentifier} is not found, then exit from processing. " +
                                            $"This means the tracker timeout triggered at the same time the tracker was externally cleaned up when all child tests completed. " +
                                            $"There is nothing more to do.");
      }
    }

    protected virtual void PostExecuteTestMesssageToSelf(ITestEnvelope testEnvelope)
    {
      var message = ExecuteTestMessageFactory.Create(MicroserviceAddress.Self, testEnvelope);
      MessageDispatcher.DeliverMessage(message);
    }

    protected virtual void PostTestResultAvailableMessageToSelf(ITestEnvelope testEnvelope)
    {
      var txEngMessage = TransactionResultAvailableMessageFactory.Create(MicroserviceAddress.Self, testEnvelope, null);
      MessageDispatcher.DeliverMessage(txEngMessage);
    }

    /// <summary>
    /// Both hooks are empty here; a subclass can override them to record the messages.
    /// </summary>
    protected virtual void TestResultsTrackerKeyIdNotFoundInfo(string message)
    {
    }

    protected virtual void TestEnvelopeNotFoundExceptionInfo(string message, KeyNotFoundException keyNotFoundException)
    {
    }
    #endregion Methods
  }
}
