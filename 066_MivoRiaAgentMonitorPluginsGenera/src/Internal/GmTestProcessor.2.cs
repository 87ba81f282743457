using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Text;
using System.Threading;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal
{
    internal partial class GmTestProcessor : IGmTestProcessor
    {
        private const string MonitorType = "Mivoria General Command-Line Tool Monitor";
        private const string SchemaUrlPlaywrightPrefix = "cp-playwright-";
        private const string SchemaUrlPuppeteerPrefix = "cp-puppeteer-";
        // The other members are in GmTestProcessor.cs.
    }
}
