using System;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Helpers;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using Newtonsoft.Json;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal
{
    /// <summary>
    /// Turns tool output JSON into test results, and turns a monitor policy into JSON.
    /// </summary>
    internal partial class TestDataSerializer : ITestDataSerializer
    {
        private const string MonitorType = "Mivoria General Command-Line Tool Monitor";
        // The other members are in TestDataSerializer.cs.
    }
}
