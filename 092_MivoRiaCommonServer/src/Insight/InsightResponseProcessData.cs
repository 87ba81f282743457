/*
 * Holds a process's CPU and memory usage as whole percentages and converts them to and from a JSON
 * object keyed "cu" and "mu". Values come from a monitor sample, explicit arguments, JSON or
 * random test parameters. An unset value stays null and is left out of the JSON. The flag-aware
 * Write emits only the percentages a request asked for, while the plain Write emits every value
 * present.
 */
namespace MivoRia.Common.Server.Insight
{
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Server.Monitor;
    using System;
    using System.Collections.Generic;
    public class InsightResponseProcessData : ICloneable, IEquatable<InsightResponseProcessData>, IJsonReaderWriter, IRandomize
    {
        public const string ClassName = "InsightResponseProcessData";
        public const byte CurrentVersionValue = 1;
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeCpuUsagePercentageKey = ClassName + ".CpuUsagePercentage";
        public const string RandomizeMemoryUsagePercentageKey = ClassName + ".MemoryUsagePercentage";
        private const string JsonKeyCpuUsagePercentage = "cu";
        private const string JsonKeyMemoryUsagePercentage = "mu";
        private byte? _cpuUsagePercentage;
        private byte? _memoryUsagePercentage;
        public byte? CpuUsagePercentage
        {
            get { return (_cpuUsagePercentage); }
            // Percentages above 100 become 0 rather than 100, so 150 stores 0, while null stays
            // null.
            internal set { _cpuUsagePercentage = value.HasValue ? (100 >= value.Value ? value.Value : (byte)0) : new byte?(); }
        }
        public byte? MemoryUsagePercentage
        {
            get { return (_memoryUsagePercentage); }
            // Follows the same rule as the CPU percentage, so 101 stores 0 and 100 stores 100.
            internal set { _memoryUsagePercentage = value.HasValue ? (100 >= value.Value ? value.Value : (byte)0) : new byte?(); }
        }
        /// <summary>
        /// Leaves both percentages null.
        /// </summary>
        public InsightResponseProcessData()
        {
        }
        public InsightResponseProcessData(byte cpuUsagePercentage, byte memoryUsagePercentage)
        {
            CpuUsagePercentage = cpuUsagePercentage;
            MemoryUsagePercentage = memoryUsagePercentage;
        }
        public InsightResponseProcessData(MonitorProcessData monitorProcessData)
        {
            // Math.Round rounds halves to even by default, so 42.5 gives 42 and 43.5 gives 44; the
            // result then goes through the setter's 100 limit.
            CpuUsagePercentage = (byte)Math.Round(monitorProcessData.CpuPercentage);
            MemoryUsagePercentage = (byte)Math.Round(monitorProcessData.MemoryBytesPercentage);
        }
        /// <summary>
        /// Copies the nullable fields directly, so null values stay null in the copy.
        /// </summary>
        public InsightResponseProcessData(InsightResponseProcessData copyFrom)
        {
            _cpuUsagePercentage = copyFrom._cpuUsagePercentage;
            _memoryUsagePercentage = copyFrom._memoryUsagePercentage;
        }
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
        }
        public object Clone()
        {
            return (new InsightResponseProcessData(this));
        }
        public override string ToString()
        {
            Write(out JsonObject jsonObject);
            return (jsonObject.ToString());
        }
        public void Write(out JsonObject writer)
        {
            IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
            Write(dictionary);
            writer = new JsonObject(dictionary);
        }
        public void Read(JsonObject reader)
        {
            // Clear runs first so a missing key leaves its percentage null. The values are stored
            // directly, bypassing the setters, so a number above 100 read from JSON is kept
            // instead of becoming 0.
            Clear();
            IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;
            if (0 >= (dictionary?.Count ?? 0)) return;
            if (dictionary.TryGetValue(JsonKeyCpuUsagePercentage, out JsonObject value))
                _cpuUsagePercentage = (byte)value.IntegerObject;
            if (dictionary.TryGetValue(JsonKeyMemoryUsagePercentage, out value))
                _memoryUsagePercentage = (byte)value.IntegerObject;
        }
        /// <summary>
        /// Two nulls count as equal; other must not be null because its fields are read directly.
        /// </summary>
        public bool Equals(InsightResponseProcessData other)
        {
            bool equals = _cpuUsagePercentage.Equals(other._cpuUsagePercentage) && _memoryUsagePercentage.Equals(other._memoryUsagePercentage);
            return (equals);
        }
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Random values pass through the setters, so any above 100 are stored as 0.
            CpuUsagePercentage = RandomizeUtility.RandomByte(parameters, RandomizeCpuUsagePercentage);
            MemoryUsagePercentage = RandomizeUtility.RandomByte(parameters, RandomizeMemoryUsagePercentage);
        }
        public void Clear()
        {
            _cpuUsagePercentage = null;
            _memoryUsagePercentage = null;
        }
        /// <summary>
        /// The key "mu" is also the uptime key of the machine data class, so writing both into one
        /// dictionary would let the later write replace the earlier.
        /// </summary>
        internal void Write(IDictionary<string, JsonObject> dictionary)
        {
            if (_cpuUsagePercentage.HasValue)
                dictionary[JsonKeyCpuUsagePercentage] = new JsonObject((long)_cpuUsagePercentage.Value);
            if (_memoryUsagePercentage.HasValue)
                dictionary[JsonKeyMemoryUsagePercentage] = new JsonObject((long)_memoryUsagePercentage.Value);
        }
        internal void Write(out JsonObject writer, InsightRequestFlags requestFlags)
        {
            IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
            Write(dictionary, requestFlags);
            // An empty object is returned even when no flag matched, unlike the machine data
            // class, which returns JsonObject.Null.
            writer = new JsonObject(dictionary);
        }
        internal void Write(IDictionary<string, JsonObject> dictionary, InsightRequestFlags requestFlags)
        {
            // Each percentage is written only when its flag is set in requestFlags and it has a
            // value.
            if ((0 < (requestFlags & InsightRequestFlags.ProcessCpuUsagePercentage)) && _cpuUsagePercentage.HasValue)
                dictionary[JsonKeyCpuUsagePercentage] = new JsonObject((long)_cpuUsagePercentage.Value);
            if ((0 < (requestFlags & InsightRequestFlags.ProcessMemoryUsagePercentage)) && _memoryUsagePercentage.HasValue)
                dictionary[JsonKeyMemoryUsagePercentage] = new JsonObject((long)_memoryUsagePercentage.Value);
        }
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1);
        private static readonly RandomizeParameter RandomizeCpuUsagePercentage = new RandomizeParameter(RandomizeCpuUsagePercentageKey, 0, 100);
        private static readonly RandomizeParameter RandomizeMemoryUsagePercentage = new RandomizeParameter(RandomizeMemoryUsagePercentageKey, 0, 100);
    }
}
