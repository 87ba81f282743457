/*
 * Policy that reports which monitor types accept special characters in host names. It starts from
 * a fixed default flag set and passes the system policy and policy dictionary to the base Policy,
 * with null as the third argument.
 */
namespace MivoRia.Agent.Dto.Internal.Policies;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Foundation.Policy;

internal class TestSettingsConverterPolicy : Policy, ITestSettingsConverterPolicy
{
  private static class Default
  {
    public const AvailableMonitorTypeFlags DefaultMonitorsSupportingSpecialHostCharacters = (AvailableMonitorTypeFlags)12288L;
  }

  /// <summary>
  /// The private setter means only this class can replace the default value.
  /// </summary>
  public AvailableMonitorTypeFlags MonitorsSupportingSpecialHostCharacters { get; private set; } = Default.DefaultMonitorsSupportingSpecialHostCharacters;

  public TestSettingsConverterPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary) : base(systemPolicy, policyDictionary, null)
  { }
}
