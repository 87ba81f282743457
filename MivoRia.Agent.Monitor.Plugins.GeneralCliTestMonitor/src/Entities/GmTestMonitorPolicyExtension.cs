/*
 * Serializes a monitor policy's capabilities and settings to JSON, replacing the values of listed
 * credential keys with asterisks. A masked token dictionary keeps its entry count, so three tokens
 * show as "***** (3)". Settings are serialized unmasked. Only JsonSerializationException is
 * wrapped into FatalPluginMonitorException.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities
{
  internal static class GmTestMonitorPolicyExtension
  {
    public static string GetMaskedJson(this IGmTestMonitorPolicy gmTestMonitorPolicy)
    {
      IDictionary<string, object> masked = new Dictionary<string, object>();

      // Null capabilities produce an empty Capabilities object in the output rather than an error.
      if(gmTestMonitorPolicy.Capabilities != null)
      {
        foreach (KeyValuePair<string, object> kvp in gmTestMonitorPolicy.Capabilities)
        {
          // The key match is exact and case-sensitive; any other key is copied through unmasked.
          if (SensitiveDataKeys.Contains(kvp.Key))
          {
            masked[kvp.Key] = kvp.Value is Dictionary<string, TestToken> dict ? $"***** ({dict.Count})" : "*****";
          }
          else
          {
            masked[kvp.Key] = kvp.Value;
          }
        }
      }
      
      Dictionary<string, object> result = new Dictionary<string, object>
      {
        { "Capabilities", masked },
        { "Settings", gmTestMonitorPolicy.Settings },
      };

      try
      {
        return JsonConvert.SerializeObject(result);
      }
      catch (JsonSerializationException ex)
      {
        throw new FatalPluginMonitorException(
            "Mivoria General Command-Line Tool Monitor",
            "Error during serialization of maskedPolicy",
            ex);
      }
      finally 
      { 
        masked = null; result = null;
      }
    }

    private static readonly HashSet<string> SensitiveDataKeys = new HashSet<string>{
        "common.test.auth-certificates",
        "test.common.auth-credentials", 
        "test.common.auth-tokens", 
        "common.test.auth-username",
        "test.common.certificate-pass-phrase",
        "common.test.auth-password",
        "test.proxy.username",
        "test.proxy.password"
      };
  }
}
