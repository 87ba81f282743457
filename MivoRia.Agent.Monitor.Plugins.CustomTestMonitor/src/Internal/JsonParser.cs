/*
 * Turns the policy's JSON input into a flat string-to-string map and converts any deserialization
 * failure into a validation error code.
 */
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Internal
{
    internal class JsonParser : IJsonParser
    {
        private readonly ILog _log;


        public JsonParser(ILoggerServices loggerServices)
        {
            _log = loggerServices.GetLogger(GetType());
        }


        public IReadOnlyDictionary<string, string> ValidateJsonAndReturnDeserializedJsonOutput(string jsonInput)
        {
            Dictionary<string, string> scriptAssignments = null;

            try
            {
                // Needs a single JSON object. An array or a nested object value fails here, while
                // number and boolean values are read as strings.
                scriptAssignments = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonInput);
            }
            catch (Exception ex)
            {
                _log.Info($"{nameof(JsonParser)}.{nameof(ValidateJsonAndReturnDeserializedJsonOutput)} - Exception: {ex}");
                // The original exception is only logged; the caller sees just the error code.
                throw new ValidationException("cp-shell.results.error.invalid-json-input");
            }

            return scriptAssignments;
        }
    }
}
