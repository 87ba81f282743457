using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using MivoRia.Agent.Domain.Entities.Test;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Interprocess;
using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.Workflow.Library.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

/// <summary>
/// Handles delegation of test/result-processing workflows to monitor sets; shared between execution and result-processing workflows.
/// <para>
/// Implements <see cref="ITestWorkFlowChainCoordinator" /> and extends its capabilities with <see cref="ITestWorkFlowChainCoordinator2" />
/// and <see cref="ITestWorkFlowChainCoordinator3" /> in order to obtain monitor set ID and keep count of active, obtained and released workflows.
/// Both these implemenations are expecting to get testEnvelope as parameter to dispatch calls using it.
/// </para>
/// <para>
/// For test execution, delegate instances may be obtained for each test (<see cref="IWorkflowStep{T}" />).
/// These instances are expected to be released after the chain completely processes the test.
/// Test execution workflow coordinator provides access to capacity management.
/// </para>
/// <para>
/// For result processing, a single delegate instance of <see cref="IWorkflowStep{T}" /> will be made available for the entire
/// result processing workflow. This instance will be obtained once per result. Result processing
/// workflow coordinator does not provide access to capacity management.
/// </para>
/// <para>
/// During network outage, dispatch of new tests for ongoing monitor sets are ignored; instead of delegation, they throw <see cref="WorkflowUnavailableException" />,
/// and provides no <see cref="IWorkflowStep{T}" />. Workflow coordinator handles network outage notifications directly.
/// </para>
/// <para>
/// Managing released (completed) tests marks them as no longer active (used for access control).
/// </para>
/// </summary>
internal partial class WorkflowCoordinator : ITestWorkFlowChainCoordinator3
{
  protected ICancellationToken CancellationToken { get; }

  protected INotifyNetworkOutage NotifyNetworkOutage { get; }

  protected ITestWorkFlowChainCoordinatorPolicy Policy { get; }

  protected string WorkFlowName { get; }

  protected bool UseCapacityManagement { get; }

  protected IContextLoggableCapacityManager CapacityManager { get; }

  protected bool IsShutDown => _isShutDown != 0;

  /// <summary>
  /// Gets the coordinated workflow.
  /// </summary>
  /// <value>
  /// The coordinated workflow.
  /// </value>
  /// <remarks>Workflow retrieved from the factory during construction; assigned null when chain coordinator is shut down.</remarks>
  protected IWorkflowStep<ITestEnvelope> Workflow { get; private set; }

  /// <summary>
  /// Obtain the next workflow (or single-step) delegate chain to be used in execution of results processing workflow.
  /// </summary>
  /// <param name="monitorSet">The monitor set.</param>
  /// <param name="testEnvelope">A <see cref="ITestEnvelope"/> to capture the required information about test.</param>
  /// <returns>
  /// A tuple containing a workflow ID and the delegate reference to initiate execution of the workflow for the specified monitor set.
  /// Note that it is vital to use the workflow ID as a correlation ID to calls to release the workflow when it has completed.
  /// </returns>
  /// <exception cref="NotSupportedException"></exception>
  public virtual KeyValuePair<string, IWorkflowStep<ITestEnvelope>> ObtainWorkflowForMonitorSet(MonitorSetId monitorSet, ITestEnvelope testEnvelope)
  {
    // Logger is null when the envelope is not loggable; it is passed on to the capacity manager as
    // is.
    var logger = (testEnvelope as ILoggableTestEnvelope)?.Logger;

    // Cancellation is checked before any validation, so a cancelled token wins over argument
    // errors.
    CancellationToken.Token.ThrowIfCancellationRequested();

    // validate parameters and state
    ValidateMonitorSet(monitorSet);
    ArgumentNullException.ThrowIfNull(testEnvelope, nameof(testEnvelope));

    var testId = TestEnvelopeUtility.GetTestId(testEnvelope);
    var reportWindowTime = TestEnvelopeUtility.GetTestReportWindowTime(testEnvelope);

    // Rejected before any capacity is acquired, so an invalid ID never consumes a slot.
    if (testId == TestId.Invalid)
      throw new ArgumentOutOfRangeException(nameof(testId), "test ID must be a valid value");

    // The shutdown and outage checks come before capacity acquisition, so a refused request holds
    // no capacity.
    if (IsShutDown)
      throw new WorkflowUnavailableException(
          testId,
          $"Workflow coordinator instance has been shut down; no execution/processing capacity is available " +
          $"for monitor set {monitorSet} in workflow '{WorkFlowName}'.");

    if (IsNetworkOutageActive)
      throw new WorkflowUnavailableException(
          testId,
          $"Network outage is active; all tests and results processing are paused and no " +
          $"execution/processing capacity is available for monitor set {monitorSet} in workflow " +
          $"'{WorkFlowName}'.");

    // attempt to obtain execution capacity
    if (UseCapacityManagement && !CapacityManager.TryAcquireCapacity(monitorSet, logger))
      throw new WorkflowUnavailableException(testId, $"Execution capacity reached.");

    // create correlation ID and save to active workflow IDs set
    var workflowId = MakeWorkflowId(monitorSet, testId, reportWindowTime);
    // Capacity was already taken at this point, so a duplicate ID must hand it back before
    // throwing or the slot would leak.
    if (!ActiveWorkflowIds.Add(workflowId))
    {
      // either an existing workflow ID (shouldn't actually happen, a unique GUID is generated as part of workflow ID)
      // or the low probability duplicate GUID
      if (UseCapacityManagement)
        _ = CapacityManager.TryReleaseCapacity(monitorSet, logger);
      // Always throws NotSupportedException unless a derived type overrides it, so the pair below
      // is not reached for a duplicate.
      ThrowInternalIntegrityException(monitorSet, "duplicate workflow ID generated: " + workflowId);
    }

    // Every caller gets the same shared Workflow instance; only the ID is per call.
    var workflowPair = new KeyValuePair<string, IWorkflowStep<ITestEnvelope>>(workflowId, Workflow);
    return workflowPair;
  }

  /// <summary>
  /// Releases the specified monitor set.
  /// </summary>
  /// <param name="workflowId">Workflow ID returned from ObtainWorkflowForMonitorSet.</param>
  /// <param name="testEnvelope">A <see cref="ITestEnvelope"/> which contains the required information about test.</param>
  /// <exception cref="NotSupportedException"></exception>
  public virtual void ReleaseWorkflowForMonitorSet(string workflowId, ITestEnvelope testEnvelope)
  {
    CancellationToken.Token.ThrowIfCancellationRequested();

    ValidateWorkflowId(workflowId);
    var logger = (testEnvelope as ILoggableTestEnvelope)?.Logger;

    // After shutdown, release does not return capacity and the ID stays in the active set.
    if (IsShutDown)
    {
      WorkflowReleaseIgnored(workflowId, "workflow coordinator instance has been shut down; released workflow will not increment available execution capacity");
    }
    else if (!ActiveWorkflowIds.Remove(workflowId))
    {
      // workflow obtained from another instance of workflow chain coordinator, or might be already released
      WorkflowReleaseIgnored(workflowId, "workflow ID not found in active workflow IDs set; release ignored. This indicates that the workflow has already been released or was never obtained from this coordinator instance.");
    }
    else
    {
      // The monitor set is parsed from the ID's first segment, so IDs not made by MakeWorkflowId
      // can throw here.
      var monitorSet = GetMonitorSetIdFromWorkflowId(workflowId);
      ValidateMonitorSet(monitorSet);

      // The result is discarded; a failed release is not reported.
      if (UseCapacityManagement)
        // if CapacityManager was not successful, the local accounting is out of whack
        _ = CapacityManager.TryReleaseCapacity(monitorSet, logger);
    }
  }

  /// <summary>
  /// Determines whether [is workflow chain available] [the specified test type ID].
  /// </summary>
  /// <param name="workflowId"></param>
  /// <param name="workflowPair">The delegate to use to continue processing of the workflow.</param>
  /// <returns><c>true</c> if a workflow chain is available; otherwise, <c>false</c>.</returns>
  public bool TryGetWorkflowStep(string workflowId, out KeyValuePair<string, IWorkflowStep<ITestEnvelope>> workflowPair)
  {
    CancellationToken.Token.ThrowIfCancellationRequested();

    ValidateWorkflowId(workflowId);
    workflowPair = default;

    // Returns false with a default pair rather than throwing, unlike ObtainWorkflowForMonitorSet.
    if (IsShutDown)
      return false;

    if (IsNetworkOutageActive)
      return false;

    var monitorSet = GetMonitorSetIdFromWorkflowId(workflowId);
    ValidateMonitorSet(monitorSet);

    // active test check
    if (!ActiveWorkflowIds.Contains(workflowId))
      return false;

    workflowPair = new KeyValuePair<string, IWorkflowStep<ITestEnvelope>>(workflowId, Workflow);
    return true;
  }

  /// <summary>
  /// Shutdown by finalizing any pending obtain/release calls and not accepting any more requests. After this call, all calls
  /// to <see cref="ObtainWorkflowForMonitorSet" />, <see cref="ReleaseWorkflowForMonitorSet" />,
  /// can/should be NOP.
  /// </summary>
  public void Shutdown()
  {
    // CompareExchange makes shutdown run once even under concurrent calls; later calls do nothing.
    if (Interlocked.CompareExchange(ref _isShutDown, 1, 0) == 0)
    {
      // Obtain and lookup refuse work once shut down, so the null Workflow is not handed out by
      // them.
      Workflow = null;
      // Unsubscribing lets the outage notifier stop referencing this instance.
      NotifyNetworkOutage.NetworkOutageDetected -= this.NotifyNetworkOutage_NetworkOutageDetected;
      NotifyNetworkOutage.NetworkOutageBackoffTimeExpired -= this.NotifyNetworkOutage_NetworkOutageBackoffTimeExpired;
    }
  }
}

/// <summary>
/// Protected API used by derived types, protected members for managing network outage status.
/// </summary>
internal partial class WorkflowCoordinator
{
  /// <summary>
  /// Gets the active workflow IDs; maintained only for tests that are obtained by this instance.
  /// </summary>
  protected ConcurrentHashSet<string> ActiveWorkflowIds { get; private set; } = [];

  /// <summary>
  /// Gets or sets a value indicating whether current network status is no network (outage).
  /// </summary>
  /// <value>
  /// <c>true</c> if current network status is no network; otherwise, <c>false</c>.
  /// </value>
  protected bool IsNetworkOutageActive { get; private set; } = false;

  /// <summary>
  /// Held as an int so Interlocked can switch it; 0 means running, 1 means shut down.
  /// </summary>
  private int _isShutDown = 0;

  public WorkflowCoordinator(BusinessObjects.IContextLoggableCapacityManager capacityManager, string workFlowName, bool useCapacityManagement, ITestWorkFlowChainCoordinatorPolicy policy, IWorkflowChainFactory workflowFactory, ICancellationToken token, INotifyNetworkOutage notifyNetworkOutage)
  {
    this.CapacityManager = capacityManager ?? throw new ArgumentNullException(nameof(capacityManager));
    this.CancellationToken = token ?? throw new ArgumentNullException(nameof(token));
    this.Policy = policy ?? throw new ArgumentNullException(nameof(policy));
    this.WorkFlowName = workFlowName ?? throw new ArgumentNullException(nameof(workFlowName));
    this.NotifyNetworkOutage = notifyNetworkOutage ?? throw new ArgumentNullException(nameof(notifyNetworkOutage));
    this.UseCapacityManagement = useCapacityManagement;

    // A null factory and a factory returning null both raise ArgumentNullException naming
    // workflowFactory.
    this.Workflow = workflowFactory?.Create(workFlowName) ?? throw new ArgumentNullException(nameof(workflowFactory));

    // Subscribed last, after all fields are set, so handlers never see a half-built instance.
    NotifyNetworkOutage.NetworkOutageDetected += this.NotifyNetworkOutage_NetworkOutageDetected;
    NotifyNetworkOutage.NetworkOutageBackoffTimeExpired += this.NotifyNetworkOutage_NetworkOutageBackoffTimeExpired;
  }

  protected string FormatCapacitySlotId(string slotNumStr, int instanceId, string uniqueGuidStr)
      => $"{slotNumStr}-{instanceId}-{uniqueGuidStr}";

  protected void ValidateMonitorSet(MonitorSetId monitorSet)
  {
    if (monitorSet == MonitorSetId.Invalid)
      throw new ArgumentOutOfRangeException(nameof(monitorSet), monitorSet, "Monitor set ID not supplied.");
  }

  protected void ValidateWorkflowId(string workflowId)
  {
    ArgumentNullException.ThrowIfNull(workflowId, nameof(workflowId));
    if (string.IsNullOrWhiteSpace(workflowId))
      throw new ArgumentOutOfRangeException(nameof(workflowId), "workflow ID cannot be empty or all whitespace");
  }

  protected virtual void NotifyNetworkOutage_NetworkOutageBackoffTimeExpired(object sender, EventArgs e)
  {
    // Outage state is a single flag for every monitor set; any detection pauses all of them until
    // backoff expires.
    this.IsNetworkOutageActive = false;
  }

  protected virtual void NotifyNetworkOutage_NetworkOutageDetected(object sender, EventArgs e)
  {
    this.IsNetworkOutageActive = true;
  }

  protected virtual void HandleNetworkOutageBackoffTimeExpired(MonitorSetId monitorSet, string details)
  {
  }

  protected virtual void HandleNetworkOutageDetected(MonitorSetId monitorSet, string details)
  {
  }

  protected virtual void ThrowInternalIntegrityException(MonitorSetId monitorSet, string details)
      => throw new NotSupportedException($"INTERNAL INTEGRITY FAILURE! (Monitor set ID {monitorSet}) {details}");

  protected virtual void ThrowMonitorSetNotSupportedException(MonitorSetId monitorSet)
      => throw new NotSupportedException($"Monitor set {monitorSet} is not supported by {GetType().Name} for workflow '{WorkFlowName}'.");

  protected virtual int UpdateCapacitySharedVariable(ISharedVariable<int> sharedVar, string sharedVarName, Func<int, int> updateFunc) => sharedVar.Update(updateFunc);

  protected virtual void WorkflowReleaseIgnored(string workflowId, string reason) { }
}

/// <summary>
/// Private methods to support workflow coordination system.
/// </summary>
internal partial class WorkflowCoordinator
{
  private static MonitorSetId GetMonitorSetIdFromWorkflowId(string workflowId)
  {
    // Relies on the monitor set being the first dash-separated segment; a non-numeric or over-255
    // value makes byte.Parse throw.
    var parts = workflowId.Split('-');
    var monitorSet = new MonitorSetId(byte.Parse(parts[0]));
    return monitorSet;
  }

  /// <summary>
  /// Make a workflow ID from the specified parameters using format "{monitorSetId (2 digits)}-{testId}-{reportWindowTime (yyyyMMddHHmmss)}-{GUID}"
  /// so data within the ID can be later used for identification without requiring state be maintained to do so.
  /// Since these IDs are used throughout multiple concurrent workflows, having data encoded within enables their independent operation.
  /// </summary>
  /// <param name="monitorSet"></param>
  /// <param name="testId"></param>
  /// <param name="reportWindowTime"></param>
  /// <returns></returns>
  private static string MakeWorkflowId(MonitorSetId monitorSet, TestId testId, DateTime reportWindowTime)
  {
    // Example: monitor set 3, report window 2:05:09 PM gives "03-{testId}-…140509-{32 hex
    // digits}"; the N format has no dashes, so the GUID adds no separators.
    string id = $"{(byte)monitorSet:D2}-{testId}-{reportWindowTime:yyyyMMddHHmmss}-{Guid.NewGuid():N}";
    return id;
  }
}
