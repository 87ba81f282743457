/*
 * Declares the web proxy policy setting that limits how long regex matching may run for each
 * bypass-list entry, measured in seconds.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies
{
  /// <summary>
  /// Global settings related to WebProxy
  /// </summary>
  public interface IWebProxyPolicy
  {
    [PolicyDescription( "Timeout for the Regex matching we perform for each item in the bypass list" )]
    Seconds BypassListRegexTimeout { get; }
  }
}
