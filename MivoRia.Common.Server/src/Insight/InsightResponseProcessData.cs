/*
 * Carries a process's CPU and memory usage as whole percentages for an insight response, read from
 * and written to a JSON dictionary under the short keys "cu" and "mu". Values come from a
 * MonitorProcessData snapshot, explicit bytes, JSON, or random draws bounded by RandomizeParameter
 * ranges, and the property setters hold them to 0–100. Either field may be null, meaning no value,
 * and null fields are left out of the JSON. The flagged Write overloads emit only the fields an
 * InsightRequestFlags value selects.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Server.Monitor;

namespace MivoRia.Common.Server.Insight
{
    public class InsightResponseProcessData : ICloneable, IEquatable<InsightResponseProcessData>, IJsonReaderWriter, IRandomize
    {
        #region Public Constants

        public const string ClassName = "InsightResponseProcessData";

        public const byte CurrentVersionValue = 1;
        public const string RandomizeVersionKey = "InsightResponseProcessData.Version";
        public const string RandomizeCpuUsagePercentageKey = "InsightResponseProcessData.CpuUsagePercentage";
        public const string RandomizeMemoryUsagePercentageKey = "InsightResponseProcessData.MemoryUsagePercentage";

        #endregion

        #region Private Randomize Parameter and JSON Key Constants

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// Random values are drawn between the 0 and 100 bounds given here, the same range the
        /// setters accept.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCpuUsagePercentage = new RandomizeParameter(RandomizeCpuUsagePercentageKey, 0, 100);
        private static readonly RandomizeParameter RandomizeMemoryUsagePercentage = new RandomizeParameter(RandomizeMemoryUsagePercentageKey, 0, 100);

        /// <summary>
        /// Short keys shared by Read and every Write overload; both sides must use the same key for
        /// a value to round-trip.
        /// </summary>
        private const string JsonKeyCpuUsagePercentage = "cu";
        private const string JsonKeyMemoryUsagePercentage = "mu";

        #endregion

        #region Private Fields

        /// <summary>
        /// Null means no value: Write skips null fields and Clear resets both to null.
        /// </summary>
        private byte? _cpuUsagePercentage;
        private byte? _memoryUsagePercentage;

        #endregion

        #region Public Properties

        public byte? CpuUsagePercentage
        {
            get => _cpuUsagePercentage;

            // The lifted comparison is false for null and for anything above 100, so both are
            // stored as 0: assigning 150 or null gives 0, assigning 73 keeps 73.
            internal set => _cpuUsagePercentage = (100 >= value ? value : (byte)0);
        }
        public byte? MemoryUsagePercentage
        {
            get => _memoryUsagePercentage;

            internal set => _memoryUsagePercentage = (100 >= value ? value : (byte)0);
        }

        #endregion

        #region Static Public Methods

        /// <summary>
        /// Passes this class's CurrentVersionValue and RandomizeVersionKey to RandomizeUtility
        /// together with the caller's version and parameters.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region Constructors

        public InsightResponseProcessData()
        {
        }

        public InsightResponseProcessData(byte cpuUsagePercentage, byte memoryUsagePercentage)
        {
            // Goes through the setters, so a byte above 100 is stored as 0.
            CpuUsagePercentage = cpuUsagePercentage;
            MemoryUsagePercentage = memoryUsagePercentage;
        }

        public InsightResponseProcessData(MonitorProcessData monitorProcessData)
        {
            // Math.Round rounds halves to even by default, so 42.5 becomes 42 and 43.5 becomes 44
            // before the setter's 0–100 check.
            CpuUsagePercentage = (byte?)Math.Round(monitorProcessData.CpuPercentage);
            MemoryUsagePercentage = (byte?)Math.Round(monitorProcessData.MemoryBytesPercentage);
        }

        public InsightResponseProcessData(InsightResponseProcessData copyFrom)
        {
            // Copies the fields directly, so the copy holds exactly what the source stored, nulls
            // included.
            _cpuUsagePercentage = copyFrom._cpuUsagePercentage;
            _memoryUsagePercentage = copyFrom._memoryUsagePercentage;
        }

        #endregion

        #region ICloneable Implementation

        public object Clone() => new InsightResponseProcessData(this);

        #endregion

        #region Standard Public Methods

        public override string ToString()
        {
            // Produces the JSON text of all non-null fields.
            Write(out JsonObject writer);
            return writer.ToString();
        }

        #endregion

        #region Non-Static Public Methods

        public void Write(out JsonObject writer)
        {
            IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
            Write(dictionary);
            writer = new JsonObject(dictionary);
        }

        public void Read(JsonObject reader)
        {
            // Clearing first means a key missing from the JSON leaves that field null instead of
            // keeping an older value; an empty or absent dictionary leaves both null.
            Clear();
            IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;
            if (null != dictionary && 0 < dictionary.Count)
            {
                // Assigns the fields directly, so the setters' 0–100 check is not applied to
                // values read from JSON.
                if (dictionary.TryGetValue(JsonKeyCpuUsagePercentage, out JsonObject jsonObject)) _cpuUsagePercentage = (byte)jsonObject.IntegerObject;
                if (dictionary.TryGetValue(JsonKeyMemoryUsagePercentage, out jsonObject)) _memoryUsagePercentage = (byte)jsonObject.IntegerObject;
            }
        }

        public bool Equals(InsightResponseProcessData other)
        {
            // Nullable equality: two nulls are equal, but null and 0 are not.
            bool result = _cpuUsagePercentage.Equals(other._cpuUsagePercentage) && _memoryUsagePercentage.Equals(other._memoryUsagePercentage);
            return result;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Random draws go through the setters, so they keep the same 0–100 rule as other
            // assignments.
            CpuUsagePercentage = RandomizeUtility.RandomByte(parameters, RandomizeCpuUsagePercentage);
            MemoryUsagePercentage = RandomizeUtility.RandomByte(parameters, RandomizeMemoryUsagePercentage);
        }

        public void Clear()
        {
            _cpuUsagePercentage = null;
            _memoryUsagePercentage = null;
        }

        #endregion

        #region Internal Methods
        internal void Write(IDictionary<string, JsonObject> dictionary)
        {
            // Only fields with a value are written; existing entries under the same key are
            // overwritten.
            if (_cpuUsagePercentage.HasValue) dictionary[JsonKeyCpuUsagePercentage] = new JsonObject(_cpuUsagePercentage.Value);
            if (_memoryUsagePercentage.HasValue) dictionary[JsonKeyMemoryUsagePercentage] = new JsonObject(_memoryUsagePercentage.Value);
        }

        /// <summary>
        /// Always returns a dictionary object, even when no flag selected anything and it is empty.
        /// </summary>
        internal void Write(out JsonObject writer, InsightRequestFlags requestFlags)
        {
            IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
            Write(dictionary, requestFlags);
            writer = new JsonObject(dictionary);
        }

        internal void Write(IDictionary<string, JsonObject> dictionary, InsightRequestFlags requestFlags)
        {
            // A field is written only when its flag bit is set in requestFlags and it has a value;
            // with neither flag set the dictionary is left unchanged.
            if (InsightRequestFlags.ProcessCpuUsage == (requestFlags & InsightRequestFlags.ProcessCpuUsage) && _cpuUsagePercentage.HasValue) dictionary[JsonKeyCpuUsagePercentage] = new JsonObject(_cpuUsagePercentage.Value);
            if (InsightRequestFlags.ProcessMemoryUsage == (requestFlags & InsightRequestFlags.ProcessMemoryUsage) && _memoryUsagePercentage.HasValue) dictionary[JsonKeyMemoryUsagePercentage] = new JsonObject(_memoryUsagePercentage.Value);
        }
        #endregion
    }
}
