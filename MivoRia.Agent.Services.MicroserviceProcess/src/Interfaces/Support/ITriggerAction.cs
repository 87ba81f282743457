using System;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Support
{
  /// <summary>
  /// A counter that fires Triggered once it reaches a threshold within an interval, then starts
  /// again from zero.
  /// </summary>
  public interface ITriggerAction
  {
    /// <summary>
    /// The callback function to fire whenever an occurence meets the CurrentValue >= ThresholdValue condition.
    /// </summary>
    event EventHandler<TriggerActionEventArgs> Triggered;

    /// <summary>
    /// Arbitrary context object, mainly for use by handlers of the Triggered event.
    /// </summary>
    object ContextObject { get; }

    /// <summary>
    /// The current accumuated value. Resets whenever the Interval has elapsed or manually via a call to Reset();.
    /// </summary>
    ulong CurrentValue { get; }

    /// <summary>
    /// Increments the current value by 1.
    /// </summary>
    void IncrementValue();

    /// <summary>
    /// Manually reset the current value back to 0.
    /// </summary>
    void Reset();
  }
}
