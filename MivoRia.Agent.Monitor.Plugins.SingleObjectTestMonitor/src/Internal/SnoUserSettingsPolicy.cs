/*
 * Exposes optional user settings read from the global test monitor policy. Each setting is looked
 * up by its own property name and parsed on every read, with nothing cached. A value that fails to
 * parse, including a null string, yields null rather than an error.
 */
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal
{
    class SnoUserSettingsPolicy : ISnoUserSettingsPolicy, ISnoUserSettingsPolicy2
    {
        protected ITestMonitorPolicy GlobalPolicy;

        public SnoUserSettingsPolicy(ITestMonitorPolicy globalPolicy)
        {
            GlobalPolicy = globalPolicy;
        }

        /// <summary>
        /// int.TryParse uses integer style with the current culture, so "5000" gives 5000 while
        /// "5,000" or "5.0" gives null. The same rule holds for the other integer settings.
        /// </summary>
        public int? BypassRegexTimeout
        {
            get
            {
                int? intUserAgent = default;
                if (int.TryParse(GlobalPolicy[nameof(BypassRegexTimeout)], out var intResult))
                {
                    intUserAgent = intResult;
                }
                return intUserAgent;
            }
        }

        public int? HttpVersion
        {
            get
            {
                int? intUserAgent = default;
                if (int.TryParse(GlobalPolicy[nameof(HttpVersion)], out var intResult))
                {
                    intUserAgent = intResult;
                }
                return intUserAgent;
            }
        }

        public int? MaxBytesPerUrl
        {
            get
            {
                int? intUserAgent = default;
                if (int.TryParse(GlobalPolicy[nameof(MaxBytesPerUrl)], out var intResult))
                {
                    intUserAgent = intResult;
                }
                return intUserAgent;
            }
        }

        /// <summary>
        /// bool.TryParse accepts only true or false, ignoring case and surrounding white space, so
        /// "TRUE" gives true while "1" or "yes" gives null.
        /// </summary>
        public bool? IsKerberosEnabled
        {
            get
            {
                bool? boolUserAgent = default;
                if (bool.TryParse(GlobalPolicy[nameof(IsKerberosEnabled)], out var boolResult))
                {
                    boolUserAgent = boolResult;
                }
                return boolUserAgent;
            }
        }

        public int? MaxLogLength
        {
            get
            {
                int? intUserAgent = default;
                if (int.TryParse(GlobalPolicy[nameof(MaxLogLength)], out var intResult))
                {
                    intUserAgent = intResult;
                }
                return intUserAgent;
            }
        }
    }
}
