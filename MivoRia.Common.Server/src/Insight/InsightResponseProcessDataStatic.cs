/*
 * Describes the slowly changing facts about a process for an insight response: its name, version,
 * release-build flag, user name and uptime in seconds, written to a JSON dictionary under short
 * keys. The populate constructor reads these from MonitorProcessData and ProcessUtility and
 * records the current UTC time as the start; uptime is computed only later, when a copy is made
 * with updateProcessUptimeSec set. Static override values, shared by every instance and guarded by
 * one lock, take precedence over the stored name, version and release flag whenever the public
 * getters or the Write methods read them. Flagged Write overloads emit only the fields an
 * InsightRequestFlags value selects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Server.Monitor;

namespace MivoRia.Common.Server.Insight
{
    public class InsightResponseProcessDataStatic : ICloneable, IEquatable<InsightResponseProcessDataStatic>, IJsonReaderWriter, IRandomize
    {
        #region Private Fields

        /// <summary>
        /// Guards only the three static overrides; the instance fields are read and written without
        /// locking.
        /// </summary>
        private static object _lockObject = new object();

        /// <summary>
        /// Process-wide overrides; null means no override, and the instance getters then fall back
        /// to the stored field.
        /// </summary>
        private static bool? _isBuildTypeReleaseOverride;
        private static string _processNameOverride;
        private static string _processVersionOverride;

        private bool? _isBuildTypeRelease;
        private string _processName;
        private string _processVersion;
        private string _userName;

        /// <summary>
        /// Null until set by Read, Randomize, a copy or UpdateProcessUptimeSec; the populate
        /// constructor leaves it null.
        /// </summary>
        private int? _processUptimeSec;
        /// <summary>
        /// Stays DateTime.MinValue unless the populate constructor ran; it is not copied, compared,
        /// cleared or serialized, and UpdateProcessUptimeSec treats MinValue as no recorded start.
        /// </summary>
        private DateTime _processStartTimeUtc;
        #endregion

        #region Public Constants

        public const string ClassName = "InsightResponseProcessDataStatic";

        public const byte CurrentVersionValue = 1;
        public const string RandomizeVersionKey = "InsightResponseProcessDataStatic.Version";
        public const string RandomizeIsBuildTypeReleaseKey = "InsightResponseProcessDataStatic.IsBuildTypeRelease";
        public const string RandomizeProcessNameKey = "InsightResponseProcessDataStatic.ProcessName";
        public const string RandomizeProcessUptimeSecKey = "InsightResponseProcessDataStatic.ProcessUptimeSec";
        public const string RandomizeProcessVersionKey = "InsightResponseProcessDataStatic.ProcessVersion";
        public const string RandomizeUserNameKey = "InsightResponseProcessDataStatic.UserName";

        #endregion

        #region Private Randomize Parameter and JSON Key Constants

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// Random names and user names are English strings of 16 to 32 characters in random case.
        /// </summary>
        private static readonly RandomizeParameter RandomizeProcessName = new EnglishStringRandomizeParameter(RandomizeProcessNameKey, RandomizeStringCase.Random, 16, 32);
        /// <summary>
        /// Uptime draws fall between 1000 and 10000000 seconds; each of the four version parts is
        /// drawn from 0 to 10.
        /// </summary>
        private static readonly RandomizeParameter RandomizeProcessUptimeSec = new RandomizeParameter(RandomizeProcessUptimeSecKey, 1000,10000000);
        private static readonly RandomizeParameter RandomizeProcessVersion = new RandomizeParameter(RandomizeProcessVersionKey, 0,10);
        private static readonly RandomizeParameter RandomizeIsBuildTypeRelease = new BooleanRandomizeParameter(RandomizeIsBuildTypeReleaseKey);
        private static readonly RandomizeParameter RandomizeUserName = new EnglishStringRandomizeParameter(RandomizeUserNameKey, RandomizeStringCase.Random, 16, 32);


        /// <summary>
        /// Short keys shared by Read and every Write overload; both sides must use the same key for
        /// a value to round-trip.
        /// </summary>
        private const string JsonKeyProcessName = "pn";
        private const string JsonKeyProcessUptimeSec = "pu";
        private const string JsonKeyProcessVersion = "pv";
        private const string JsonKeyIsBuildTypeRelease = "br";
        private const string JsonKeyUserName = "un";
        #endregion

        #region Public Properties

        public static bool? IsBuildTypeReleaseOverride
        {
            get { lock (_lockObject) { return _isBuildTypeReleaseOverride; } }
            set { lock (_lockObject) { _isBuildTypeReleaseOverride = value; } }
        }

        public static string ProcessNameOverride
        {
            get { lock (_lockObject) { return _processNameOverride; } }
            // An empty string is stored as null so the instance getters' ?? falls back to the
            // stored value instead of reporting an empty override.
            set { lock (_lockObject) { _processNameOverride = (!string.IsNullOrEmpty(value) ? value : null); } }
        }

        public static string ProcessVersionOverride
        {
            get { lock (_lockObject) { return _processVersionOverride; } }
            set { lock (_lockObject) { _processVersionOverride = (!string.IsNullOrEmpty(value) ? value : null); } }
        }

        public bool? IsBuildTypeRelease
        {
            get {
                bool? isBuildTypeReleaseOverride = IsBuildTypeReleaseOverride;
                // An active override wins even over a value read from JSON; with no setter, the
                // stored value is assigned only through the field.
                return (isBuildTypeReleaseOverride.HasValue) ? isBuildTypeReleaseOverride.Value : _isBuildTypeRelease;
            }
        }

        public string ProcessName
        {
            // Returns the override when one is set, while the setter still writes the stored
            // field, which is what Equals compares.
            get => ProcessNameOverride ?? _processName;
            // Storage and any checks are left to ConfigParameter.SetMember, given the limit 32 and
            // this property's randomize key.
            internal set => ConfigParameter.SetMember(ref _processName, value, 32, RandomizeProcessNameKey);
        }

        public int? ProcessUptimeSec
        {
            get => _processUptimeSec;
            // Null and positive values are kept; 0 or any negative value is stored as 0, so -5
            // becomes 0.
            internal set => _processUptimeSec = (null == value || 0 < value ? value : 0);
        }

        public string ProcessVersion
        {
            get => ProcessVersionOverride ?? _processVersion;
            internal set => ConfigParameter.SetMember(ref _processVersion, value, 32, RandomizeProcessVersionKey);
        }

        public string UserName
        {
            get => _userName;
            internal set => ConfigParameter.SetMember(ref _userName, value, 32, RandomizeUserNameKey);
        }

        #endregion

        #region Static Public Methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Builds an empty instance: every value null and no recorded start time.
        /// </summary>
        public InsightResponseProcessDataStatic()
            : this(false)
        {
        }

        public InsightResponseProcessDataStatic(bool populate)
        {

            // Records now as the process start, so uptime later computed from this instance counts
            // from when this constructor ran.
            if (populate)
            {
                _processStartTimeUtc = DateTime.UtcNow;
                ProcessName = MonitorProcessData.Name;
                ProcessVersion = MonitorProcessData.ApplicationVersion;
                _isBuildTypeRelease = ProcessUtility.IsBuildTypeRelease;
                UserName = MonitorProcessData.UserName;
            }
        }

        public InsightResponseProcessDataStatic(InsightResponseProcessDataStatic copyFrom)
            : this(copyFrom, false)
        {
        }

        /// <summary>
        /// Copies the identity fields, then either copies the stored uptime or computes a fresh one
        /// from the source's start time. The copy's own start time stays MinValue, so an updating
        /// copy made from this copy leaves uptime null.
        /// </summary>
        public InsightResponseProcessDataStatic(InsightResponseProcessDataStatic copyFrom, bool updateProcessUptimeSec)
        {
            _processName = copyFrom._processName;
            _processVersion = copyFrom._processVersion;
            _isBuildTypeRelease = copyFrom._isBuildTypeRelease;
            _userName = copyFrom._userName;
            // When updating and the source has no recorded start, UpdateProcessUptimeSec does
            // nothing and the uptime stays null.
            if (false == updateProcessUptimeSec) _processUptimeSec = copyFrom._processUptimeSec;
            else UpdateProcessUptimeSec(copyFrom._processStartTimeUtc);
        }

        #endregion

        #region ICloneable Implementation

        public object Clone()
        {
            // Keeps the source's stored uptime as it is instead of recomputing it.
            return new InsightResponseProcessDataStatic(this);
        }

        #endregion

        #region Standard Public Methods

        public override string ToString()
        {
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
            // Clearing first means a key missing from the JSON leaves that field null; an empty or
            // absent dictionary leaves every field null.
            Clear();
            IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;
            if (null != dictionary && 0 < dictionary.Count)
            {
                // Strings pass through the setters; afterwards the getters still report any active
                // override in place of what was read.
                if (dictionary.TryGetValue(JsonKeyProcessName, out JsonObject jsonObject)) ProcessName = jsonObject.StringObject;
                if (dictionary.TryGetValue(JsonKeyProcessVersion, out jsonObject)) ProcessVersion = jsonObject.StringObject;
                if (dictionary.TryGetValue(JsonKeyProcessUptimeSec, out jsonObject)) ProcessUptimeSec = (int)jsonObject.IntegerObject;
                // Only 1 reads as true; any other integer, such as 0 or 2, reads as false,
                // matching Write's 1/0 encoding.
                if (dictionary.TryGetValue(JsonKeyIsBuildTypeRelease, out jsonObject)) _isBuildTypeRelease = (1 == jsonObject.IntegerObject);
                if (dictionary.TryGetValue(JsonKeyUserName, out jsonObject)) UserName = jsonObject.StringObject;
            }
        }

        public bool Equals(InsightResponseProcessDataStatic other)
        {
            // Compares the stored fields ordinally, not the override-aware getters; the start time
            // is left out, so instances built at different moments with equal uptime compare
            // equal.
            bool result = string.Equals(_processName, other._processName, StringComparison.Ordinal)
                        && string.Equals(_processVersion, other._processVersion, StringComparison.Ordinal)
                        && _processUptimeSec.Equals(other._processUptimeSec)
                        && _isBuildTypeRelease.Equals(other._isBuildTypeRelease)
                        && string.Equals(_userName, other._userName, StringComparison.Ordinal);
            return result;
        }


        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            byte version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            ProcessName = RandomizeUtility.RandomString(parameters, RandomizeProcessName);
            ProcessVersion = RandomizeUtility.RandomByte(parameters, RandomizeProcessVersion).ToString(CultureInfo.InvariantCulture) + "." + RandomizeUtility.RandomByte(parameters, RandomizeProcessVersion).ToString(CultureInfo.InvariantCulture) + "." + RandomizeUtility.RandomByte(parameters, RandomizeProcessVersion).ToString(CultureInfo.InvariantCulture)+"."+RandomizeUtility.RandomByte(parameters, RandomizeProcessVersion).ToString(CultureInfo.InvariantCulture);
            ProcessUptimeSec = RandomizeUtility.RandomInt(parameters, RandomizeProcessUptimeSec);
            // Set through the field because the property has no setter.
            _isBuildTypeRelease = RandomizeUtility.RandomBoolean(parameters, RandomizeIsBuildTypeRelease);
            UserName = RandomizeUtility.RandomString(parameters, RandomizeUserName);
        }

        public void Clear()
        {
            // The start time is not reset, so a populated instance still yields uptime through an
            // updating copy after Clear.
            _processName = null;
            _processVersion = null;
            _processUptimeSec = null;
            _isBuildTypeRelease = null;
            _userName = null;
        }

        #endregion

        #region Internal Methods
        internal void UpdateProcessUptimeSec(DateTime processStartTimeUtc)
        {
            // MinValue marks an instance that never recorded a start, such as one built without
            // populate or by copying.
            if (false == processStartTimeUtc.Equals(DateTime.MinValue))
            {
                // A start 90.6 seconds ago gives 91; exact halves round to even, so 90.5 gives 90.
                TimeSpan delta = DateTime.UtcNow - processStartTimeUtc;
                _processUptimeSec = Math.Min(int.MaxValue, (int)Math.Round(delta.TotalSeconds));
            }
        }

        internal void Write(IDictionary<string, JsonObject> dictionary)
        {
            // Reads the getters, so an active override is written in place of the stored name or
            // version; empty strings are left out like nulls.
            string s = ProcessName;
            if (false == string.IsNullOrEmpty(s)) dictionary[JsonKeyProcessName] = new JsonObject(s);

            s = ProcessVersion;
            if (false == string.IsNullOrEmpty(s)) dictionary[JsonKeyProcessVersion] = new JsonObject(s);

            if (_processUptimeSec.HasValue) dictionary[JsonKeyProcessUptimeSec] = new JsonObject(_processUptimeSec.Value);
            // The flag is encoded as 1 or 0, which Read turns back into true or false.
            if (IsBuildTypeRelease.HasValue) dictionary[JsonKeyIsBuildTypeRelease] = new JsonObject(IsBuildTypeRelease.Value ? 1 : 0);
            // The user name has no override and is written from the field when non-empty.
            if (false == string.IsNullOrEmpty(_userName)) dictionary[JsonKeyUserName] = new JsonObject(_userName);
        }

        internal void Write(out JsonObject writer, InsightRequestFlags requestFlags)
        {
            IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
            Write(dictionary, requestFlags);
            // When nothing was selected or every selected value is missing, the result is
            // JsonObject.Null instead of an empty object.
            writer = (0 < dictionary.Count ? new JsonObject(dictionary) : JsonObject.Null);
        }

        internal void Write(IDictionary<string, JsonObject> dictionary, InsightRequestFlags requestFlags)
        {
            string s;
            // Each field needs both its flag bit in requestFlags and a value; name and version
            // also go through the override-aware getters.
            if (InsightRequestFlags.ProcessName == (requestFlags & InsightRequestFlags.ProcessName))
            {
                s = ProcessName;
                if (false == string.IsNullOrEmpty(s)) dictionary[JsonKeyProcessName] = new JsonObject(s);
            }

            if (InsightRequestFlags.ProcessVersion == (requestFlags & InsightRequestFlags.ProcessVersion))
            {
                s = ProcessVersion;
                if (false == string.IsNullOrEmpty(s)) dictionary[JsonKeyProcessVersion] = new JsonObject(s);
            }

            if (InsightRequestFlags.ProcessUptimeSec == (requestFlags & InsightRequestFlags.ProcessUptimeSec) && _processUptimeSec.HasValue)
            {
                dictionary[JsonKeyProcessUptimeSec] = new JsonObject(_processUptimeSec.Value);
            }

            if (InsightRequestFlags.IsBuildTypeRelease == (requestFlags & InsightRequestFlags.IsBuildTypeRelease)
                                                           && IsBuildTypeRelease.HasValue)
            {
                dictionary[JsonKeyIsBuildTypeRelease] = new JsonObject(IsBuildTypeRelease.Value ? 1 : 0);
            }

            // The user name needs its flag bit and a non-empty stored value.
            if (InsightRequestFlags.UserName == (requestFlags & InsightRequestFlags.UserName) && false == string.IsNullOrEmpty(_userName)) dictionary[JsonKeyUserName] = new JsonObject(_userName);
        }
        #endregion
    }
}
