/*
 * Holds optional CPU and memory usage percentages and writes them as a JSON object with "cu" and
 * "mu" members, leaving out any value that is null. Values come from a server machine monitor
 * (rounded to whole percents), the constructors, Read, the copy constructor or Randomize. The
 * internal setters store values above 100 as 0, but Read assigns the fields directly and skips
 * that rule. There are two write paths: the plain one writes every present value, and the flagged
 * one also needs the matching InsightRequestFlags section bit for each value.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using MivoRia.Api.Insight.Core;

using MachineMonitor = MivoRia.Api.Insight.Server.MonitorMachineData;

#endregion

namespace MivoRia.Api.Insight.Main
{
    // InsightResponseMachineData

    public class InsightResponseMachineData : ICloneable, IEquatable<InsightResponseMachineData>, IJsonReaderWriter, IRandomize
    {
        #region Consts

        public const byte CurrentVersionValue = 1;

        public const string RandomizeVersionKey = "InsightResponseMachineData.Version";
        public const string RandomizeCpuUsagePercentageKey = "InsightResponseMachineData.CpuUsagePercentage";
        public const string RandomizeMemoryUsagePercentageKey = "InsightResponseMachineData.MemoryUsagePercentage";

        /// <summary>
        /// Member names for CPU and memory usage.
        /// </summary>
        private const string JsonKeyCpuUsagePercentage = "cu";
        private const string JsonKeyMemoryUsagePercentage = "mu";

        #endregion

        #region Members

        private byte? _cpuUsagePercentage = null;
        private byte? _memoryUsagePercentage = null;

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeCpuUsagePercentage = new RandomizeParameter(RandomizeCpuUsagePercentageKey, 0, 100);
        private static readonly RandomizeParameter RandomizeMemoryUsagePercentage = new RandomizeParameter(RandomizeMemoryUsagePercentageKey, 0, 100);

        #endregion

        #region Properties

        public byte? CpuUsagePercentage
        {
            get { return _cpuUsagePercentage; }
            // The setter is internal, so outside code sets values only through the constructors,
            // Read or Randomize.
            internal set
            {
                // Out-of-range values become 0, not 100: 120 is stored as 0.
                if (value.HasValue)
                {
                    // (Make sure valid)
                    _cpuUsagePercentage = 100 < value.Value ? System.Convert.ToByte(0) : value;
                }
                else
                {
                    _cpuUsagePercentage = null;
                }

                return;
            }
        }

        public byte? MemoryUsagePercentage
        {
            get { return _memoryUsagePercentage; }
            internal set
            {
                // Same rule as for CPU: values above 100 are stored as 0.
                if (value.HasValue)
                {
                    // (Make sure valid)
                    _memoryUsagePercentage = 100 < value.Value ? System.Convert.ToByte(0) : value;
                }
                else
                {
                    _memoryUsagePercentage = null;
                }

                return;
            }
        }

        #endregion

        #region Construction

        public InsightResponseMachineData()
        {
            return;
        }

        public InsightResponseMachineData(byte cpuUsagePercentage, byte memoryUsagePercentage)
        {
            CpuUsagePercentage = cpuUsagePercentage;
            MemoryUsagePercentage = memoryUsagePercentage;

            return;
        }

        public InsightResponseMachineData(MachineMonitor monitorMachineData)
        {
            // Math.Round rounds halves to even, so 62.5 becomes 62 and 63.5 becomes 64; the setter
            // then applies the over-100 rule.
            CpuUsagePercentage = (byte)Math.Round((double)monitorMachineData.CpuPercentage);
            MemoryUsagePercentage = (byte)Math.Round((double)monitorMachineData.MemoryBytesPercentage);

            return;
        }

        public InsightResponseMachineData(InsightResponseMachineData copyFrom)
        {
            // Copies the fields directly, bypassing the setters.
            _cpuUsagePercentage = copyFrom._cpuUsagePercentage;
            _memoryUsagePercentage = copyFrom._memoryUsagePercentage;

            return;
        }

        #endregion

        #region Methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(
            byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> result =
                RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);

            return result;
        }

        public object Clone()
        {
            object result = new InsightResponseMachineData(this);
            return result;
        }

        public override string ToString()
        {
            // (Do not call the generic method on the interface)

            Write(out JsonObject jsonObject);
            string result = jsonObject.ToString();

            return result;
        }

        /// <summary>
        /// Unfiltered: writes both values when present, with no request flags applied.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            // (Do not call the generic method on the interface)

            Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
            Write(dictionary);

            writer = new JsonObject(dictionary);
            return;
        }

        /// <summary>
        /// Clear runs first, so a member missing from the reader leaves that value null.
        /// </summary>
        public void Read(JsonObject reader)
        {
            // (Do not call the generic method on the interface)

            Clear();

            IDictionary<string, JsonObject> readerDictionaryObject = reader.DictionaryObject;
            if (null != readerDictionaryObject && 0 < readerDictionaryObject.Count)
            {
                if (readerDictionaryObject.TryGetValue(JsonKeyCpuUsagePercentage, out JsonObject jsonObjectCpuUsagePercentage))
                {
                    _cpuUsagePercentage = (byte)jsonObjectCpuUsagePercentage.IntegerObject;
                }
                if (readerDictionaryObject.TryGetValue(JsonKeyMemoryUsagePercentage, out JsonObject jsonObjectMemoryUsagePercentage))
                {
                    _memoryUsagePercentage = (byte)jsonObjectMemoryUsagePercentage.IntegerObject;
                }
            }

            return;
        }

        public bool Equals(InsightResponseMachineData other)
        {
            // A null value counts as 0, so null equals 0.
            bool result =
                _cpuUsagePercentage.GetValueOrDefault().Equals(other._cpuUsagePercentage.GetValueOrDefault()) &&
                _memoryUsagePercentage.GetValueOrDefault().Equals(other._memoryUsagePercentage.GetValueOrDefault());

            return result;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version value is drawn and discarded.
            _ = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            CpuUsagePercentage =
                RandomizeUtility.RandomByte(parameters, RandomizeCpuUsagePercentage);
            MemoryUsagePercentage =
                RandomizeUtility.RandomByte(parameters, RandomizeMemoryUsagePercentage);

            return;
        }

        public void Clear()
        {
            _cpuUsagePercentage = null;
            _memoryUsagePercentage = null;

            return;
        }

        #endregion

        #region Methods - Internal

        /// <summary>
        /// Writes into the caller's dictionary, overwriting any existing "cu" or "mu" member.
        /// </summary>
        internal void Write(IDictionary<string, JsonObject> dictionary)
        {
            if (_cpuUsagePercentage.HasValue)
            {
                dictionary[JsonKeyCpuUsagePercentage] = new JsonObject((long)_cpuUsagePercentage.Value);
            }
            if (_memoryUsagePercentage.HasValue)
            {
                dictionary[JsonKeyMemoryUsagePercentage] = new JsonObject((long)_memoryUsagePercentage.Value);
            }

            return;
        }

        /// <summary>
        /// Same as Write(out JsonObject), but each value also needs its section flag.
        /// </summary>
        internal void Write(out JsonObject writer, InsightRequestFlags requestFlags)
        {
            // (Do not call the generic method on the interface)

            Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
            Write(dictionary, requestFlags);

            writer = new JsonObject(dictionary);
            return;
        }

        internal void Write(IDictionary<string, JsonObject> dictionary, InsightRequestFlags requestFlags)
        {
            // A value is written only when its section bit is set and the value is present; for
            // example, flags with only SectionMachineCpuUsage give just "cu", even when memory
            // usage is known.
            if (InsightRequestFlags.None < (requestFlags & InsightRequestFlags.SectionMachineCpuUsage) &&
                _cpuUsagePercentage.HasValue)
            {
                dictionary[JsonKeyCpuUsagePercentage] = new JsonObject((long)_cpuUsagePercentage.Value);
            }
            // Memory follows the same rule under SectionMachineMemoryUsage.
            if (InsightRequestFlags.None < (requestFlags & InsightRequestFlags.SectionMachineMemoryUsage) &&
                _memoryUsagePercentage.HasValue)
            {
                dictionary[JsonKeyMemoryUsagePercentage] = new JsonObject((long)_memoryUsagePercentage.Value);
            }

            return;
        }

        #endregion
    }
}
