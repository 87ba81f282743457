using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.Messages.Interfaces.TestEng;
using System.Diagnostics;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Receive
{
	/// <summary>
	/// Merges each returned add-on result into the shelved primary envelope and posts the primary
	/// once every add-on has reported; every path through it ends by throwing, except for
	/// non-add-on envelopes.
	/// </summary>
	internal class WfTestResultsProcessAddOnTestResults
		: AbstractWorkflowStep<ITestEnvelope>
	{
		protected virtual IMessageDispatcher MessageDispatcher { get; }
		protected virtual IWfTestResultsProcessAddOnTestResultsPolicy Policy { get; }
		protected virtual ITestEnvelopeDataShelf TestEnvelopeDataShelf { get; }
		protected virtual ITestEnvelopeTracker TestEnvelopeTracker { get; }
		protected virtual ITransactionResultAvailableMessageFactory TransactionResultAvailableMessageFactory { get; }

		public WfTestResultsProcessAddOnTestResults(
			IWorkflowStep<ITestEnvelope> nextStep,
			ICancellationToken cancellationToken,
			IMessageDispatcher messageDispatcher,
			IWfTestResultsProcessAddOnTestResultsPolicy policy,
			ITestEnvelopeDataShelf testEnvelopeDataShelf,
			ITestEnvelopeTracker testEnvelopeTracker,
			ITransactionResultAvailableMessageFactory transactionResultAvailableMessageFactory
		) : base(nextStep, cancellationToken)
		{
			MessageDispatcher = messageDispatcher;
			Policy = policy;
			TestEnvelopeDataShelf = testEnvelopeDataShelf;
			TestEnvelopeTracker = testEnvelopeTracker;
			TransactionResultAvailableMessageFactory = transactionResultAvailableMessageFactory;
		}

		public override void Process(ITestEnvelope value)
		{
			if (value == null)
				throw new InvalidDataException($"{nameof(ITestEnvelope)} value cannot be null.");
			if (value.TestResults == null)
				throw new InvalidDataException($"{nameof(value)}.{nameof(value.TestResults)} cannot be null.");

			if (HasReceivedAddOnTestResults(value))
			{
				// Given a test result from an add-on test, use the KeyID we created
				// in the `pre-TE` workflow to recover the corresponding primary test and
				// complete it with the test result from the add-on test.
				var primaryTestId = value.Test.Test.TestId;

				if (!TryGetContextKeyPrimaryTestKeyId(value, out var testIdentifier))
					throw new NotSupportedException($"INTERNAL INTEGRITY FAILURE!{System.Environment.NewLine}KeyID was not found in the add-on test result's context dictionary. This indicates a programming error!");
				if (!TryGetContextKeyPrimaryTestId(value, out var primaryTestID))
					throw new NotSupportedException($"INTERNAL INTEGRITY FAILURE!{System.Environment.NewLine}Primary TestID was not found in the add-on test result's context dictionary. This indicates a programming error!");
				

				var returnedTestEnvelope = (ITestEnvelopeMutable)value;

				// N.B. The test envelope tracker *may* be empty if we wait too long
				// for an add-on test to finish and the test object is removed from
				// the tracker by a maintenance call to `CleanupAbandonedTestObjects()`.
				if (TestEnvelopeTracker.ContainsKey(testIdentifier))
				{
					var returnedTestMutableTestEnvelope = (ITestEnvelopeMutable)value;

					// Get the corresponding test envelope from the shelf. We want
					// the *original* primary test envelope along with *all* of the
					// monitor test results that we have accumulated from this
					// test's spawned add-on tests. We will replace the test
					// results of the primary test envelope with our current
					// accumulated test results and post the web hook.
					ITestEnvelope primaryTestEnvelope = null;
					try
					{
						// Take removes the entry, so concurrent add-on results for the same
						// primary are serialized: the loser gets KeyNotFoundException.
						primaryTestEnvelope = TestEnvelopeDataShelf.Take(testIdentifier);
					}
					catch(KeyNotFoundException)
					{
						//This exception occur when the key is taken by other add-on test result.

						// Handle retry till reaches max retry count
						if (returnedTestMutableTestEnvelope.ContextSettings.TryGetValue("AddOn-Retry-Count", out var currentRetryAttemptStr))
						{
							// Throws FormatException if the stored count is not an integer.
							int currentRetryCount = int.Parse(currentRetryAttemptStr);
							if (currentRetryCount < Policy.MaxRetryCount)
							{
								currentRetryCount++;
								returnedTestMutableTestEnvelope.ContextSettings["AddOn-Retry-Count"] = $"{currentRetryCount}";
							}
							else
								ThrowTestProcessingCompletedException(primaryTestId, "This is an expected behaviour in the workflow step {1}, Max retry exceeded. The add-on test {0} results for the TestId: " + primaryTestID + " will be dropped.");
						}
						else
						{
							currentRetryAttemptStr = "1";
							returnedTestMutableTestEnvelope.ContextSettings["AddOn-Retry-Count"] = currentRetryAttemptStr;
						}

						// Requeues this add-on result to itself as a new message and retries the
						// merge later; after Policy.MaxRetryCount requeues the result is dropped.
						PostTestResultAvailableMessageToSelf(value);

						// The count in the message is the value read before the increment.
						ThrowExceptionForAddOnTestRetry(primaryTestId, "This is an expected behaviour in the workflow step {1},This starts/continues the add-on results retry cycle. " +
							"The current add-on test {0} result tagging retry count is " + currentRetryAttemptStr + " for TestId: " + primaryTestID + ".");
					}

					// Mutate the add-on test result into the primary test result and transfer
					// the monitor test results from the returned add-on test envelope into
					// the primary test envelope that we just removed from the
					// the test envelope shelf.
					var mutablePrimaryTestEnvelope = (ITestEnvelopeMutable)primaryTestEnvelope;
					var mutablePrimaryTestResults = (ITestResultsMutable)mutablePrimaryTestEnvelope.TestResults;
					foreach (var monitorTestResult in returnedTestEnvelope.TestResults.MonitorResults)
					{
						var mutableMonitorTestResult = (IMonitorTestResultsMutable)monitorTestResult;
						((IDictionary<string, object>)mutableMonitorTestResult.OtherData)["AddOn-Test-Type"] = value.Test.TestManagement.MonitorTypeBitFlags;
						mutablePrimaryTestResults.MonitorResults.Add(monitorTestResult);
					}

					// Mark the add-on test as returned. We don't remove the context setting in
					// the workflow context because we're relying upon setting `false` for the
					// key and bulk keys in the workflow step before this one.
					mutablePrimaryTestEnvelope.ContextSettings[primaryTestId.ToString()] = true.ToString();

					// Only keys with the "M99999" prefix count, and All over no keys is true, so a
					// primary with no matching keys is posted at once.
					if (!HasReceivedAllAddOnTestResults(primaryTestEnvelope.ContextSettings))
					{
						// Put the test envelope back on the shelf. We will return to
						// this branch from another add-on test handled by the maintenance
						// tasks or by a subsequent application service.
						TestEnvelopeDataShelf.Put(testIdentifier, primaryTestEnvelope);
					}
					// We can get a timeout exception (KeyNotFoundException) removing the test envelope
					// if all of the results have been returned after the `TestEnvelopeTracker.ContainsKey()`
					// check . All is not lost however. Just post the primary test test result available
					// message.
					else
					{
						try
						{
							// Remove throws if maintenance already dropped the entry; the primary
							// result is posted anyway by finally.
							TestEnvelopeTracker.Remove(testIdentifier);
						}
						catch (KeyNotFoundException)
						{
							ThrowTestProcessingCompletedException(primaryTestId, "This is an expected behaviour in workflow step {1}, Add-on test {0} timeout period has expired right before we remove it from the tracker." +
								" Nonetheless we are posting the test results for TestId: " + primaryTestID + ".");
						}
						finally
						{
							// Don't return until we post the test result so the workflow step manager
							// can dispatch more work on this worker process.
							PostTestResultAvailableMessageToSelf(primaryTestEnvelope);
						}
					}

					// Reached after a re-shelve or a successful post; the add-on result itself is
					// never passed further.
					ThrowTestProcessingCompletedException(primaryTestId, "This is an expected behaviour in workflow step {1}, Add-on test {0} results are tagged to primary test results with TestId: " + primaryTestID + ". Dropping the add-on test result and exiting the workflow.");
				}
				else
					ThrowTestProcessingCompletedException(primaryTestId, "This is an expected behaviour in workflow step {1}, Add-on timeout period has expired for the TestId: " + primaryTestID + ". Dropping the add-on test {0} result and exiting the workflow.");
			}
			else
				NextStep.Process(value);
		}

		// We're relying on the `AddOn-Test` and `Has-AddOn-Tests` contexts to manage this
		// test result processing flow. 
		private bool HasReceivedAddOnTestResults(ITestEnvelope value)
		{
			return value.ContextSettings.ContainsKey("AddOn-Test");
		}

		// Inspect the primary test context dictionary to see if we've received all of the
		// add-on test results that we are expecting for the primary test.
		private bool HasReceivedAllAddOnTestResults(IReadOnlyDictionary<string, string> primaryTestContextSettings)
		{
			// Keys are matched with a culture-sensitive StartsWith; values compare against
			// bool.ToString(), which is "True".
			return primaryTestContextSettings
				.Where((kvp) => kvp.Key.StartsWith("M99999"))
				.All(kvp => kvp.Value == true.ToString());
		}

		private bool TryGetContextKeyPrimaryTestKeyId(ITestEnvelope testEnvelope, out string testIdentifier)
		{
			return testEnvelope.ContextSettings.TryGetValue("KeyID", out testIdentifier);
		}

		private bool TryGetContextKeyPrimaryTestId(ITestEnvelope testEnvelope, out string testId)
		{
			return testEnvelope.ContextSettings.TryGetValue("Primary-TestID", out testId);
		}

		protected virtual void PostTestResultAvailableMessageToSelf(ITestEnvelope testEnvelope)
		{
			var transactionMessage = TransactionResultAvailableMessageFactory.Create(MicroserviceAddress.Self, testEnvelope, null);

			MessageDispatcher.DeliverMessage(transactionMessage);
		}

		protected virtual void ThrowExceptionForAddOnTestRetry(TestId testId, string message)
		{
			throw new WorkflowStepCancelledException(testId, nameof(WfTestResultsProcessAddOnTestResults), message);
		}

		protected virtual void ThrowTestProcessingCompletedException(TestId testId, string message)
		{
			throw new WorkflowStepCancelledException(testId, nameof(WfTestResultsProcessAddOnTestResults), message);
		}
	}
}
