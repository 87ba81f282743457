/*
 * Per-session policy that derives the CTM timeout from the session's requested max step time
 * combined with the global multiplier and extra time. It falls back to the global CtmTimeout when
 * no usable value is given. SetOption does nothing.
 */
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities
{
  internal class GmTestSessionPolicy : IGmTestSessionPolicy
  {
    public GmTestSessionPolicy(ITestMonitorCapabilities desiredCapabilities, IGmGlobalPolicy globalPolicies)
    {
      // The global policy is checked first, so if both arguments are null the error names
      // globalPolicies.
      _gmGlobalPolicy = globalPolicies ?? throw new ArgumentNullException(nameof(globalPolicies));
      IReadOnlyDictionary<string, object> readOnlyDictionary = desiredCapabilities?.Capabilities;
      if (readOnlyDictionary == null)
      {
        // A null capabilities object and a null dictionary both throw here; the message names
        // Capabilities rather than the parameter.
        throw new ArgumentNullException(nameof(IGmTestMonitorPolicy.Capabilities));
      }

      _capabilities = readOnlyDictionary;
    }

    public Seconds CtmTimeout
    {
      get
      {
        Seconds maxStepTime;
        // A missing key and a value that is not of type Seconds (for example a plain long) both
        // fall back to the global timeout.
        if (!_capabilities.TryGetValue("common.test.max-step-time", out object capabilityObject))
        {
          return _gmGlobalPolicy.CtmTimeout;
        }

        if(capabilityObject is Seconds)
        {
          maxStepTime = (Seconds)capabilityObject;
        }
        else
        {
          return _gmGlobalPolicy.CtmTimeout;
        }
        
        // For example, a max step of 120 s with multiplier 2 and extra time 10 s gives 120 × 2 +
        // 10 = 250 s.
        return new Seconds(
            ((long)maxStepTime * _gmGlobalPolicy.CtmTimeoutMultiplier) +
            (long)_gmGlobalPolicy.CtmTimeoutExtraTime);
      }
    }

    public void SetOption(string optionName, object optionValue, MivoRia.Common.Shared.SafeRegex.Regex regEx = null)
    {
    }

    private readonly IReadOnlyDictionary<string, object> _capabilities;

    private IGmGlobalPolicy _gmGlobalPolicy;
  }
}
