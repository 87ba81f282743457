/*
 * Builds the per-monitor policy for the CLI tool. Capabilities come from the requested test
 * capabilities, with value-type entries normalized to bool, long, double or string. Settings are
 * the global policy entries whose keys start with the monitor name plus an underscore; the prefix
 * is removed and each value is parsed. SetMonitorCapabilities must run before AddUriToCapabilities
 * or AddKeepAliveFdToCapabilities, because those add to the dictionary it creates. If no
 * DataDirectory setting exists, one is filled in under a fixed Linux base path.
 */
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Helpers;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Agent.Foundation.String;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities
{
  internal class GmTestMonitorPolicy : IGmTestMonitorPolicy
  {
    public GmTestMonitorPolicy(ILoggerServices loggerServices)
    {
      // A null loggerServices and a null logger returned from it both surface as
      // ArgumentNullException for loggerServices.
      ILog logger = loggerServices?.GetLogger(GetType());
      if (logger == null)
      {
        throw new ArgumentNullException(nameof(loggerServices));
      }

      _logger = logger;
    }

    public IReadOnlyDictionary<string, object> Capabilities
    {
      get
      {
        // Returns null until SetMonitorCapabilities has run.
        return (IReadOnlyDictionary<string, object>)_capabilities;
      }
    }

    public IReadOnlyDictionary<string, object> Settings { get; private set; }

    public void AddUriToCapabilities(Uri testUri)
    {
      if (testUri == null)
      {
        throw new ArgumentNullException(nameof(testUri));
      }

      var hostName = testUri.Host;
      var escapedUriStr = testUri.ToString();
      // Every occurrence of the host text in the full URI string is replaced, not only the host
      // part, using the form HostNameUtility returns.
      escapedUriStr = escapedUriStr.Replace(hostName, HostNameUtility.ReverseTokenizeWildcardOrSpecialCharactersInHost(hostName));
      // Requires SetMonitorCapabilities to have run first. Add throws ArgumentException if the key
      // is already present, so this can succeed only once per capabilities dictionary.
      _capabilities.Add("test.common.url", escapedUriStr);
    }

    public void AddKeepAliveFdToCapabilities(string fd)
    {
      if (fd == null)
      {
        throw new ArgumentNullException(nameof(fd));
      }

      // Has the same precondition and once-only rule as the URL entry above.
      _capabilities.Add("test.common.keep-alive-fd", fd);
    }

    public void SetMonitorCapabilities(ITestMonitorCapabilities desiredCapabilities)
    {
      if (desiredCapabilities == null)
      {
        throw new ArgumentNullException(nameof(desiredCapabilities));
      }

      // Replaces the whole dictionary, discarding any URL or fd entries added earlier. Each value
      // goes through DoTypeConversion.
      _capabilities =
          desiredCapabilities.Capabilities.ToDictionary(kv => kv.Key, kv => DoTypeConversion(kv.Value));
    }

    public void SetMonitorSettings(string monitorName, ITestMonitorPolicy2 globalPolicy)
    {
      GeneralValidationHelper.VerifyArgument(monitorName, nameof(monitorName), GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);

      if (globalPolicy == null)
      {
        throw new ArgumentNullException(nameof(globalPolicy));
      }

      try
      {
        // Both the prefix filtering and the parsing happen here. The result replaces any earlier
        // Settings.
        Settings = FindMonitorSettings(monitorName, globalPolicy);
      }
      catch (ArgumentException ex)
      {
        // Only ArgumentException and its subclasses are wrapped. A null PolicyDictionary
        // (ArgumentNullException from Where) and a monitor name too short for the suffix
        // (ArgumentOutOfRangeException from Substring) both end up here.
        ThrowFatalPluginMonitorException(ex);
      }
    }

    private IReadOnlyDictionary<string, object> FindMonitorSettings(
        string monitorName, ITestMonitorPolicy2 globalPolicy)
    {
      IDictionary<string, object> monitorSettings = new Dictionary<string, object>();
      IDictionary<string, string> policyDictionary = globalPolicy.PolicyDictionary?.ToDictionary(
        kvp => kvp.Key, kvp => kvp.Value);
      // For example, for monitor FooTestMonitor, the key FooTestMonitor_DataDirectory is selected
      // and stored as DataDirectory.
      string monitorNameWithUnserscore = monitorName + Underscore;

      monitorSettings =
        policyDictionary
        .Where(kvp => kvp.Key.StartsWith(monitorNameWithUnserscore))
        .ToDictionary(kv => kv.Key, kv => kv.Value as object)
        .ToDictionary(
          kvp =>
          {
            string key = kvp.Key.ToString();
            // Because of the StartsWith filter the first match is at index 0, so only the leading
            // prefix is removed.
            int index = key.IndexOf(monitorNameWithUnserscore);
            if (index >= 0)
            {
              return key.Remove(index, monitorNameWithUnserscore.Length);
            }
            return key;
          },
          kvp => DoNativeTypeConversion(kvp.Value.ToString()));

      // A DataDirectory that comes from the policy is kept as parsed; only a missing key gets the
      // default.
      if (!monitorSettings.ContainsKey("DataDirectory"))
      {
        string defaultDataDirectory = GetDefaultDataDirectory(monitorName);
        monitorSettings.Add("DataDirectory", defaultDataDirectory);
      }

      // The cast succeeds because ToDictionary produces a Dictionary, which implements
      // IReadOnlyDictionary.
      return (IReadOnlyDictionary<string, object>)monitorSettings;
    }

    /// <summary>
    /// Tries bool, then long, then double, and otherwise keeps the string. The numeric parses use
    /// the invariant culture. For example, "True" gives a bool, "42" gives long 42, "4.5" gives
    /// double 4.5, "1e3" gives double 1000, and "abc" stays a string.
    /// </summary>
    private object DoNativeTypeConversion(string value)
    {
      bool boolValue;
      if (bool.TryParse(value, out boolValue))
        return boolValue;

      long longValue;
      if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out longValue))
        return longValue;

      double doubleValue;
      if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue))
        return doubleValue;

      return value;
    }

    /// <summary>
    /// Reference types such as strings and dictionaries pass through unchanged. Value types are
    /// formatted with the invariant culture and reparsed, so an int 5 becomes long 5 and a float
    /// 2.5f becomes double 2.5. A null value throws NullReferenceException at GetType.
    /// </summary>
    private object DoTypeConversion(object value)
    {
      if (!value.GetType().IsValueType)
        return value;

      string strValue;
      IFormattable fmt = value as IFormattable;

      strValue = fmt?.ToString(null, CultureInfo.InvariantCulture)
          ?? value.ToString();

      return DoNativeTypeConversion(strValue);
    }

    /// <summary>
    /// Cuts the length of "TestMonitor" (11 characters) off the end without checking that this
    /// suffix is really there. For example, FooTestMonitor gives /var/MivoRia/Agent/Plugins/Foo. A
    /// name shorter than 11 characters makes Substring throw.
    /// </summary>
    private string GetDefaultDataDirectory(string monitorName)
    {
      string monitorNameWithOutSuffix =
          monitorName.Substring(0, monitorName.Length - MonitorNameSuffix.Length);

      return Path.Combine(Default.BaseDataDirectoryLinux, monitorNameWithOutSuffix);
    }

    /// <summary>
    /// Always throws, so nothing placed after a call to it will run.
    /// </summary>
    private void ThrowFatalPluginMonitorException(Exception ex)
    {
      throw new FatalPluginMonitorException(
          "Mivoria General Command-Line Tool Monitor",
          "Unexpected exception", ex);
    }

    private static class Default
    {
      public const string BaseDataDirectoryLinux = "/var/MivoRia/Agent/Plugins/";
    }

    private const string MonitorNameSuffix = "TestMonitor";

    private const string Underscore = "_";

    private readonly ILog _logger;

    private IDictionary<string, object> _capabilities;
  }
}
