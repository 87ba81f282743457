/*
 * Exposes the CLI test monitor's global settings as typed properties. Each getter asks the
 * base-class TryGetGlobalPolicyValue lookup for a named key. When that lookup reports no value,
 * the getter falls back to a constant in the nested Default class. Some timeouts are read directly
 * as Seconds, others as plain integers that the getter wraps in Seconds or Milliseconds, so the
 * getter fixes the unit. Values are looked up again on every access; only the assembly directory
 * behind the default base location is computed once.
 */
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.Policy;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;
using System;
using System.IO;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities
{
  internal class GmGlobalPolicy : GlobalPolicy, IGmGlobalPolicy
  {
    public GmGlobalPolicy(ITestMonitorPolicy globalPolicy)
      : base(globalPolicy)
    {
    }

    /// <summary>
    /// Hands back the raw policy held by the base class, for callers that need keys this class has
    /// no property for.
    /// </summary>
    public ITestMonitorPolicy GlobalPolicy
    {
      get
      {
        return TestMonitorPolicy;
      }
    }

    /// <summary>
    /// Read directly as a Seconds value. GmTestSessionPolicy returns this when a session gives no
    /// usable max step time.
    /// </summary>
    public Seconds CtmTimeout
    {
      get
      {
        Seconds ctmTimeout;
        return !TryGetGlobalPolicyValue("CtmTimeout", out ctmTimeout) ?
            Default.CtmTimeout :
            ctmTimeout;
      }
    }

    /// <summary>
    /// Factor applied to a session's max step time in GmTestSessionPolicy.CtmTimeout; the default
    /// is 2.
    /// </summary>
    public int CtmTimeoutMultiplier
    {
      get
      {
        int ctmTimeoutMultiplier;
        return !TryGetGlobalPolicyValue("CtmTimeoutMultiplier", out ctmTimeoutMultiplier) ?
            Default.CtmTimeoutMultiplier :
            ctmTimeoutMultiplier;
      }
    }

    /// <summary>
    /// The policy stores a whole number of seconds, which is wrapped here. GmTestSessionPolicy adds
    /// it after applying the multiplier.
    /// </summary>
    public Seconds CtmTimeoutExtraTime
    {
      get
      {
        int ctmTimeoutExtraTime;
        return !TryGetGlobalPolicyValue("CtmTimeoutExtraTime", out ctmTimeoutExtraTime) ?
            Default.CtmTimeoutExtraTime :
            new Seconds(ctmTimeoutExtraTime);
      }
    }

    public string CtmBaseLocation
    {
      get
      {
        string ctmBaseLocation;
        return !TryGetGlobalPolicyValue("CtmBaseLocation", out ctmBaseLocation) ?
            Default.CtmBaseLocation :
            ctmBaseLocation;
      }
    }

    public string CtmPreferredLocation
    {
      get
      {
        string ctmPreferredLocation;
        return !TryGetGlobalPolicyValue("CtmPreferredLocation", out ctmPreferredLocation) ?
            Default.CtmPreferredLocation :
            ctmPreferredLocation;
      }
    }

    public string ManifestFileName
    {
      get
      {
        string manifestFileName;
        return !TryGetGlobalPolicyValue("ManifestFileName", out manifestFileName) ?
            Default.ManifestFileName :
            manifestFileName;
      }
    }

    public string ManifestChecksumFileName
    {
      get
      {
        string manifestChecksumFileName;
        return !TryGetGlobalPolicyValue("ManifestChecksumFileName", out manifestChecksumFileName) ?
            Default.ManifestChecksumFileName :
            manifestChecksumFileName;
      }
    }

    /// <summary>
    /// A byte-typed lookup, so the policy value must fit that type; the default version is 1.
    /// </summary>
    public byte ManifestFileVersion
    {
      get
      {
        byte manifestFileVersion;
        return !TryGetGlobalPolicyValue("ManifestFileVersion", out manifestFileVersion) ?
            Default.ManifestFileVersion :
            manifestFileVersion;
      }
    }

    /// <summary>
    /// Returned as-is with no range check, so a zero or negative policy value passes straight
    /// through.
    /// </summary>
    public int ManifestNameMaxLength
    {
      get
      {
        int manifestNameMaxLength;
        return !TryGetGlobalPolicyValue("ManifestNameMaxLength", out manifestNameMaxLength) ?
            Default.ManifestNameMaxLength :
            manifestNameMaxLength;
      }
    }

    public int ManifestSchemeIdMaxLength
    {
      get
      {
        int manifestSchemeIdMaxLength;
        return !TryGetGlobalPolicyValue("ManifestSchemeIdMaxLength", out manifestSchemeIdMaxLength) ?
            Default.ManifestSchemeIdMaxLength :
            manifestSchemeIdMaxLength;
      }
    }

    public int ManifestMonitorVersionMaxLength
    {
      get
      {
        int ManifestMonitorVersionMaxLength;
        return !TryGetGlobalPolicyValue("ManifestMonitorVersionMaxLength", 
          out ManifestMonitorVersionMaxLength) ?
            Default.ManifestMonitorVersionMaxLength :
            ManifestMonitorVersionMaxLength;
      }
    }

    /// <summary>
    /// The policy holds an integer count of seconds; the default is 8 seconds.
    /// </summary>
    public Seconds KeepAliveTimeout
    {
      get
      {
        int keepAliveTimeout;
        return !TryGetGlobalPolicyValue("KeepAliveTimeout", out keepAliveTimeout) ?
            Default.KeepAliveTimeout :
            new Seconds(keepAliveTimeout);
      }
    }

    /// <summary>
    /// This integer is in milliseconds, unlike the second-based timeouts above; the default is 2000
    /// ms, that is 2 seconds.
    /// </summary>
    public Milliseconds WatchdogInterval
    {
      get
      {
        int watchdogInterval;
        return !TryGetGlobalPolicyValue("WatchdogInterval", out watchdogInterval) ?
            Default.WatchdogInterval :
            new Milliseconds(watchdogInterval);
      }
    }

    /// <summary>
    /// Directory of the executing assembly, computed once on first use. CodeBase is a URI, so its
    /// path part is unescaped (for example %20 becomes a space) before GetDirectoryName strips the
    /// file name.
    /// </summary>
    private static readonly Lazy<string> TestMonitorPath = new Lazy<string>(() =>
    Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).Path)));

    private static readonly string CtmBaseDirectoryName = "Native";

    /// <summary>
    /// Fallback values for keys the global policy lacks. They are initialized together no later
    /// than the first access to Default, and that access also forces TestMonitorPath to evaluate.
    /// </summary>
    private static class Default
    {
      public static readonly Seconds CtmTimeout = new Seconds(600L);

      public static readonly Int32 CtmTimeoutMultiplier = 2;

      public static readonly Seconds CtmTimeoutExtraTime = new Seconds(0L);

      /// <summary>
      /// A Native folder beside the assembly's directory. For example, an assembly in /x/plugin
      /// gives /x/plugin/../Native, because Path.Combine does not collapse the "..".
      /// </summary>
      public static readonly string CtmBaseLocation = 
        Path.Combine(TestMonitorPath.Value, "..", CtmBaseDirectoryName);

      /// <summary>
      /// Yields /opt/MivoRia/Monitors on Linux, where the separator is a forward slash.
      /// </summary>
      public static readonly string CtmPreferredLocation = 
        Path.Combine("/opt", "MivoRia", "Monitors");

      public static readonly string ManifestFileName = "manifest.json";

      public static readonly string ManifestChecksumFileName = "manifest.json.checksum";

      public static readonly byte ManifestFileVersion = 0x01;

      public static readonly int ManifestNameMaxLength = 128;

      public static readonly int ManifestSchemeIdMaxLength = 128;

      public static readonly int ManifestMonitorVersionMaxLength = 64;

      public static readonly Seconds KeepAliveTimeout = new Seconds(8L);

      public static readonly Milliseconds WatchdogInterval = new Milliseconds(2000);
    }
  }
}
