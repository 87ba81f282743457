/*
 * Holds the tool's policy settings: where service installations live on each platform, and how
 * long to wait for a microservice's reply. Both root paths and the timeout are settable properties
 * with defaults. ServiceRoot chooses a root from the injected platform's operating system type
 * each time it is read.
 */
using System;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Foundation.Policy;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Agent.Services.Tools.EngTool.Library
{
    internal class EngToolPolicy : Foundation.Policy.Policy, IEngToolPolicy
    {
        #region Default
        private static class Default
        {
            public const string ServiceRootWindows = @"c:\Program Files\MivoRia\Agent\Services";
            public const string ServiceRootUnix = "/opt/mivoria/Agent/Services";

            /// <summary>
            /// Six minutes, used by EngToolModel as the length of its wait for a reply.
            /// </summary>
            public static readonly Milliseconds ResponseMessageWaitTimeout = new Milliseconds((int)TimeSpan.FromMinutes(6).TotalMilliseconds); // 360000
        }
        #endregion

        #region IServiceRoot

        #region Private Properties

        private IPlatform _Platform { get; set; }

        #endregion

        public string ServiceRoot
        {
            get
            {
                // Linux and Mac share the Unix root; any other platform type gives null, so
                // callers must handle a missing root.
                switch (_Platform.OperatingSystem.TypeId)
                {
                    case PlatformType.Linux:
                    case PlatformType.Mac:
                        return ServiceRootUnix;
                    case PlatformType.Windows:
                        return ServiceRootWindows;
                }
                return null;
            }
        }

        /// <summary>
        /// Settable, so configured values can replace the defaults that ServiceRoot returns.
        /// </summary>
        public string ServiceRootWindows { get; set; } = Default.ServiceRootWindows;

        public string ServiceRootUnix { get; set; } = Default.ServiceRootUnix;
        #endregion

        #region ResponseMessageWaitTimeout

        public Milliseconds ResponseMessageWaitTimeout { get; set; } = Default.ResponseMessageWaitTimeout;

        #endregion

        public EngToolPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary, IPlatform platform) : base(systemPolicy, policyDictionary)
        {
            _Platform = platform;
        }

    }
}
