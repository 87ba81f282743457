/*
 * Kestrel logger for the web monitor service: each message is formatted with a null exception and
 * prefixed with "WebMonitorService - ".
 */
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Log;
using System;

namespace MivoRia.Common.Server.WebMonitor
{
    class WebMonitorServiceLogger : KestrelLogger
    {
        public WebMonitorServiceLogger(ILogger baseLog) : base(baseLog)
        {
        }

        public override string GetMessage<TState>(TState state, Func<TState, Exception, string> formatter)
        {
            return "WebMonitorService - " + formatter(state, null);
        }
    }
}
