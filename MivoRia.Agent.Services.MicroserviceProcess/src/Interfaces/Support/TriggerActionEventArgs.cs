using System;

namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Support
{
  /// <summary>
  /// Event data supplied when a trigger action fires, carrying the value that reached the threshold.
  /// </summary>
  public class TriggerActionEventArgs : EventArgs
  {
    /// <summary>
    /// Holds the counter value seen at the time the trigger fired.
    /// </summary>
    public TriggerActionEventArgs( ulong actualTriggerValue )
    {
      ActualTriggerValue = actualTriggerValue;
    }

    public ulong ActualTriggerValue { get; }
  }
}
