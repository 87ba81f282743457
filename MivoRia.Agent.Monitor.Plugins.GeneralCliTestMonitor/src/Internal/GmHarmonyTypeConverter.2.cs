/*
 * Parses the monitor's JSON output into a test results object using serializer settings supplied
 * by the caller. Parsing failures become fatal plugin exceptions that carry the full JSON text.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Helpers;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using Newtonsoft.Json;
using System;

#pragma warning disable CA1716 //needs to match internal interface

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal
{
    internal class GmHarmonyTypeConverter : IGmHarmonyTypeConverter
    {
        #region Public Methods
        public IGmTestResults2? Convert(string json, JsonSerializerSettings jsonSettings)
        {
            GeneralValidationHelper.VerifyArgument(json, nameof(json),
                GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);

            if (jsonSettings == null)
            {
                throw new ArgumentNullException(nameof(jsonSettings));
            }

            IGmTestResults2? results = null;
            // Reader, argument and format errors are wrapped; any other exception type, including
            // other Newtonsoft serialization errors, propagates unwrapped.
            try
            {
                // Deserializes into the concrete GmTestResults type; a JSON literal null leaves
                // results null, and that null is returned.
                results = JsonConvert.DeserializeObject<GmTestResults>(json, jsonSettings);
            }
            catch (JsonReaderException jre)
            {
                ThrowFatalPluginMonitorException(json, jre);
            }
            catch (ArgumentException aex)
            {
                ThrowFatalPluginMonitorException(json, aex);
            }
            catch (FormatException fex)
            {
                ThrowFatalPluginMonitorException(json, fex);
            }

            return results;
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Always throws, so no catch block falls through to the return; the message embeds the
        /// whole JSON and can therefore be long.
        /// </summary>
        private void ThrowFatalPluginMonitorException(string json, Exception ex)
        {
            var name = "Mivoria General Command-Line Tool Monitor";
            throw new FatalPluginMonitorException(
                name,
                $"Error while converting JSON output to {nameof(ITestResults)}." +
                $"{Environment.NewLine}Entire JSON = {json ?? "null"}",
                ex);
        }
        #endregion Private Methods
    }
}
#pragma warning restore CA1716 //needs to match internal interface
