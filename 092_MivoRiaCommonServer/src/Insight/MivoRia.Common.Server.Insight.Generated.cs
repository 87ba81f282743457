namespace MivoRia.Common.Server.Insight
{
    using System;
    using MivoRia.Common.Core.Collections;
    using MivoRia.Common.Interfaces.IO;


    /// <summary>
    /// Insight response drive device data.
    /// </summary>
    public class InsightResponseDriveDeviceData : global::System.ICloneable, global::System.IEquatable<InsightResponseDriveDeviceData>, global::MivoRia.Common.Core.IO.IJsonReaderWriter, global::MivoRia.Common.Core.IO.IJsonReader, global::MivoRia.Common.Core.IO.IJsonWriter, global::MivoRia.Common.Interfaces.Core.IKey, global::MivoRia.Common.Core.Randomize.IRandomize
    {
        /// <summary>
        /// Class name.
        /// </summary>
        public const string ClassName = "InsightResponseDriveDeviceData";

        /// <summary>
        /// Current version value.
        /// </summary>
        public const byte CurrentVersionValue = (byte)1;

        /// <summary>
        /// Version randomize parameter name.
        /// </summary>
        public const string RandomizeVersionKey = "InsightResponseDriveDeviceData.Version";

        /// <summary>
        /// Name randomize parameter name.
        /// </summary>
        public const string RandomizeNameKey = "InsightResponseDriveDeviceData.Name";

        /// <summary>
        /// Disk usage percentage randomize parameter name.
        /// </summary>
        public const string RandomizeDiskUsagePercentageKey = "InsightResponseDriveDeviceData.DiskUsagePercentage";

        /// <summary>
        /// Version randomize parameter.
        /// </summary>
        private static readonly global::MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeVersion = new global::MivoRia.Common.Core.Randomize.RandomizeParameter("InsightResponseDriveDeviceData.Version", new long[] { 1L });

        /// <summary>
        /// Name randomize parameter.
        /// </summary>
        private static readonly global::MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeName = new global::MivoRia.Common.Core.Randomize.RandomizeParameter("InsightResponseDriveDeviceData.Name", 'c', 'z', 1);

        /// <summary>
        /// Disk usage percentage randomize parameter.
        /// </summary>
        private static readonly global::MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeDiskUsagePercentage = new global::MivoRia.Common.Core.Randomize.RandomizeParameter("InsightResponseDriveDeviceData.DiskUsagePercentage", 0L, 100L);

        /// <summary>
        /// JSON disk usage percentage key.
        /// </summary>
        private const string JsonKeyDiskUsagePercentage = "du";

        /// <summary>
        /// Name of drive device.
        /// </summary>
        private string _name;

        /// <summary>
        /// Disk usage percentage.
        /// </summary>
        private byte? _diskUsagePercentage;

        /// <summary>
        /// Name of drive device.
        /// </summary>
        public string Name
        {
            get
            {
                return this._name;
            }

            set
            {
                // Null becomes empty, and anything from the first colon on is dropped before
                // uppercasing, so "c:\" is stored as "C". A colon at index 0 keeps the whole
                // string, since only a positive index cuts.
                string userValue = value ?? string.Empty;
                int colonIndex = userValue.IndexOf(':');
                if (0 < colonIndex)
                {
                    userValue = userValue.Substring(0, colonIndex);
                }

                MivoRia.Common.Core.Configuration.ConfigParameter.SetMember(ref this._name, userValue.ToUpperInvariant(), 8, RandomizeNameKey);
            }
        }

        /// <summary>
        /// Disk usage percentage.
        /// </summary>
        public byte? DiskUsagePercentage
        {
            get
            {
                return this._diskUsagePercentage;
            }

            set
            {
                if (value.HasValue)
                {
                    // Values above 100 are stored as 0, not clamped to 100: 100 stays 100, 101 and
                    // 255 become 0.
                    this._diskUsagePercentage = (100 >= value.Value) ? value.Value : (byte)0;
                }
                else
                {
                    this._diskUsagePercentage = null;
                }
            }
        }

        /// <summary>
        /// Get the key.
        /// </summary>
        public object Key
        {
            get
            {
                // The key is the normalized name and is null until a name is set.
                return this._name;
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public InsightResponseDriveDeviceData()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Drive device name.</param>
        /// <param name="diskUsagePercentage">Disk usage percentage.</param>
        public InsightResponseDriveDeviceData(
            string name,
            byte diskUsagePercentage
            )
        {
            // Both values go through the setters, so the name is normalized and a usage above 100
            // is stored as 0.
            this.Name = name;
            this.DiskUsagePercentage = diskUsagePercentage;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="copyFrom">Object to copy from.</param>
        public InsightResponseDriveDeviceData(InsightResponseDriveDeviceData copyFrom)
        {
            // Fields are copied without the setters, because the source values were already
            // normalized when set.
            this._name = copyFrom._name;
            this._diskUsagePercentage = copyFrom._diskUsagePercentage;
        }

        /// <summary>
        /// Get version parameters.
        /// </summary>
        /// <param name="version">Randomized version.</param>
        /// <param name="parameters">Existing parameters.</param>
        /// <returns>Randomize parameters.</returns>
        public static global::System.Collections.Generic.IDictionary<string, global::MivoRia.Common.Core.Randomize.RandomizeParameter> GetVersionParameters(byte version, global::System.Collections.Generic.IDictionary<string, global::MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
        {
            // The version arguments are forwarded together with this class's current version and
            // its randomize key.
            return global::MivoRia.Common.Core.Randomize.RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Copy object
        /// </summary>
        /// <returns>A copy of this object.</returns>
        public object Clone()
        {
            return new InsightResponseDriveDeviceData(this);
        }

        /// <summary>
        /// To string.
        /// </summary>
        /// <returns>String value of this object.</returns>
        public override string ToString()
        {
            // The text form is the compact JSON from Write, for example {"C":{"du":42}} for a
            // drive.
            global::MivoRia.Common.Core.IO.JsonObject json;
            this.Write(out json);
            return json.ToString();
        }

        /// <summary>
        /// Write.
        /// </summary>
        /// <param name="writer">JSON.</param>
        public void Write(out global::MivoRia.Common.Core.IO.JsonObject writer)
        {
            // This is a Dictionary, so a null name (after Clear or the default constructor) throws
            // ArgumentNullException when the entry is added.
            var dictionary = new global::System.Collections.Generic.Dictionary<string, global::MivoRia.Common.Core.IO.JsonObject>();
            this.Write(dictionary);
            writer = new global::MivoRia.Common.Core.IO.JsonObject(dictionary);
        }

        /// <summary>
        /// Read.
        /// </summary>
        /// <param name="reader">JSON.</param>
        public void Read(global::MivoRia.Common.Core.IO.JsonObject reader)
        {
            // Clearing first means a failed or partial read never mixes in earlier values.
            this.Clear();

            var dictionary = reader.DictionaryObject;
            if ((null != dictionary) && (0 < dictionary.Count))
            {
                // Only the first entry of the dictionary is read and the rest are ignored, because
                // Write emits exactly one entry keyed by the drive name. A null or empty
                // dictionary leaves the object cleared.
                foreach (var pair in dictionary)
                {
                    this.ReadKeyValues(pair.Key, pair.Value);
                    break;
                }
            }
        }

        /// <summary>
        /// Determine equality
        /// </summary>
        /// <param name="other">Object to compare.</param>
        /// <returns>Determine if two objects are equal.</returns>
        public bool Equals(InsightResponseDriveDeviceData other)
        {
            // Null usage compares equal to 0 because both sides go through GetValueOrDefault, so a
            // cleared entry and one with 0% are equal. Names compare ordinal and case-sensitive. A
            // null other throws NullReferenceException.
            var isEqual = global::System.String.Equals(this._name, other._name, StringComparison.Ordinal) &&
                          (this._diskUsagePercentage.GetValueOrDefault().Equals(other._diskUsagePercentage.GetValueOrDefault()));

            return isEqual;
        }

        /// <summary>
        /// Randomize.
        /// </summary>
        /// <param name="parameters">Parameters to use.</param>
        public void Randomize(global::System.Collections.Generic.IDictionary<string, global::MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
        {
            var version = global::MivoRia.Common.Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // Random values go through the setters, so generated names and percentages follow the
            // same normalization as values set in code.
            this.Name = global::MivoRia.Common.Core.Randomize.RandomizeUtility.RandomString(parameters, RandomizeName);
            this.DiskUsagePercentage = global::MivoRia.Common.Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeDiskUsagePercentage);
        }

        /// <summary>
        /// Clear.
        /// </summary>
        public void Clear()
        {
            this._name = null;
            this._diskUsagePercentage = null;
        }

        /// <summary>
        /// Write JSON.
        /// </summary>
        /// <param name="dictionary">JSON dictionary.</param>
        internal void Write(global::System.Collections.Generic.IDictionary<string, global::MivoRia.Common.Core.IO.JsonObject> dictionary)
        {
            var dictionaryDeviceData = new global::System.Collections.Generic.Dictionary<string, global::MivoRia.Common.Core.IO.JsonObject>();

            if (this._diskUsagePercentage.HasValue)
            {
                dictionaryDeviceData[JsonKeyDiskUsagePercentage] = new global::MivoRia.Common.Core.IO.JsonObject((long)this._diskUsagePercentage.Value);
            }

            // The drive becomes one entry keyed by its name, with the usage nested under "du". For
            // example, name "C" and 42 give {"C":{"du":42}}. A missing usage gives an empty nested
            // object. Writing a second drive with the same name into one dictionary replaces the
            // first.
            dictionary[this._name] = new global::MivoRia.Common.Core.IO.JsonObject(dictionaryDeviceData);
        }


        /// <summary>
        /// Read JSON.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="reader">JSON object reader.</param>
        internal void ReadKeyValues(string name, global::MivoRia.Common.Core.IO.JsonObject reader)
        {
            // The name goes through the property setter, so a key read back is normalized the same
            // way as one set in code.
            this.Name = name;

            // Reset first, so an entry without "du" reads as null rather than keeping an earlier
            // value.
            this._diskUsagePercentage = null;

            var dictionaryDeviceData = reader.DictionaryObject;

            global::MivoRia.Common.Core.IO.JsonObject deviceDataObject;
            // A null or empty nested object yields a drive with a name and no usage.
            if ((0 < (null != dictionaryDeviceData ? dictionaryDeviceData.Count : 0)) &&
                dictionaryDeviceData.TryGetValue(JsonKeyDiskUsagePercentage, out deviceDataObject))
            {
                // Assigned to the field directly, so the 0 to 100 rule of the DiskUsagePercentage
                // setter is not applied to values read back.
                this._diskUsagePercentage = (byte)deviceDataObject.IntegerObject;
            }
        }
    }

    /// <summary>
    /// Insight response machine data.
    /// </summary>
    public class InsightResponseMachineData : global::System.ICloneable, global::System.IEquatable<InsightResponseMachineData>, global::MivoRia.Common.Core.IO.IJsonReaderWriter, global::MivoRia.Common.Core.IO.IJsonReader, global::MivoRia.Common.Core.IO.IJsonWriter, global::MivoRia.Common.Core.Randomize.IRandomize
    {
        /// <summary>
        /// Class name.
        /// </summary>
        public const string ClassName = "InsightResponseMachineData";

        /// <summary>
        /// Current version value.
        /// </summary>
        public const byte CurrentVersionValue = (byte)1;

        /// <summary>
        /// Version randomize parameter name.
        /// </summary>
        public const string RandomizeVersionKey = "InsightResponseMachineData.Version";

        /// <summary>
        /// CPU usage percentage randomize parameter name.
        /// </summary>
        public const string RandomizeCpuUsagePercentageKey = "InsightResponseMachineData.CpuUsagePercentage";

        /// <summary>
        /// Memory usage percentage randomize parameter name.
        /// </summary>
        public const string RandomizeMemoryUsagePercentageKey = "InsightResponseMachineData.MemoryUsagePercentage";

        /// <summary>
        /// Version randomize parameter.
        /// </summary>
        private static readonly global::MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeVersion = new global::MivoRia.Common.Core.Randomize.RandomizeParameter("InsightResponseMachineData.Version", new long[] { 1L });

        /// <summary>
        /// CPU usage percentage randomize parameter.
        /// </summary>
        private static readonly global::MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeCpuUsagePercentage = new global::MivoRia.Common.Core.Randomize.RandomizeParameter("InsightResponseMachineData.CpuUsagePercentage", 0L, 100L);

        /// <summary>
        /// Memory usage percentage randomize parameter.
        /// </summary>
        private static readonly global::MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeMemoryUsagePercentage = new global::MivoRia.Common.Core.Randomize.RandomizeParameter("InsightResponseMachineData.MemoryUsagePercentage", 0L, 100L);

        /// <summary>
        /// JSON CPU usage percentage key.
        /// </summary>
        private const string JsonKeyCpuUsagePercentage = "cu";

        /// <summary>
        /// JSON memory usage percentage key.
        /// </summary>
        private const string JsonKeyMemoryUsagePercentage = "mu";

        /// <summary>
        /// CPU usage percentage.
        /// </summary>
        private byte? _cpuUsagePercentage;

        /// <summary>
        /// Memory usage percentage.
        /// </summary>
        private byte? _memoryUsagePercentage;

        /// <summary>
        /// CPU usage percentage.
        /// </summary>
        public byte? CpuUsagePercentage
        {
            get
            {
                return this._cpuUsagePercentage;
            }

            internal set
            {
                if (value.HasValue)
                {
                    // Same rule as the drive setter: values above 100 are stored as 0.
                    this._cpuUsagePercentage = (100 >= value.Value) ? value.Value : (byte)0;
                }
                else
                {
                    this._cpuUsagePercentage = null;
                }
            }
        }

        /// <summary>
        /// Memory usage percentage.
        /// </summary>
        public byte? MemoryUsagePercentage
        {
            get
            {
                return this._memoryUsagePercentage;
            }

            internal set
            {
                if (value.HasValue)
                {
                    // Values above 100 are stored as 0.
                    this._memoryUsagePercentage = (100 >= value.Value) ? value.Value : (byte)0;
                }
                else
                {
                    this._memoryUsagePercentage = null;
                }
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public InsightResponseMachineData()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cpuUsagePercentage">CPU usage percentage.</param>
        /// <param name="memoryUsagePercentage">Memory usage percentage.</param>
        public InsightResponseMachineData(
            byte cpuUsagePercentage,
            byte memoryUsagePercentage
            )
        {
            this.CpuUsagePercentage = cpuUsagePercentage;
            this.MemoryUsagePercentage = memoryUsagePercentage;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="monitorMachineData">Monitor machine data to copy from.</param>
        public InsightResponseMachineData(MivoRia.Common.Server.Monitor.MonitorMachineData monitorMachineData)
        {
            // Math.Round uses banker's rounding by default, so 42.5 becomes 42 and 43.5 becomes
            // 44. The cast happens before the setter applies its 0 to 100 rule.
            this.CpuUsagePercentage = (byte)Math.Round(monitorMachineData.CpuPercentage);
            this.MemoryUsagePercentage = (byte)Math.Round(monitorMachineData.MemoryBytesPercentage);
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="copyFrom">Object to copy from.</param>
        public InsightResponseMachineData(InsightResponseMachineData copyFrom)
        {
            this._cpuUsagePercentage = copyFrom._cpuUsagePercentage;
            this._memoryUsagePercentage = copyFrom._memoryUsagePercentage;
        }

        /// <summary>
        /// Get version parameters.
        /// </summary>
        /// <param name="version">Randomized version.</param>
        /// <param name="parameters">Existing parameters.</param>
        /// <returns>Randomize parameters.</returns>
        public static global::System.Collections.Generic.IDictionary<string, global::MivoRia.Common.Core.Randomize.RandomizeParameter> GetVersionParameters(byte version, global::System.Collections.Generic.IDictionary<string, global::MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
        {
            return global::MivoRia.Common.Core.Randomize.RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Copy object
        /// </summary>
        /// <returns>A copy of this object.</returns>
        public object Clone()
        {
            return new InsightResponseMachineData(this);
        }

        /// <summary>
        /// To string.
        /// </summary>
        /// <returns>String value of this object.</returns>
        public override string ToString()
        {
            global::MivoRia.Common.Core.IO.JsonObject json;
            this.Write(out json);
            return json.ToString();
        }

        /// <summary>
        /// Write.
        /// </summary>
        /// <param name="writer">JSON.</param>
        public void Write(out global::MivoRia.Common.Core.IO.JsonObject writer)
        {
            var dictionary = new global::System.Collections.Generic.Dictionary<string, global::MivoRia.Common.Core.IO.JsonObject>();
            this.Write(dictionary);
            writer = new global::MivoRia.Common.Core.IO.JsonObject(dictionary);
        }

        /// <summary>
        /// Read.
        /// </summary>
        /// <param name="reader">JSON.</param>
        public void Read(global::MivoRia.Common.Core.IO.JsonObject reader)
        {
            // Clearing first means keys missing from the input read as null.
            this.Clear();

            var dictionary = reader.DictionaryObject;

            // Machine values sit at the top level of the given object, not nested under a name
            // like drive entries. Keys that are absent stay null after Clear.
            if (0 < (null != dictionary ? dictionary.Count : 0))
            {
                global::MivoRia.Common.Core.IO.JsonObject valueObject;
                if (dictionary.TryGetValue(JsonKeyCpuUsagePercentage, out valueObject))
                {
                    // Stored without the setter, so the 0 to 100 rule is not applied on read.
                    this._cpuUsagePercentage = (byte)valueObject.IntegerObject;
                }

                if (dictionary.TryGetValue(JsonKeyMemoryUsagePercentage, out valueObject))
                {
                    this._memoryUsagePercentage = (byte)valueObject.IntegerObject;
                }
            }
        }

        /// <summary>
        /// Determine equality
        /// </summary>
        /// <param name="other">Object to compare.</param>
        /// <returns>Determine if two objects are equal.</returns>
        public bool Equals(InsightResponseMachineData other)
        {
            // Unlike the drive record, this uses nullable equality, so a missing value does not
            // equal 0. A null other throws NullReferenceException.
            var isEqual = (this._cpuUsagePercentage.Equals(other._cpuUsagePercentage)) &&
                          (this._memoryUsagePercentage.Equals(other._memoryUsagePercentage));

            return isEqual;
        }

        /// <summary>
        /// Randomize.
        /// </summary>
        /// <param name="parameters">Parameters to use.</param>
        public void Randomize(global::System.Collections.Generic.IDictionary<string, global::MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
        {
            // Values come from the 0 to 100 range parameters, but an override in the parameters
            // dictionary is still limited by the setter rule.
            this.CpuUsagePercentage = global::MivoRia.Common.Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeCpuUsagePercentage);
            this.MemoryUsagePercentage = global::MivoRia.Common.Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeMemoryUsagePercentage);
        }

        /// <summary>
        /// Clear.
        /// </summary>
        public void Clear()
        {
            this._cpuUsagePercentage = null;
            this._memoryUsagePercentage = null;
        }

        /// <summary>
        /// Write JSON.
        /// </summary>
        /// <param name="dictionary">JSON dictionary.</param>
        internal void Write(global::System.Collections.Generic.IDictionary<string, global::MivoRia.Common.Core.IO.JsonObject> dictionary)
        {
            // Keys are written straight into the caller's dictionary, so they replace any existing
            // "cu" or "mu" there. Null values are omitted rather than written, so Read restores
            // them as null.
            if (this._cpuUsagePercentage.HasValue)
            {
                dictionary[JsonKeyCpuUsagePercentage] = new global::MivoRia.Common.Core.IO.JsonObject((long)this._cpuUsagePercentage.Value);
            }

            if (this._memoryUsagePercentage.HasValue)
            {
                dictionary[JsonKeyMemoryUsagePercentage] = new global::MivoRia.Common.Core.IO.JsonObject((long)this._memoryUsagePercentage.Value);
            }
        }

        /// <summary>
        /// Write.
        /// </summary>
        /// <param name="writer">JSON.</param>
        /// <param name="requestFlags">Request flags.</param>
        internal void Write(out global::MivoRia.Common.Core.IO.JsonObject writer, InsightRequestFlags requestFlags)
        {
            var dictionary = new global::System.Collections.Generic.Dictionary<string, global::MivoRia.Common.Core.IO.JsonObject>();
            this.Write(dictionary, requestFlags);
            writer = new global::MivoRia.Common.Core.IO.JsonObject(dictionary);
        }

        /// <summary>
        /// Write.
        /// </summary>
        /// <param name="dictionary">Dictionary.</param>
        /// <param name="requestFlags">Request flags.</param>
        internal void Write(global::System.Collections.Generic.IDictionary<string, global::MivoRia.Common.Core.IO.JsonObject> dictionary, InsightRequestFlags requestFlags)
        {
            // A value is written only when its flag is requested and the value is present. With
            // neither flag set, the dictionary is left unchanged. ToString and the flagless Write
            // ignore the flags and write every present value.
            if ((0 < (requestFlags & InsightRequestFlags.GetCpuUsageData)) &&
                this._cpuUsagePercentage.HasValue)
            {
                dictionary[JsonKeyCpuUsagePercentage] = new global::MivoRia.Common.Core.IO.JsonObject((long)this._cpuUsagePercentage.Value);
            }

            if ((0 < (requestFlags & InsightRequestFlags.GetMemoryUsageData)) &&
                this._memoryUsagePercentage.HasValue)
            {
                dictionary[JsonKeyMemoryUsagePercentage] = new global::MivoRia.Common.Core.IO.JsonObject((long)this._memoryUsagePercentage.Value);
            }
        }
    }
}
