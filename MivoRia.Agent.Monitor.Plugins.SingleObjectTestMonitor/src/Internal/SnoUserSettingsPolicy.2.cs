/*
 * Exposes typed user settings read from the global policy, using each property's own name as the
 * key. Every getter parses again on each read and returns null when the entry is missing or does
 * not parse.
 */
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal;

internal class SnoUserSettingsPolicy : ISnoUserSettingsPolicy2
{
    protected ITestMonitorPolicy GlobalPolicy;
    public SnoUserSettingsPolicy(ITestMonitorPolicy globalPolicy)
    {
        GlobalPolicy = globalPolicy;
    }

    public int? BypassRegexTimeout
    {
        get
        {
            int? val = null;
            // For example, "500" yields 500, while "abc" or an empty value yields null rather than
            // an exception.
            if (int.TryParse(GlobalPolicy[nameof(BypassRegexTimeout)], out int result))
                val = result;
            return val;
        }
    }
    public int? HttpVersion { 
        get
        {
            int? val = null;
            if (int.TryParse(GlobalPolicy[nameof(HttpVersion)], out int result))
                val = result;
            return val;
        }    
    }
    public int? MaxBytesPerUrl {
        get
        {
            int? val = null;
            // Returns null, not zero, when the entry is absent, so callers can tell "unset" from
            // an explicit 0.
            if (int.TryParse(GlobalPolicy[nameof(MaxBytesPerUrl)], out int result))
                val = result;
            return val;
        }
    }
    public bool? IsKerberosEnabled {
        get
        {
            bool? val = null;
            // bool.TryParse accepts only "true" or "false", in any case; "1" or "yes" gives null.
            if (bool.TryParse(GlobalPolicy[nameof(IsKerberosEnabled)], out bool result))
                val = result;
            return val;
        }    
    }
    public int? MaxLogLength {
        get
        {
            int? val = null;
            if (int.TryParse(GlobalPolicy[nameof(MaxLogLength)], out int result))
                val = result;
            return val;
        }   
    }
}
