/*
 * Starts the service process after setting a process-wide default regex timeout and telling
 * process utilities to name the application by its assembly title.
 */
using MivoRia.Hawk.Synthetic.Service;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Server.Service;
using System;
using System.ServiceProcess;
using MivoRia.Common.Shared.SafeRegex;

namespace MivoRia.Hawk.Synthetic.Service
{
    class Program
    {
        /// <summary>
        /// Because this static initializer runs before Main, the two-second default timeout is in
        /// place before the service does any matching.
        /// </summary>
        private static readonly bool RegexTimeoutInited = Regex.InitDefaultRegexTimeout(Regex.MatchTimeoutTwoSec, null);

        static Program()
        {
        }

        [STAThread]
        static void Main(string[] args)
        {
            // This is set before Init is called, so the setting is already in effect throughout
            // service startup.
            ProcessUtility.UseAssemblyTitleAsApplicationName = true;
            HawkSyntheticNodeService.Init();
        }
    }
}
