/*
 * Converts between the monitor's JSON and its types. Deserialize passes test output JSON to the
 * harmony type converter along with the injected serializer settings. Serialize writes a monitor
 * policy with Json.NET.
 */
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
    internal class TestDataSerializer : ITestDataSerializer
    {
        private const string MonitorType = "Mivoria General Command-Line Tool Monitor";

        private readonly IGmHarmonyTypeConverter _gmHarmonyTypeConverter;
        private readonly IGmJsonSerializerSettings _jsonSettings;
        private readonly ILog _logger;

        public TestDataSerializer(
            IGmHarmonyTypeConverter gmHarmonyTypeConverter,
            IGmJsonSerializerSettings jsonSettings,
            ILoggerServices loggerServices)
        {
            _gmHarmonyTypeConverter = gmHarmonyTypeConverter ?? throw new ArgumentNullException(nameof(gmHarmonyTypeConverter));
            _jsonSettings = jsonSettings;
            _logger = loggerServices?.GetLogger(GetType()) ?? throw new ArgumentNullException(nameof(loggerServices));
        }

        /// <summary>
        /// With all three checks set, null throws ArgumentNullException, while "" and "  " throw
        /// ArgumentOutOfRangeException; in each case the converter is never reached.
        /// </summary>
        public IGmTestResults2 Deserialize(string jsonOutput)
        {
            jsonOutput.VerifyArgument(nameof(jsonOutput), GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);
            return _gmHarmonyTypeConverter.Convert(jsonOutput, _jsonSettings.Settings);
        }

        public string Serialize(IGmTestMonitorPolicy monitorPolicy)
        {
            if (monitorPolicy == null)
            {
                throw new ArgumentNullException(nameof(monitorPolicy));
            }

            try
            {
                // This call uses Json.NET's default settings, not the injected ones. Only
                // JsonSerializationException is wrapped as a fatal plugin exception; other
                // exceptions pass through unchanged.
                return JsonConvert.SerializeObject(monitorPolicy);
            }
            catch(JsonSerializationException ex)
            {
                throw new FatalPluginMonitorException(MonitorType, "Error during serialization of monitorPolicy", ex);
            }
        } 

    }
}
