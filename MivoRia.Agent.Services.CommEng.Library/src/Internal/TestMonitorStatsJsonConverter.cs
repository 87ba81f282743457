/*
 * Serializes a read-only dictionary of per-monitor-type test stats into one JSON object, with each
 * entry keyed by the integer value of its monitor type and holding an object with short field
 * keys. Only writing is supported, and reading throws NotImplementedException.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Foundation.Serialization.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    /// <summary>
    /// Custom <see cref="JsonConverter{T}"/> for <see cref="IReadOnlyDictionary{TKey,TValue}"/>
    /// of <see cref="AvailableMonitorType"/> monitor stats records.
    /// </summary>
    internal class TestMonitorStatsJsonConverter :
        JsonConverter<IReadOnlyDictionary<AvailableMonitorType, ITestMonitorStats>>,
        IJsonConverter
    {
        /// <summary>
        /// These one- to three-letter names are the property keys written for each stats record, so
        /// changing them changes the JSON output.
        /// </summary>
        private const string MonitorTypeStatsJsonKey = "m";
        private const string NumberOfTestRunsJsonKey = "n";
        private const string TotalTestTimeJsonKey = "t";
        private const string NumberOfErrorsJsonKey = "nfa";
        private const string NumberOfPageErrorsJsonKey = "nfp";

        /// <inheritdoc />
        public override void WriteJson(
            JsonWriter writer,
            IReadOnlyDictionary<AvailableMonitorType, ITestMonitorStats> value,
            JsonSerializer serializer)
        {
            // All entries are gathered into one JObject first and written to the writer in a
            // single step at the end, so an empty dictionary produces {}.
            var result = new JObject();

            foreach (var monitorStats in value)
            {
                // The key and field values come from the stats record itself, not from the
                // dictionary key.
                var monitorStatsValue = monitorStats.Value;
                // JToken.FromObject is called without the serializer parameter, so the settings
                // and converters of the calling serializer are not applied to these values.
                var monitorStatsJsonObject = new JObject
                {
                    { MonitorTypeStatsJsonKey, JToken.FromObject(monitorStatsValue.MonitorType) },
                    { NumberOfTestRunsJsonKey, JToken.FromObject(monitorStatsValue.NumberOfTestRuns) },
                    { TotalTestTimeJsonKey, JToken.FromObject(monitorStatsValue.TotalTestTime) },
                    { NumberOfErrorsJsonKey, JToken.FromObject(monitorStatsValue.NumberOfErrors) },
                    { NumberOfPageErrorsJsonKey, JToken.FromObject(monitorStatsValue.NumberOfPageErrors) },
                };
                // For example, a record whose monitor type has the integer value 3 is written as
                // "3": {"m": …, "n": …, "t": …, "nfa": …, "nfp": …}. If two records carry the same
                // monitor type, JObject.Add throws because that property name already exists.
                result.Add($"{(int)monitorStatsValue.MonitorType}", monitorStatsJsonObject);
            }

            result.WriteTo(writer);
        }

        /// <inheritdoc />
        public override IReadOnlyDictionary<AvailableMonitorType, ITestMonitorStats> ReadJson(
            JsonReader reader,
            Type objectType,
            IReadOnlyDictionary<AvailableMonitorType, ITestMonitorStats> existingValue,
            bool hasExistingValue,
            JsonSerializer serializer)
        {
            // For this use case, deserialization is not implemented (and not currently necessary).
            throw new NotImplementedException("Deserialization is not implemented.");
        }
    }
}
