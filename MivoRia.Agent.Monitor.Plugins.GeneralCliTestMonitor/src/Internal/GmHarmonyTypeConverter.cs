/*
 * Deserializes the tool's JSON output into test results using caller-supplied settings. JSON read,
 * argument and format errors become fatal plugin exceptions whose message carries the whole JSON
 * text.
 */
using System;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Helpers;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using Newtonsoft.Json;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal
{
	internal class GmHarmonyTypeConverter : IGmHarmonyTypeConverter
	{
		public IGmTestResults2? Convert(string json, JsonSerializerSettings jsonSettings)
		{
			GeneralValidationHelper.VerifyArgument(json, nameof(json), GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);

			if (jsonSettings == null)
				throw new ArgumentNullException(nameof(jsonSettings));

			IGmTestResults2? results = null!;

			try
			{
				// Can still be null, for example when the JSON is the literal null; exception
				// types other than the three caught below propagate unwrapped.
				results = JsonConvert.DeserializeObject<GmTestResults>(json, jsonSettings);
			}
			catch (JsonReaderException ex)
			{
				ThrowFatalPluginMonitorException(json, ex);
			}
			catch (ArgumentException ex)
			{
				ThrowFatalPluginMonitorException(json, ex);
			}
			catch (FormatException ex)
			{
				ThrowFatalPluginMonitorException(json, ex);
			}

            return results;
		}

        /// <summary>
        /// Always throws, so a caught error never reaches the return with an unset result.
        /// </summary>
        private void ThrowFatalPluginMonitorException(string json, Exception ex) // return type does not change return of caller
        {
            const string pluginName = "Mivoria General Command-Line Tool Monitor";
            throw new FatalPluginMonitorException(pluginName, $"Error while converting JSON output to {nameof(ITestResults)}.{Environment.NewLine}Entire JSON = {json ?? "null"}", ex);
        }
	}
}
