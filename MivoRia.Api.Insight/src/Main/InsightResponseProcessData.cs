/*
 * Holds one process's CPU and memory usage as whole percentages and converts them to and from a
 * JSON dictionary with two-letter keys. Values come from a MonitorProcessData sample, from
 * explicit bytes, from Read, or from Randomize for debug data, and the setters map anything above
 * 100 to 0. Read calls Clear before loading, and both Write paths skip null fields, with the
 * flagged path also requiring the matching InsightRequestFlags bit.
 */
using System;
using System.Collections.Generic;
using MivoRia.Api.Insight.Core;
using MivoRia.Api.Insight.Server;
namespace MivoRia.Api.Insight.Main
{
    public class InsightResponseProcessData : ICloneable, IEquatable<InsightResponseProcessData>, IJsonReaderWriter, IRandomize
    {
        public const byte CurrentVersionValue = 1;
        private const  string JsonKeyCpuUsagePercentage    = "cu";
        /// <summary>
        /// Uses the same key string as machine uptime in InsightResponseMachineDataStatic, so
        /// writing both into one dictionary would keep only the later value.
        /// </summary>
        private const  string JsonKeyMemoryUsagePercentage = "mu";
        private        byte?  _cpuUsagePercentage;
        private        byte?  _memoryUsagePercentage;
        public byte? CpuUsagePercentage
        {
            get { return _cpuUsagePercentage; }
            // Values from 0 to 100 are kept, anything larger is stored as 0, e.g. 120 becomes 0;
            // null stays null.
            internal set { _cpuUsagePercentage = value.HasValue ? 100 >= value.Value ? value.Value : (byte)0 : new byte?(); }
        }

        public byte? MemoryUsagePercentage
        {
            get { return _memoryUsagePercentage; }
            internal set { _memoryUsagePercentage = value.HasValue ? 100 >= value.Value ? value.Value : (byte)0 : new byte?(); }
        }

        public InsightResponseProcessData()
        {
        }

        public InsightResponseProcessData(byte cpuUsagePercentage, byte memoryUsagePercentage)
        {
            CpuUsagePercentage    = cpuUsagePercentage;
            MemoryUsagePercentage = memoryUsagePercentage;
        }

        public InsightResponseProcessData(MonitorProcessData monitorProcessData)
        {
            // Math.Round rounds a midpoint to the even neighbour, e.g. 50.5 gives 50 and 51.5
            // gives 52, before the byte cast and the setter's 100 limit.
            CpuUsagePercentage    = (byte)Math.Round(monitorProcessData.CpuPercentage);
            MemoryUsagePercentage = (byte)Math.Round(monitorProcessData.MemoryBytesPercentage);
        }

        public InsightResponseProcessData(InsightResponseProcessData copyFrom)
        {
            // Copies the fields directly, so values are kept exactly as stored in copyFrom.
            _cpuUsagePercentage    = copyFrom._cpuUsagePercentage;
            _memoryUsagePercentage = copyFrom._memoryUsagePercentage;
        }
#region Randomizing data for debug

        public const    string                     RandomizeVersionKey           = "InsightResponseProcessData.Version";
        public const    string                     RandomizeCpuUsagePercentageKey    = "InsightResponseProcessData.CpuUsagePercentage";
        public const    string                     RandomizeMemoryUsagePercentageKey = "InsightResponseProcessData.MemoryUsagePercentage";
        private static readonly RandomizeParameter s_randomizeVersion                        = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter s_randomizeCpuUsagePercentage             = new RandomizeParameter(RandomizeCpuUsagePercentageKey, 0, 100);
        private static readonly RandomizeParameter s_randomizeMemoryUsagePercentage          = new RandomizeParameter(RandomizeMemoryUsagePercentageKey, 0, 100);

        public static IDictionary<string, RandomizeParameter> GetVersionParameters (byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to RandomizeUtility with this class's current version and version key.
            return RandomizeUtility.GetVersionParameters (version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
#endregion

        public object Clone()
        {
            return new InsightResponseProcessData(this);
        }

        public override string ToString()
        {
            JsonObject jsonWriter;
            Write(out jsonWriter);
            return jsonWriter.ToString();
        }

        public void Write(out JsonObject writer)
        {
            var jsonDictionary = new Dictionary<string, JsonObject>();
            Write(jsonDictionary);
            writer = new JsonObject(jsonDictionary);
        }

        public void Read(JsonObject reader)
        {
            // Clearing first means a key missing from the JSON leaves that percentage null.
            Clear();
            IDictionary<string, JsonObject> jsonDictionary = reader.DictionaryObject;
            if(jsonDictionary != null && 0 < jsonDictionary.Count)
            {
                JsonObject value;
                if (jsonDictionary.TryGetValue(JsonKeyCpuUsagePercentage, out value))
                {
                    // Assigned directly rather than through the setter, so the 100 limit is not
                    // applied to values read from JSON.
                    _cpuUsagePercentage = (byte)value.IntegerObject;
                }
                if (jsonDictionary.TryGetValue(JsonKeyMemoryUsagePercentage, out value))
                {
                    _memoryUsagePercentage = (byte)value.IntegerObject;
                }
            }
        }

        public bool Equals(InsightResponseProcessData other)
        {
            // GetValueOrDefault treats a missing percentage as 0, so null and 0 compare equal.
            return    _cpuUsagePercentage.GetValueOrDefault().Equals(other._cpuUsagePercentage.GetValueOrDefault())
                   && _memoryUsagePercentage.GetValueOrDefault().Equals(other._memoryUsagePercentage.GetValueOrDefault());
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            #pragma warning disable RECS0070 // Call to random has no effect of the result
            // The drawn version value is discarded.
            RandomizeUtility.RandomByte(parameters, s_randomizeVersion);
            #pragma warning restore RECS0070 // Call to random has no effect of the result
            CpuUsagePercentage     = RandomizeUtility.RandomByte(parameters, s_randomizeCpuUsagePercentage);
            MemoryUsagePercentage  = RandomizeUtility.RandomByte(parameters, s_randomizeMemoryUsagePercentage);
        }

        public void Clear()
        {
            _cpuUsagePercentage     = null;
            _memoryUsagePercentage  = null;
        }

        internal void Write(IDictionary<string, JsonObject> dictionary)
        {
            if(_cpuUsagePercentage.HasValue)
            {
                // Percentages are widened to long for JsonObject; null fields are left out of the
                // dictionary.
                dictionary[JsonKeyCpuUsagePercentage] = new JsonObject((long)_cpuUsagePercentage.Value);
            }
            if(_memoryUsagePercentage.HasValue)
            {
                dictionary[JsonKeyMemoryUsagePercentage] = new JsonObject((long)_memoryUsagePercentage.Value);
            }
        }

        internal void Write(out JsonObject writer, InsightRequestFlags requestFlags)
        {
            var jsonDictionary = new Dictionary<string, JsonObject>();
            Write(jsonDictionary, requestFlags);
            // Always returns an object, even an empty one, whereas the machine data version
            // returns JsonObject.Null when nothing was written.
            writer = new JsonObject (jsonDictionary);
        }

        internal void Write(IDictionary<string, JsonObject> dictionary, InsightRequestFlags requestFlags)
        {
            // A percentage is written only when its flag bit is set and it has a value; e.g. with
            // only ProcessCpuPercent set, memory usage is never written.
            if ((InsightRequestFlags.ProcessCpuPercent & requestFlags) > 0 && _cpuUsagePercentage.HasValue)
            {
                dictionary[JsonKeyCpuUsagePercentage] = new JsonObject((long)_cpuUsagePercentage.Value);
            }
            if ((InsightRequestFlags.ProcessMemoryPercent & requestFlags) > 0 && _memoryUsagePercentage.HasValue)
            {
                dictionary[JsonKeyMemoryUsagePercentage] = new JsonObject((long)_memoryUsagePercentage.Value);
            }
        }
    }
}
