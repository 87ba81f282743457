using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Support
{
  /// <summary>
  /// Creates TriggerAction instances.
  /// </summary>
  public interface ITriggerActionFactory
  {
    /// <summary>
    /// Create a TriggerAction instance.
    /// </summary>
    /// <param name="thresholdValue">The threshold value at which the triggering action will be fired when reached.</param>
    /// <param name="thresholdInterval">The time duration at which to aggregate the counter and measure time passed by.</param>
    /// <param name="context">A context object for the caller's use.</param>
    /// <returns>A TriggerAction instance.</returns>
    ITriggerAction Create( ulong thresholdValue, Milliseconds thresholdInterval, object context );
  }
}
