/*
 * Holds a machine's name, uptime in seconds, OS name and processor count, and converts them to and
 * from a JSON dictionary with two-letter keys. Values come from MonitorMachineData (populate
 * constructor), explicit arguments, Read, or Randomize for debug data, and the property setters
 * normalise out-of-range numbers. Uptime is a snapshot taken from the last boot time whenever
 * UpdateMachineUptimeSec runs; the populate constructor and the copy constructor with
 * updateMachineUptimeSec=true both call it. Read calls Clear first, and the Write methods skip
 * null or empty fields, so a missing field stays null through a write and read.
 */
using System;
using System.Collections.Generic;
using MivoRia.Api.Insight.Core;
using MivoRia.Api.Insight.Server;
namespace MivoRia.Api.Insight.Main
{
    public class InsightResponseMachineDataStatic : ICloneable, IEquatable<InsightResponseMachineDataStatic>, IJsonReaderWriter, IRandomize
    {
        public const byte CurrentVersionValue = 1;
        private const  string JsonKeyMachineName = "mn";
        private const  string JsonKeyMachineUptimeSec = "mu";
        private const  string JsonKeyOSName = "os";
        private const  string JsonKeyProcessorCount = "pc";
        private const  byte   MaxProcessorCount = 128;
        private        byte?  _processorCount;
        private        int?   _machineUptimeSec;
        private        string _machineName;
        private        string _osName;
        public string MachineName
        {
            get { return _machineName; }
            // The randomize key is passed to SetMember together with the value and 32.
            internal set { ConfigParameter.SetMember(ref _machineName, value, 32, RandomizeMachineNameKey, ConfigParameter.SetMemberOptions.None); }
        }

        public int? MachineUptimeSec
        {
            get { return _machineUptimeSec; }
            // Null stays null, and zero or negative values are stored as 0, e.g. -5 becomes 0
            // while 3600 is kept.
            internal set { _machineUptimeSec = value.HasValue ? 0 < value.Value ? value.Value : 0 : new int?(); }
        }

        public string OSName
        {
            get { return _osName; }
            internal set { ConfigParameter.SetMember(ref _osName, value, 255, "InsightResponseMachineDataStatic.OsName", ConfigParameter.SetMemberOptions.None); }
        }

        public byte? ProcessorCount
        {
            get { return _processorCount; }
            // Values above MaxProcessorCount become 0 rather than 128, e.g. 200 is stored as 0
            // while 64 is kept; null stays null.
            internal set { _processorCount = value.HasValue ? MaxProcessorCount >= value.Value ? value.Value : (byte)0 : new byte?(); }
        }

        /// <summary>
        /// Set only by the populate constructor; it is the source for uptime recomputation and is
        /// not copied by the copy constructor.
        /// </summary>
        private DateTime _machineLastBootupTimeUtc;
        public InsightResponseMachineDataStatic()
            : this(false)
        {
        }

        public InsightResponseMachineDataStatic(bool populate)
        {
            if (populate)
            {
                // The boot time is stored before UpdateMachineUptimeSec runs because uptime is
                // derived from it.
                _machineLastBootupTimeUtc = MonitorMachineData.LastBootupTimeUtc;
                MachineName               = MonitorMachineData.MachineName;
                // Writes the field directly instead of using ProcessorCount, so counts up to 255
                // are kept here rather than mapped to 0 above 128.
                _processorCount           = (byte)Math.Min(byte.MaxValue, MonitorMachineData.ProcessorCount);
                OSName                    = MonitorMachineData.OSName;

                UpdateMachineUptimeSec(_machineLastBootupTimeUtc);
            }
        }

        public InsightResponseMachineDataStatic(string machineName, int machineUptimeSec, string osName, byte processorCount)
        {
            MachineName       = machineName;
            MachineUptimeSec  = machineUptimeSec;
            OSName            = osName;
            ProcessorCount    = processorCount;
        }

        public InsightResponseMachineDataStatic(InsightResponseMachineDataStatic copyFrom)
            : this(copyFrom, false)
        {
        }

        public InsightResponseMachineDataStatic(InsightResponseMachineDataStatic copyFrom, bool updateMachineUptimeSec)
        {
            // Copies fields directly, bypassing setter normalisation; the boot time is read from
            // copyFrom only to recompute uptime.
            _machineName    = copyFrom._machineName;
            _osName         = copyFrom._osName;
            _processorCount = copyFrom._processorCount;
            if (updateMachineUptimeSec)
            {
                // If copyFrom has no boot time (DateTime.MinValue), nothing is assigned and uptime
                // stays null.
                UpdateMachineUptimeSec(copyFrom._machineLastBootupTimeUtc);
            }
            else
            {
                _machineUptimeSec = copyFrom._machineUptimeSec;
            }
        }
#region Randomizing data for debug

        public const    string                     RandomizeVersionKey           = "InsightResponseMachineDataStatic.Version";
        public const    string                     RandomizeMachineNameKey       = "InsightResponseMachineDataStatic.MachineName";
        public const    string                     RandomizeMachineUptimeSecKey  = "InsightResponseMachineDataStatic.MachineUptimeSec";
        public const    string                     RandomizeOSNameKey            = "InsightResponseMachineDataStatic.OSName";
        public const    string                     RandomizeProcessorCountKey    = "InsightResponseMachineDataStatic.ProcessorCount";
        private static readonly RandomizeParameter s_randomizeVersion                = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter s_randomizeMachineName            = new EnglishStringRandomizeParameter(RandomizeMachineNameKey, RandomizeStringCase.Upper, 8, 16);
        private static readonly RandomizeParameter s_randomizeMachineUptimeSec       = new RandomizeParameter(RandomizeMachineUptimeSecKey, 1 * 1000, 10000000);
        private static readonly RandomizeParameter s_randomizeOSName                 = new EnglishStringRandomizeParameter(RandomizeOSNameKey, RandomizeStringCase.AnyWithSpaces, 32, 64);
        private static readonly RandomizeParameter s_randomizeProcessorCount         = new RandomizeParameter(RandomizeProcessorCountKey, 1, 2, 4, 8);

        public static IDictionary<string, RandomizeParameter> GetVersionParameters (byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to RandomizeUtility with this class's current version and version key.
            return RandomizeUtility.GetVersionParameters (version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
#endregion

        public object Clone()
        {
            // Uses the copy constructor without recomputing uptime, so the clone keeps the stored
            // uptime but has no boot time of its own.
            return new InsightResponseMachineDataStatic(this);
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
            // Clearing first means any key absent from the JSON leaves its field null instead of
            // keeping an older value.
            Clear();
            IDictionary<string, JsonObject> jsonDictionary = reader.DictionaryObject;
            if(jsonDictionary != null && 0 < jsonDictionary.Count)
            {
                JsonObject value;
                if (jsonDictionary.TryGetValue(JsonKeyMachineName, out value))
                {
                    MachineName = value.StringObject;
                }
                if (jsonDictionary.TryGetValue(JsonKeyMachineUptimeSec, out value))
                {
                    // Goes through the setter, so a negative uptime in the JSON is stored as 0.
                    MachineUptimeSec = (int)value.IntegerObject;
                }
                if (jsonDictionary.TryGetValue(JsonKeyOSName, out value))
                {
                    OSName = value.StringObject;
                }
                if (jsonDictionary.TryGetValue(JsonKeyProcessorCount, out value))
                {
                    // Assigns the field directly, so the MaxProcessorCount rule in the
                    // ProcessorCount setter is not applied to values read from JSON.
                    _processorCount = (byte)value.IntegerObject;
                }
            }
        }

        public bool Equals(InsightResponseMachineDataStatic other)
        {
            // GetValueOrDefault makes a null number equal to 0, so a missing uptime matches an
            // uptime of 0; strings are compared ordinally and null equals only null.
            return    string.Equals(_machineName, other._machineName, StringComparison.Ordinal)
                   && _machineUptimeSec.GetValueOrDefault().Equals(other._machineUptimeSec.GetValueOrDefault())
                   && string.Equals(_osName, other._osName, StringComparison.Ordinal)
                   && _processorCount.GetValueOrDefault().Equals(other._processorCount.GetValueOrDefault());
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            #pragma warning disable RECS0070 // Call to random has no effect of the result
            // The drawn version value is discarded.
            RandomizeUtility.RandomByte(parameters, s_randomizeVersion);
            #pragma warning restore RECS0070 // Call to random has no effect of the result
            MachineName          = RandomizeUtility.RandomString(parameters, s_randomizeMachineName);
            MachineUptimeSec     = RandomizeUtility.RandomInt(parameters, s_randomizeMachineUptimeSec);
            OSName               = RandomizeUtility.RandomString(parameters, s_randomizeOSName);
            ProcessorCount       = RandomizeUtility.RandomByte(parameters, s_randomizeProcessorCount);
        }

        public void Clear()
        {
            _machineName      = null;
            _machineUptimeSec = null;
            _osName           = null;
            _processorCount   = null;
        }

        internal void UpdateMachineUptimeSec(DateTime machineLastBootupTimeUtc)
        {
            // DateTime.MinValue means no boot time is known, so the stored uptime is left as it
            // is.
            if (!machineLastBootupTimeUtc.Equals(DateTime.MinValue))
            {
                var diff = DateTime.UtcNow - machineLastBootupTimeUtc;
                // Elapsed time is rounded to whole seconds, e.g. 90.6 seconds gives 91.
                _machineUptimeSec = Math.Min(int.MaxValue, (int)Math.Round(diff.TotalSeconds));
            }
        }

        internal void Write(IDictionary<string, JsonObject> dictionary)
        {
            // Null and empty names are omitted, so Read later leaves them null.
            if (!string.IsNullOrEmpty(_machineName))
            {
                dictionary[JsonKeyMachineName] = new JsonObject(_machineName);
            }
            if(_machineUptimeSec.HasValue)
            {
                // Numbers are widened to long for JsonObject; Read narrows them back with a cast.
                dictionary[JsonKeyMachineUptimeSec] = new JsonObject((long)_machineUptimeSec.Value);
            }
            if (!string.IsNullOrEmpty(_osName))
            {
                dictionary[JsonKeyOSName] = new JsonObject(_osName);
            }
            if(_processorCount.HasValue)
            {
                dictionary[JsonKeyProcessorCount] = new JsonObject((long)_processorCount.Value);
            }
        }


        internal void Write(out JsonObject writer, InsightRequestFlags requestFlags)
        {
            var jsonDictionary = new Dictionary<string, JsonObject>();
            Write(jsonDictionary, requestFlags);
            // When no flagged field has a value, JsonObject.Null is returned instead of an empty
            // object.
            writer = 0 < jsonDictionary.Count ? new JsonObject(jsonDictionary) : JsonObject.Null;
        }

        internal void Write(IDictionary<string, JsonObject> dictionary, InsightRequestFlags requestFlags)
        {
           // A field is written only when its flag bit is set and it has a value; e.g. flags with
           // only MachineName and an empty name write nothing.
           if ((InsightRequestFlags.MachineName & requestFlags) > 0 && !string.IsNullOrEmpty(_machineName))
            {
                dictionary[JsonKeyMachineName] = new JsonObject(_machineName);
            }
            if ((InsightRequestFlags.MachineUptimeSec & requestFlags) > 0 && _machineUptimeSec.HasValue)
            {
                dictionary[JsonKeyMachineUptimeSec] = new JsonObject((long)_machineUptimeSec.Value);
            }
            if ((InsightRequestFlags.OSName & requestFlags) > 0 && !string.IsNullOrEmpty(_osName))
            {
                dictionary[JsonKeyOSName] = new JsonObject(_osName);
            }
            if ((InsightRequestFlags.ProcessorCount & requestFlags) > 0 && _processorCount.HasValue)
            {
                dictionary[JsonKeyProcessorCount] = new JsonObject((long)_processorCount.Value);
            }
        }
    }
}
