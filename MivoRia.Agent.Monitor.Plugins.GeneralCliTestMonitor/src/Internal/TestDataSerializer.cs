/*
 * Converts between policy objects and JSON. Serialize writes the monitor policy with Json.NET
 * defaults to form the monitor's standard input. Deserialize passes the monitor's output, together
 * with the injected settings, to the type converter to produce test results. Only Json.NET
 * serialization errors are turned into FatalPluginMonitorException; other exceptions pass through
 * unchanged.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal
{
    using System;
    using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Exceptions;
    using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Helpers;
    using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
    using MivoRia.Agent.Monitor.Sdk.Interfaces;
    using MivoRia.Agent.Monitor.Sdk.Support;
    using Newtonsoft.Json;

    internal class TestDataSerializer : ITestDataSerializer
    {
        private readonly IGmHarmonyTypeConverter _gmHarmonyTypeConverter;

        private readonly IGmJsonSerializerSettings _jsonSettings;

        private readonly ILog _logger;

        public TestDataSerializer(IGmHarmonyTypeConverter gmHarmonyTypeConverter, IGmJsonSerializerSettings jsonSettings, ILoggerServices loggerServices)
        {
            this._gmHarmonyTypeConverter = gmHarmonyTypeConverter ?? throw new ArgumentNullException(nameof(gmHarmonyTypeConverter));
            this._jsonSettings = jsonSettings;
            this._logger = loggerServices?.GetLogger(this.GetType()) ?? throw new ArgumentNullException(nameof(loggerServices));
        }

        public IGmTestResults2 Deserialize(string jsonOutput)
        {
            // Blank input is rejected before conversion with ArgumentNullException for null, or
            // ArgumentOutOfRangeException for empty or whitespace text.
            GeneralValidationHelper.VerifyArgument(jsonOutput, nameof(jsonOutput), GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);

            return this._gmHarmonyTypeConverter.Convert(jsonOutput, this._jsonSettings.Settings);
        }

        public string Serialize(IGmTestMonitorPolicy monitorPolicy)
        {
            if (monitorPolicy == null)
            {
                throw new ArgumentNullException(nameof(monitorPolicy));
            }

            try
            {
                // Uses Json.NET default settings; the injected _jsonSettings apply only to
                // Deserialize.
                return JsonConvert.SerializeObject(monitorPolicy);
            }
            catch (JsonSerializationException ex)
            {
                throw new FatalPluginMonitorException(@"Mivoria General Command-Line Tool Monitor", @"Error during serialization of monitorPolicy", ex);
            }
        }
    }
}
