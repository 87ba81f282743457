/*
 * Holds a machine's name, uptime in seconds, OS name and processor count, and converts them to and
 * from a compact JSON object with two-letter keys. Values come from the machine monitor, from
 * explicit arguments, from JSON in Read or from random test parameters in Randomize, and unset
 * values stay null. The boot time is kept privately and is never serialized. It is what lets
 * UpdateMachineUptimeSec, called on population or on a refreshing copy, recompute uptime against
 * the current UTC clock. Output goes either through the full Write or through the flag-filtered
 * Write, which emits only the fields a request asked for.
 */
namespace MivoRia.Common.Server.Insight
{
    using MivoRia.Common.Core;
    using MivoRia.Common.Core.Configuration;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Server.Monitor;
    using System;
    using System.Collections.Generic;
    public class InsightResponseMachineDataStatic : ICloneable, IEquatable<InsightResponseMachineDataStatic>, IJsonReaderWriter, IRandomize
    {
        public const string ClassName = "InsightResponseMachineDataStatic";
        public const byte CurrentVersionValue = 1;
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeMachineNameKey = ClassName + ".MachineName";
        public const string RandomizeMachineUptimeSecKey = ClassName + ".MachineUptimeSec";
        public const string RandomizeOSNameKey = ClassName + ".OSName";
        public const string RandomizeProcessorCountKey = ClassName + ".ProcessorCount";
        /// <summary>
        /// Two-letter keys keep the JSON small; a key is written only when its value is present, so
        /// readers must treat every key as optional.
        /// </summary>
        private const string JsonKeyMachineName = "mn";
        private const string JsonKeyMachineUptimeSec = "mu";
        private const string JsonKeyOSName = "os";
        private const string JsonKeyProcessorCount = "pc";
        /// <summary>
        /// The ProcessorCount setter does not cap counts above this limit at the limit; it replaces
        /// them with 0.
        /// </summary>
        private const byte MaxProcessorCount = 128;
        private byte? _processorCount;
        private int? _machineUptimeSec;
        private string _machineName;
        private string _osName;
        /// <summary>
        /// Boot time used to recompute uptime. It is excluded from JSON, Equals and Clear, and
        /// stays DateTime.MinValue unless populated or copied, which makes UpdateMachineUptimeSec
        /// do nothing.
        /// </summary>
        private DateTime _machineLastBootupTimeUtc;
        public string MachineName
        {
            get { return (_machineName); }
            internal set { ConfigParameter.SetMember(ref _machineName, value, 32, RandomizeMachineNameKey); }
        }
        public int? MachineUptimeSec
        {
            get { return (_machineUptimeSec); }
            // Negative uptime is stored as 0, so -5 becomes 0, while null stays null to mean
            // unknown.
            internal set { _machineUptimeSec = value.HasValue ? (0 < value.Value ? value.Value : 0) : new int?(); }
        }
        public string OSName
        {
            get { return (_osName); }
            internal set { ConfigParameter.SetMember(ref _osName, value, 255, RandomizeOSNameKey); }
        }
        public byte? ProcessorCount
        {
            get { return (_processorCount); }
            // A value above 128 becomes 0 rather than 128, so 200 stores 0 while 8 stores 8.
            internal set { _processorCount = value.HasValue ? (MaxProcessorCount >= value.Value ? value.Value : (byte)0) : new byte?(); }
        }
        public InsightResponseMachineDataStatic() : this(false)
        {
        }
        public InsightResponseMachineDataStatic(bool populate)
        {
            // Without populate every field stays null and the boot time stays MinValue.
            if (!populate) return;
            _machineLastBootupTimeUtc = MonitorMachineData.LastBootupTimeUtc;
            MachineName = MonitorMachineData.MachineName;
            // The field is set directly, skipping the setter's 128 limit, so a reported count up
            // to 255 is kept; Math.Min caps anything larger at 255.
            _processorCount = (byte)Math.Min(byte.MaxValue, MonitorMachineData.ProcessorCount);
            OSName = MonitorMachineData.OSName;
            // Uptime is derived from the boot time just read rather than taken from the monitor,
            // so it reflects the moment of construction.
            UpdateMachineUptimeSec(_machineLastBootupTimeUtc);
        }
        public InsightResponseMachineDataStatic(string machineName, int machineUptimeSec, string osName, byte processorCount)
        {
            MachineName = machineName;
            MachineUptimeSec = machineUptimeSec;
            OSName = osName;
            ProcessorCount = processorCount;
        }
        public InsightResponseMachineDataStatic(InsightResponseMachineDataStatic copyFrom) : this(copyFrom, false)
        {
        }
        /// <summary>
        /// When updateMachineUptimeSec is true the copied uptime is discarded and recomputed from
        /// the boot time; if that boot time is MinValue, the new object's uptime stays null instead
        /// of being copied.
        /// </summary>
        public InsightResponseMachineDataStatic(InsightResponseMachineDataStatic copyFrom, bool updateMachineUptimeSec)
        {
            _machineName = copyFrom._machineName;
            _osName = copyFrom._osName;
            _processorCount = copyFrom._processorCount;
            _machineLastBootupTimeUtc = copyFrom._machineLastBootupTimeUtc;
            if (!updateMachineUptimeSec)
            {
                _machineUptimeSec = copyFrom._machineUptimeSec;
                return;
            }
            UpdateMachineUptimeSec(copyFrom._machineLastBootupTimeUtc);
        }
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
        }
        /// <summary>
        /// Clone copies the stored uptime as is, without refreshing it from the boot time.
        /// </summary>
        public object Clone()
        {
            return (new InsightResponseMachineDataStatic(this));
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
        /// <summary>
        /// Clear runs first so keys missing from the JSON leave their fields null; a null or empty
        /// dictionary leaves the object fully cleared.
        /// </summary>
        public void Read(JsonObject reader)
        {
            Clear();
            IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;
            if (0 >= (dictionary?.Count ?? 0)) return;
            if (dictionary.TryGetValue(JsonKeyMachineName, out JsonObject value))
                MachineName = value.StringObject;
            // Uptime passes through the setter, so a negative value read here becomes 0.
            if (dictionary.TryGetValue(JsonKeyMachineUptimeSec, out value))
                MachineUptimeSec = (int)value.IntegerObject;
            if (dictionary.TryGetValue(JsonKeyOSName, out value))
                OSName = value.StringObject;
            // The processor count goes straight to the field, so the setter's 128 limit is not
            // applied to values read from JSON.
            if (dictionary.TryGetValue(JsonKeyProcessorCount, out value))
                _processorCount = (byte)value.IntegerObject;
        }
        /// <summary>
        /// Compares the four serialized fields, strings ordinally, and ignores the boot time; other
        /// must not be null because its fields are read directly.
        /// </summary>
        public bool Equals(InsightResponseMachineDataStatic other)
        {
            bool equals = string.Equals(_machineName, other._machineName, StringComparison.Ordinal)
                && _machineUptimeSec.Equals(other._machineUptimeSec) && string.Equals(_osName, other._osName, StringComparison.Ordinal)
                && _processorCount.Equals(other._processorCount);
            return (equals);
        }
        /// <summary>
        /// Each value passes through its setter, so the random results obey the same limits as any
        /// other assignment.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            MachineName = RandomizeUtility.RandomString(parameters, RandomizeMachineName);
            MachineUptimeSec = RandomizeUtility.RandomInt(parameters, RandomizeMachineUptimeSec);
            OSName = RandomizeUtility.RandomString(parameters, RandomizeOSName);
            ProcessorCount = RandomizeUtility.RandomByte(parameters, RandomizeProcessorCount);
        }
        /// <summary>
        /// Leaves the boot time untouched, so only the four serialized values are reset.
        /// </summary>
        public void Clear()
        {
            _machineName = null;
            _machineUptimeSec = null;
            _osName = null;
            _processorCount = null;
        }
        internal void UpdateMachineUptimeSec(DateTime machineLastBootupTimeUtc)
        {
            // MinValue marks an unknown boot time; the stored uptime is then left unchanged.
            if (machineLastBootupTimeUtc.Equals(DateTime.MinValue)) return;
            TimeSpan ts = DateTime.UtcNow - machineLastBootupTimeUtc;
            // Rounds to whole seconds, so a boot 3600.6 seconds ago gives 3601.
            _machineUptimeSec = Math.Min(int.MaxValue, (int)Math.Round(ts.TotalSeconds));
        }
        internal void Write(IDictionary<string, JsonObject> dictionary)
        {
            // Null or empty strings and null numbers are omitted, and numbers are widened to long
            // for the JSON object.
            if (!string.IsNullOrEmpty(_machineName)) dictionary[JsonKeyMachineName] = new JsonObject(_machineName);
            if (_machineUptimeSec.HasValue) dictionary[JsonKeyMachineUptimeSec] = new JsonObject((long)_machineUptimeSec.Value);
            if (!string.IsNullOrEmpty(_osName)) dictionary[JsonKeyOSName] = new JsonObject(_osName);
            if (_processorCount.HasValue) dictionary[JsonKeyProcessorCount] = new JsonObject((long)_processorCount.Value);
        }
        internal void Write(out JsonObject writer, InsightRequestFlags requestFlags)
        {
            IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
            Write(dictionary, requestFlags);
            // When no requested field has a value the result is JsonObject.Null rather than an
            // empty object.
            writer = (0 < dictionary.Count) ? new JsonObject(dictionary) : JsonObject.Null;
        }
        internal void Write(IDictionary<string, JsonObject> dictionary, InsightRequestFlags requestFlags)
        {
            // A field is written only when its flag bit is set in requestFlags and it also has a
            // value.
            if ((0 < (requestFlags & InsightRequestFlags.MachineName)) && !string.IsNullOrEmpty(_machineName))
                dictionary[JsonKeyMachineName] = new JsonObject(_machineName);
            if ((0 < (requestFlags & InsightRequestFlags.MachineUptime)) && _machineUptimeSec.HasValue)
                dictionary[JsonKeyMachineUptimeSec] = new JsonObject((long)_machineUptimeSec.Value);
            if ((0 < (requestFlags & InsightRequestFlags.OSName)) && !string.IsNullOrEmpty(_osName))
                dictionary[JsonKeyOSName] = new JsonObject(_osName);
            if ((0 < (requestFlags & InsightRequestFlags.ProcessorCount)) && _processorCount.HasValue)
                dictionary[JsonKeyProcessorCount] = new JsonObject((long)_processorCount.Value);
        }
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1);
        private static readonly RandomizeParameter RandomizeMachineName = new EnglishStringRandomizeParameter(RandomizeMachineNameKey, RandomizeStringCase.Lower, 8, 16);
        private static readonly RandomizeParameter RandomizeMachineUptimeSec = new RandomizeParameter(RandomizeMachineUptimeSecKey, 1000, 10000000);
        private static readonly RandomizeParameter RandomizeOSName = new EnglishStringRandomizeParameter(RandomizeOSNameKey, RandomizeStringCase.Mixed, 32, 64);
        private static readonly RandomizeParameter RandomizeProcessorCount = new RandomizeParameter(RandomizeProcessorCountKey, 1, 2, 4, 8);
    }
}
