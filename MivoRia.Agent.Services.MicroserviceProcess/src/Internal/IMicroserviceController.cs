using System.Collections.Generic;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal
{
  /// <summary>
  /// Performs service-level business logic when start, stop or reset operations are requested via command line, etc.
  /// </summary>
  internal interface IMicroserviceController
  {
    /// <summary>
    /// System status comprising start, stop or reset.
    /// </summary>
    MicroserviceStates State { get; set; }

    /// <summary>
    /// Token cancelled when the service stops or resets.
    /// </summary>
    System.Threading.CancellationToken Token { get; }

    /// <summary>
    /// Cancel the service token without changing the state.
    /// </summary>
    void Cancel();

    /// <summary>
    /// Perform start system status operation.
    /// </summary>
    void DoStart();

    /// <summary>
    /// Perform stop system status operation.
    /// </summary>
    void DoStop();

    /// <summary>
    /// Perform reset system status operation.
    /// </summary>
    void DoReset();

    /// <summary>
    /// Perform dynamic Policy update operation.
    /// </summary>
    /// <param name="policyEntries">Policy settings in key:value pair format.</param>
    void DoUpdatePolicies( IReadOnlyDictionary<string, string> policyEntries );
  }
}
