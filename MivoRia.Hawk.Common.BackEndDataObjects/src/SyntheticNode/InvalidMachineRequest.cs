/*
 * Keeps a record of each machine that failed authentication, keyed by IP address plus machine
 * name, and reports these records through the monitor pages. InvalidMachineRequest holds one
 * record and converts it to and from a byte-keyed JSON/BSON form, HTML monitor rows, and random
 * test data. InvalidMachineRequestJob is a singleton dictionary job that merges repeat failures
 * into one entry, caps how many machines it holds, and drops entries older than a configured age.
 * It also filters, sorts and renders the entries on request. InvalidMachineRequestException
 * carries a failure reason and whether the failure was recorded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces;
using MivoRia.Common.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces;
using System.Text.RegularExpressions;
using MivoRia.Common.FileSystem;
using ProtoBuf;
using System.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    // ReSharper disable once RedundantExtendsListEntry
    [Serializable]
    [DataContract]
    // ReSharper disable once InconsistentNaming
    public class InvalidMachineRequest : BaseVersionedData, ICloneable, IComparable<InvalidMachineRequest>,
        IEquatable<InvalidMachineRequest>, IJsonReaderWriterByteDictionary, IKey,
        IMonitorHeaderContentFooterPivoted, IRandomize
    {
        /// <summary>
        /// Prefix for every randomize key below, so the keys read like
        /// "InvalidMachineRequest.Version" and cannot collide with other classes' keys in a shared
        /// parameter dictionary.
        /// </summary>
        private const string ClassName = "InvalidMachineRequest";

        public const byte CurrentVersionValue = 1;

        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeCounterKey = ClassName + ".Count";
        public const string RandomizeIpAddressKey = ClassName + ".IpAddress";
        public const string RandomizeLastRequestTimestampUtcKey = ClassName + ".LastRequestTimestampUtc";
        public const string RandomizeMacAddressKey = ClassName + ".MacAddress";
        public const string RandomizeHasMacAddressKey = ClassName + ".HasMacAddress";
        public const string RandomizeNameKey = ClassName + ".Name";
        public const string RandomizeHasNameKey = ClassName + ".HasName";
        public const string RandomizeReasonKey = ClassName + ".Reason";
        public const string RandomizeUrlKey = ClassName + ".Url";

        /// <summary>
        /// Each RandomizeParameter pairs a key with a default range or value set; Randomize passes
        /// them to RandomizeUtility along with the caller's dictionary.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey,
            CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeCounter = new RandomizeParameter(RandomizeCounterKey,
            1L, 100L);

        /// <summary>
        /// Range of the long handed to the IPAddress constructor in Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIPAddress = new RandomizeParameter(RandomizeIpAddressKey,
            67108865L, 2147483647L);

        private static readonly RandomizeParameter RandomizeLastRequestTimestampUtc =
            new RandomizeParameter(RandomizeLastRequestTimestampUtcKey,
                0L, 100L);

        private static readonly RandomizeParameter RandomizeMacAddress = new RandomizeParameter(RandomizeMacAddressKey,
            0L, 255L);

        /// <summary>
        /// The two-value sets {0, 1} make RandomBoolean a coin flip that decides whether the
        /// optional MAC address or name is generated at all.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasMacAddress =
            new RandomizeParameter(RandomizeHasMacAddressKey,
                new[] { 0L, 1L });

        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(
            RandomizeNameKey, 1, 10);

        private static readonly RandomizeParameter RandomizeHasName = new RandomizeParameter(RandomizeHasNameKey,
            new[] { 0L, 1L });

        private static readonly RandomizeParameter RandomizeReason = new RandomizeParameter(RandomizeReasonKey,
            0L, 256L);

        private static readonly RandomizeParameter RandomizeUrl = new EnglishStringRandomizeParameter(RandomizeUrlKey,
            1, 10);

        // Byte values for BSON
        private const byte ByteKeyIpAddress = 1;
        /// <summary>
        /// Together with ByteKeyIpAddress, these byte values are the dictionary keys used by both
        /// Write and Read. A value must stay the same once records are written, because Read looks
        /// entries up by the same numbers.
        /// </summary>
        private const byte ByteKeyLastRequestTimestampUtc = 2;
        private const byte ByteKeyMacAddress = 3;
        private const byte ByteKeyName = 4;
        private const byte ByteKeyReason = 5;
        private const byte ByteKeyUrl = 6;
        private const byte ByteKeyCounter = 7;

        /// <summary>
        /// Timestamp of the most recent failed request; CompareTo and the job's age cleanup both
        /// depend on it.
        /// </summary>
        private DateTime _lastRequestTimestampUtc;
        private HttpHeaderUtility.InvalidMachineReason _reason;

        #region public fields

        /// <summary>
        /// Starts at zero for a new record and goes up by one in Update each time the same key
        /// fails again.
        /// </summary>
        private uint _counter;

        private string _ipAddress;

        private string _macAddress;

        private string _name;

        private string _url;

        /// <summary>
        /// Null, not empty, means "absent" for the name and MAC address. The setters for these two
        /// pass null through, unlike IpAddress and Url.
        /// </summary>
        public bool HasName => _name != null;
        public bool HasMacAddress => _macAddress != null;

        // Properties
        public DateTime LastRequestTimestampUtc
        {
            get => _lastRequestTimestampUtc;
            set => _lastRequestTimestampUtc = value;
        }

        public HttpHeaderUtility.InvalidMachineReason Reason
        {
            get => _reason;
            set => _reason = value;
        }

        public uint Counter
        {
            get => _counter;
            set => _counter = value;
        }

        public string IpAddress
        {
            get => _ipAddress;
            // Null becomes an empty string before SetMember, so the IP part of the key is never
            // null. The numeric argument and TrimString option go to ConfigParameter.SetMember
            // together with the randomize key.
            set => ConfigParameter.SetMember(ref _ipAddress, value ?? string.Empty,
                39,
                RandomizeIpAddressKey, ConfigParameter.SetMemberOptions.TrimString);
        }

        public string MacAddress
        {
            get => _macAddress;
            // No null substitution here, so assigning null leaves HasMacAddress false.
            set => ConfigParameter.SetMember(ref _macAddress, value, 12, RandomizeMacAddressKey,
                ConfigParameter.SetMemberOptions.TrimString);
        }

        public string Name
        {
            get => _name;
            set => ConfigParameter.SetMember(ref _name, value, 64, RandomizeNameKey);
        }

        /// <summary>
        /// Dictionary key for the job. It is built only from IP and name, so the MAC address, URL
        /// and reason can change without creating a new entry.
        /// </summary>
        public string StringKey => GetKey(_ipAddress, _name);

        public string Url
        {
            get => _url;
            set => ConfigParameter.SetMember(ref _url, value ?? string.Empty, 1024, RandomizeUrlKey);
        }

        public override byte CurrentVersion => CurrentVersionValue;

        #endregion

        #region IComparable

        public int CompareTo(InvalidMachineRequest other)
        {
            // Negated so that List.Sort orders records newest first. A record at 12:05 compares as
            // less than one at 12:00 and is listed ahead of it.
            return -_lastRequestTimestampUtc.CompareTo(other._lastRequestTimestampUtc);
        }

        #endregion
        #region IRandomize
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
           // Fills every field from the parameter dictionary, falling back on the static defaults.
           // The MAC address and name are each set or cleared by their own random flag, so all
           // four presence combinations occur.
           Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // The random long becomes an IPv4 address through the IPAddress(long) constructor, and
            // its dotted text form is stored.
            _ipAddress =
                new IPAddress(RandomizeUtility.RandomLong(parameters, RandomizeIPAddress)).ToString();
            _lastRequestTimestampUtc = RandomizeUtility.RandomDateTime(parameters,
                RandomizeLastRequestTimestampUtc);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasMacAddress))
            {
                // Six random bytes, each formatted as two uppercase hex digits with no separators,
                // give a 12-character string such as "0A1B2C3D4E5F".
                _macAddress = string.Format(CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}",
                    RandomizeUtility.RandomByte(parameters, RandomizeMacAddress),
                    RandomizeUtility.RandomByte(parameters, RandomizeMacAddress),
                    RandomizeUtility.RandomByte(parameters, RandomizeMacAddress),
                    RandomizeUtility.RandomByte(parameters, RandomizeMacAddress),
                    RandomizeUtility.RandomByte(parameters, RandomizeMacAddress),
                    RandomizeUtility.RandomByte(parameters, RandomizeMacAddress));
            }
            else
            {
                _macAddress = null;
            }

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasName))
            {
                _name = RandomizeUtility.RandomString(parameters, RandomizeName);
            }
            else
            {
                _name = null;
            }

            // Any integer drawn from the reason range is cast directly, so values that name no
            // declared enum member can appear in test data.
            _reason = (HttpHeaderUtility.InvalidMachineReason)RandomizeUtility.RandomInt(parameters, RandomizeReason);
            _url = RandomizeUtility.RandomString(parameters, RandomizeUrl);
            _counter = RandomizeUtility.RandomUInt(parameters, RandomizeCounter);
        }

        #endregion

        /// <summary>
        /// Add only the parameters for the given 'version'
        /// </summary>
        /// <param name="version"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
           // ReSharper disable once RedundantNameQualifier
           IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to RandomizeUtility with this class's current version and version key, so
            // only parameters for the requested version are returned.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public static string GetKey(string ipAddress, string machineName)
        {
            return (ipAddress ?? string.Empty) + '-' + (machineName ?? string.Empty);
        }

        /// <summary>
        /// Clone another object
        /// </summary>
        /// <param name="copyFrom"></param>
        public InvalidMachineRequest(InvalidMachineRequest copyFrom)
        {
            // Copies each field declared in this class; strings are immutable, so sharing them
            // between copies is harmless. The job's filter uses this to hand out copies instead of
            // live dictionary entries.
            _lastRequestTimestampUtc = copyFrom._lastRequestTimestampUtc;
            _counter = copyFrom._counter;
            _reason = copyFrom._reason;
            _ipAddress = copyFrom._ipAddress;
            _macAddress = copyFrom._macAddress;
            _name = copyFrom._name;
            _url = copyFrom._url;
        }

        public InvalidMachineRequest()
        {
        }

        #region ICloneable Members

        /// <summary>
        /// ICloneable
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Same field copy as the copy constructor, returned as object to satisfy ICloneable.
            return new InvalidMachineRequest(this);
        }

        #endregion

        #region IBinarySerializable Members

        public override void Write(BinaryWriter writer)
        {
            // The base class data is written before the byte-keyed document, and Read consumes
            // them in the same order.
            base.Write(writer);
            JsonObject.WriteByteBson((IJsonWriterByteDictionary)this, writer, true, 4);
        }

        public override void Read(BinaryReader reader)
        {
            // Must mirror Write: base data first, then the byte-keyed dictionary is filled and
            // handed to the Read overload below.
            base.Read(reader);
            JsonObject.ReadByteBson((IJsonReaderByteDictionary)this, reader, true);
        }
        #endregion
        #region IJsonSerializableByteKey
        public void Write(IDictionary<byte, JsonObject> writer)
        {
            // Adds one entry per field under its byte key. The IP address goes last, but any order
            // works because Read looks entries up by key.
            var builder = new JsonSerializationByteBuilder(writer);
            builder.AddEntry(ByteKeyLastRequestTimestampUtc, _lastRequestTimestampUtc);
            builder.AddEntry(ByteKeyCounter, _counter);
            // The enum goes through int to long, and Read converts it back with GetInt and a cast.
            builder.AddEntry(ByteKeyReason, (long)(int)_reason);
            builder.AddEntry(ByteKeyUrl, _url);
            builder.AddEntry(ByteKeyMacAddress, _macAddress);
            builder.AddEntry(ByteKeyName, _name);
            builder.AddEntry(ByteKeyIpAddress, _ipAddress);
        }

        public void Read(IDictionary<byte, JsonObject> reader)
        {
            // Every field is overwritten from the dictionary; the getters are typed to match how
            // Write stored each value.
            var builder = new JsonByteDeserializer(reader);
            _lastRequestTimestampUtc = builder.GetDateTime(ByteKeyLastRequestTimestampUtc);
            _counter = builder.GetUInt(ByteKeyCounter);
            _reason = (HttpHeaderUtility.InvalidMachineReason)builder.GetInt(ByteKeyReason); 
            _url = builder.GetString(ByteKeyUrl);
            _macAddress = builder.GetString(ByteKeyMacAddress);
            _name = builder.GetString(ByteKeyName);
            _ipAddress = builder.GetString(ByteKeyIpAddress);
        }

        #endregion
        #region IMonitorHeaderContentFooterPivoted
        public override string GetMonitorContent(MonitorFormat format)
        {
            // The HtmlWriter class is modified with the entities, and the calls append to its.
            var writer = new HtmlWriter();
            // Key/value table for a single record. Unlike the pivoted row, it also shows the
            // version.
            writer.TableKeyValueRecord("Version", Version);
            writer.TableKeyValueRecord("IP-Address", _ipAddress);
            writer.TableKeyValueRecord("MAC-Address", _macAddress);
            writer.TableKeyValueRecord("Name", _name);
            // The reason is shown as a string of flag names built from its numeric value, not as a
            // raw number.
            writer.TableKeyValueRecord("Reason",
                EnumerationUtility.GetBitFlagsString<HttpHeaderUtility.InvalidMachineReason>((long)(int)_reason, false, true));
            writer.TableKeyValueRecord("Url", _url);
            writer.TableKeyValueRecord("Counter", _counter);
            writer.TableKeyValueRecord("Last-Request-Timestamp-Utc (UTC)", _lastRequestTimestampUtc);
            return writer.ToString();
        }

        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            // Column order here must match the cell order in GetMonitorContentPivoted, since one
            // header is shared by many rows.
            writer.Table().Tr()
                .Th("IP-Address")
                .Th("MAC-Address")
                .Th("Name")
                .Th("Reason")
                .Th("Url")
                .Th("Counter")
                .Th("Last-Request-Timestamp-Utc (UTC)")
                .TrEnd();
            return writer.ToString();
        }

        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            // The HtmlWriter class is modified with the entities, and the calls append to its.
            var writer = new HtmlWriter();
            // One table row per record. A missing MAC address or name is written as a non-breaking
            // space so its cell does not collapse.
            writer.Tr()
                .Td(_ipAddress)
                .Td(_macAddress ?? "&nbsp;")
                .Td(_name ?? "&nbsp;")
                .Td(EnumerationUtility.GetBitFlagsString<HttpHeaderUtility.InvalidMachineReason>((long)(int)_reason, false, true))
                .Td(_url)
                .Td(_counter)
                .Td(_lastRequestTimestampUtc)
                .TrEnd();
            return writer.ToString();
        }

        #endregion

        #region IEquatable<InvalidMachineRequest> Members

        public bool Equals(InvalidMachineRequest other)
        {
            // Compares the base data and every field; MAC address, name and URL use static
            // string.Equals, so two nulls count as equal.
            bool equals = base.Equals(other) && _ipAddress.Equals(other._ipAddress)
                                             && _lastRequestTimestampUtc.Equals(other._lastRequestTimestampUtc)
                                             && string.Equals(_macAddress, other._macAddress)
                                             && string.Equals(_name, other._name)
                                             && _reason.Equals(other._reason)
                                             && _counter.Equals(other._counter)
                                             && string.Equals(_url, other._url);
            return equals;
        }

        #endregion

        #region IKey

        public override int DictionaryCapacity => 13;

        /// <summary>
        /// IKey exposes the same IP-name string the job uses as its dictionary key.
        /// </summary>
        public object Key => StringKey;

        #endregion

        #region MachineRequest Methods

        public void Update(InvalidMachineRequest other)
        {
            // IP and name are not copied because they form the key, which must stay the same for
            // an entry already in the dictionary. Everything else takes the newer request's
            // values.
            _macAddress = other._macAddress;
            _lastRequestTimestampUtc = other._lastRequestTimestampUtc;
            _reason = other._reason;
            _url = other._url;
            // Counts repeats rather than copying the count. A machine that fails three times has a
            // stored counter of 2: zero for the first add, then one per later update.
            _counter++;
        }

        #endregion
    }

    /// <summary>
    /// Singleton job holding invalid-machine records in the base dictionary, with hourly cleanup
    /// and a monitor page named "invalid-machines".
    /// </summary>
    public class InvalidMachineRequestJob : DictionaryJob<string, InvalidMachineRequest>, IMonitorQuery
    {
        #region Constants

        public const string ClassName = "InvalidMachineRequestJob";
        public const byte CurrentFileVersion = 1;
        public const string MonitorNameFixed = "invalid-machines";

        /// <summary>
        /// Passed to the base constructor along with the file version and the cache directory;
        /// Add(InvalidMachineRequest) is the path used when this file is loaded.
        /// </summary>
        private const string CacheFileName = "invalid_machine_request_job_cache.dat.gz";
        private const string MonitorParameterSearchIP = "ip";
        private const string MonitorParameterSearchName = "name";
        private const string MonitorParameterFormatJson = "json";
        private const string MonitorParameterLastDate = "last";

        private const string ParameterMinAgeSecOldToRemove = "InvalidMachineRequestJobMinAgeSecOldToRemove";

        private const string ParameterMinAgeSecOldToRemoveDescription =
            "Specifies the min-#-of-seconds old a 'InvalidMachineRequest' record can be before it will get removed from the 'InvalidMachineRequest' dictionary.";

        private const string ParameterMaxMachines = "InvalidMachineRequestJobMaxEntries";

        private const string ParameterMaxMachinesDescription =
            "Specifies the max # of machines that can be added in the 'InvalidMachineRequest' dictionary.";

        #endregion

        #region Static Members
        /// <summary>
        /// The trailing comment gives the meaning of the three values; the static settings below
        /// start from the default of each limit.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMinAgeSecOldToRemoveLimits =
            new ConfigParameterIntegerLimits(604800, 86400, 30 * 24 * 60 * 60); // 1 week, 1 day, 1 month
        private static readonly ConfigParameterIntegerLimits ParameterMaxMachinesLimits =
            new ConfigParameterIntegerLimits(10000, 100, 1000000);

        /// <summary>
        /// Guards only singleton creation in Init. Dictionary access uses the base class's
        /// _lockDictionary.
        /// </summary>
        private static object _lockInvalidMachine = new object();
        /// <summary>
        /// These statics are overwritten by the OnSetValue handlers registered in AddParameters
        /// whenever a configuration value is set, so they apply to the one instance.
        /// </summary>
        private static int _minAgeSecOldToRemove = ParameterMinAgeSecOldToRemoveLimits.DefaultInt;
        private static int _maxMachines = ParameterMaxMachinesLimits.DefaultInt;

        // ReSharper disable once InconsistentNaming
        private static InvalidMachineRequestJob _instance;

        // ReSharper disable once InconsistentNaming
        public static InvalidMachineRequestJob Instance => _instance;
        #endregion

        #region IMonitorQuery

        public string MonitorName => MonitorNameFixed;

        public string MonitorDescription =>
            "Displays a list of machines that did not pass authentication.<br/>" +
            $@"You can search by machine name via the case-insensitive, regular-expression parameter '{MonitorParameterSearchName}'.<br/>" +
            $@"You can also search by IP address via regular-expression parameter '{MonitorParameterSearchIP}'.<br/>" +
            $@"Use the parameter '{MonitorParameterLastDate}' (fmt=YYYYMMDDHHMI) to show only data changed recently.<br/>" +
            $@"Use the parameter '{MonitorParameterFormatJson}=1' to return the results in a JSON dictionary.";

        /// <summary>
        /// Reused by CleanupOldData to gather keys before removal, saving a new list on each hourly
        /// run.
        /// </summary>
        private readonly List<string> _listKeysToRemove = new List<string>(1001);

        #endregion

        #region Constructor

        /// <summary>
        /// Protected, so instances are created through Init.
        /// </summary>
        protected InvalidMachineRequestJob() : base(CurrentFileVersion, CacheFileName, FileUtility.DirectoryCache, true)
        {
            RunFrequencySec = 3600; // Once per hour
        }

        public static InvalidMachineRequestJob Init()
        {
            // The check and the assignment happen under one lock, so only one instance is ever
            // created and registered with the monitor. Any later call throws
            // SingletonAlreadyInitializedException.
            lock (_lockInvalidMachine)
            {
                if (_instance != null)
                    throw new SingletonAlreadyInitializedException(ClassName);
                _instance = new InvalidMachineRequestJob();
                MonitorQuerySingleton.Instance.Add(_instance);
            }

            return _instance;
        }
        #endregion

        #region Configuration Parameters

        public static void AddParameters(ConfigParameterContainer parameters)
        {
            // Registers both settings. Each handler copies the new integer value into its static
            // field, and that value is read the next time cleanup or the capacity check runs.
            var parameter = new ConfigParameter(ParameterMinAgeSecOldToRemove, ParameterMinAgeSecOldToRemoveDescription,
                ParameterMinAgeSecOldToRemoveLimits);
            parameter.OnSetValue += (sender, e) => { _minAgeSecOldToRemove = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(parameter);
            parameter = new ConfigParameter(ParameterMaxMachines, ParameterMaxMachinesDescription,
                ParameterMaxMachinesLimits);
            parameter.OnSetValue += (sender, e) => { _maxMachines = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(parameter);
        }

        #endregion

        #region MachineRequest Methods

        /// <summary>
        /// Adds the invalid machine request
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="machineName"></param>
        /// <param name="macAddress"></param>
        /// <param name="utcNow">Utc timestamp of request</param>
        /// <param name="url"></param>
        /// <param name="invalidReason"></param>
        /// <param name="throwException"></param>
        /// <returns>the true if added, false if the max InvalidMachine limit would be breached, and throwException=false</returns>
        public bool Add(string ipAddress, string machineName, string macAddress, DateTime utcNow, string url,
            // ReSharper disable once RedundantQualifier
            HttpHeaderUtility.InvalidMachineReason invalidReason, bool throwException)
        {
            // Counter is left at zero; if the key already exists, AddAndVerify merges this request
            // into the stored one.
            var machineRequestNew = new InvalidMachineRequest
            {
                IpAddress = ipAddress,
                MacAddress = macAddress,
                Name = machineName,
                LastRequestTimestampUtc = utcNow,
                Url = url,
                Reason = invalidReason
            };
            return AddAndVerify(machineRequestNew, throwException);
        }

        /// <summary>
        /// Result rules: an existing key is always updated and returns true, even when the
        /// dictionary is full. A new key is stored only while Count is below _maxMachines. For
        /// example, with a maximum of 100 and 100 entries, a new IP-name pair returns false and is
        /// not stored.
        /// </summary>
        public bool AddAndVerify(InvalidMachineRequest requestNew, bool throwException)
        {
            var isAdded = true;
            // The key is computed once, before locking, from the request's IP and name.
            string key = requestNew.StringKey;
            lock (_lockDictionary)
            {
                if (_dictionaryData.TryGetValue(key, out var machineRequest))
                {
                    machineRequest.Update(requestNew);
                }
                else if (Count < _maxMachines)
                {
                    // The caller's object itself becomes the dictionary entry; it is not copied.
                    _dictionaryData[key] = requestNew;
                }
                else
                {
                    // Rejected only because the cap is reached; the request is dropped with no
                    // other record of it.
                    isAdded = false;
                }
            }

            // Runs after the lock is released. The presence flags are computed with IsNullOrEmpty,
            // and isAdded tells the receiving method whether the failure was recorded.
            if (throwException)
                FeederSyntheticLocationJob.ThrowInvalidNodeException(requestNew.Reason, requestNew.IpAddress,
                    requestNew.Name, requestNew.MacAddress, !string.IsNullOrEmpty(requestNew.Name),
                    !string.IsNullOrEmpty(requestNew.MacAddress), null, isAdded);
            return isAdded;
        }

        // Used when a file is loaded
        public override void Add(InvalidMachineRequest machineRequestNew)
        {
            // Non-Throwing
            AddAndVerify(machineRequestNew, false);
        }

        public override bool DoWork()
        {
            // Returns false instead of throwing, so a failed run is logged and reported without
            // escaping the job loop.
            var workResult = true;
            try
            {
                // Old entries are removed before the base work runs, so the base step sees the
                // pruned dictionary.
                CleanupOldData();
                base.DoWork();
            }
            catch (Exception e)
            {
                workResult = false;
                Log?.Exception(e);
            }

            return workResult;
        }

        #endregion
        #region Monitor

        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            // The response defaults to HTML; only "json=1" switches it to a JSON array, and any
            // other value of that parameter is ignored.
            var monitorFormat = MonitorFormat.Html;
            bool isJsonRequest = false;
            var titleSuffix = new StringBuilder();
            DateTime? lastTime = null;
            string ipSearch = null;
            string nameSearch = null;

            // Parse the parameters
            if (parameters != null)
            {
                // Only the exact string "1" counts; "true" or "yes" leaves the response as HTML.
                if (parameters.TryGetValue(MonitorParameterFormatJson, out var isJson))
                {
                    if (string.Equals(isJson, "1"))
                    {
                        isJsonRequest = true;
                        monitorFormat = MonitorFormat.JsonKeyValue;
                    }
                }

                if (parameters.TryGetValue(MonitorParameterLastDate, out var stringLastTime))
                {
                    // A string that does not parse is not added to the title, but the resulting
                    // value is still passed on to the filter.
                    lastTime = stringLastTime.ConvertStringToDateTimeUtc(false);
                    if (lastTime > DateTime.MinValue)
                        AppendTitle(titleSuffix, MonitorParameterLastDate, stringLastTime);
                }

                // Name and IP searches always filter the data; the !isJsonRequest test only
                // decides whether they appear in the HTML title.
                if (parameters.TryGetValue(MonitorParameterSearchName, out nameSearch) && !isJsonRequest)
                    AppendTitle(titleSuffix, MonitorParameterSearchName, nameSearch);

                if (parameters.TryGetValue(MonitorParameterSearchIP, out ipSearch) && !isJsonRequest)
                    AppendTitle(titleSuffix, MonitorParameterSearchIP, ipSearch);
            }

            // The filter returns copies, so sorting and rendering below run without holding the
            // dictionary lock.
            List<InvalidMachineRequest> listRequests = GetFilteredData(lastTime, nameSearch, ipSearch);
            // Sort uses InvalidMachineRequest.CompareTo, giving newest-first order.
            if (1 < listRequests.Count)
            {
                listRequests.Sort();
            }

            // The HTML page shows a count table, a rule, then the pivoted header, rows and footer
            // produced by the monitor singleton.
            if (!isJsonRequest)
            {
                var writer = new HtmlWriter();
                writer.Append(
                        MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat,
                            MonitorQuerySingleton.GetMonitorAnchor(this) + titleSuffix))
                    .Table().TableKeyValueHeader()
                    .TableKeyValueRecord("Count", listRequests.Count)
                    .TableEnd()
                    .Hr()
                    .Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(MonitorFormat.Html, listRequests))
                    .BodyEndHtmlEnd();
                return writer.ToString();
            }

            // The response context is used only on the JSON path; each record becomes its
            // byte-keyed dictionary form inside one JSON array.
            responseContext.SetContentType("application/json", "utf-8");
            var arrayJson = listRequests.Select(machineRequest => JsonObject.ToJsonByteDictionary(machineRequest))
                .ToList();
            var jsonRoot = new JsonObject(arrayJson);
            return jsonRoot.ToString();
        }
        
        #endregion
        #region Local Methods

        private List<InvalidMachineRequest> GetFilteredData(DateTime? lastTime, string nameSearch, string ipSearch)
        {
            // Filter the data based on input search parameters
            var listRequests = new List<InvalidMachineRequest>();
            // With no date given, MinValue lets every timestamp through.
            DateTime last = lastTime.HasValue ? lastTime.Value : DateTime.MinValue;
            // An empty or missing search string means no name filter; otherwise the pattern is
            // compiled case-insensitively through OptimizeRegularExpression.
            Regex nameRegex = !string.IsNullOrEmpty(nameSearch)
                ? nameSearch.OptimizeRegularExpression(RegexOptions.IgnoreCase)
                : null;
            Regex ipRegex = !string.IsNullOrEmpty(ipSearch)
                ? ipSearch.OptimizeRegularExpression(RegexOptions.IgnoreCase)
                : null;
            // The dictionary lock is held for the whole scan, so entries cannot change while they
            // are tested and copied.
            lock (_lockDictionary)
              {
                foreach (InvalidMachineRequest machineRequest in _dictionaryData.Values)
                {
                    // Entries strictly older than the cutoff are skipped; an entry whose timestamp
                    // equals the cutoff is kept.
                    if (last > machineRequest.LastRequestTimestampUtc)
                        continue;
                    // With a name filter active, entries without a name are always excluded,
                    // whatever the pattern.
                    if (null != nameRegex && (!machineRequest.HasName || false == (nameRegex.Match(machineRequest.Name).Success)))
                        continue;
                    if (null != ipRegex && (false == (ipRegex.Match(machineRequest.IpAddress).Success)))
                        continue;
                    // Create a copy for safety
                    listRequests.Add(new InvalidMachineRequest(machineRequest));
                }
            }
            return listRequests;
        }

        private void CleanupOldData()
        {
            // The timer's start time serves as "now", so the cutoff and the logged duration share
            // one clock reading.
            var loggerTimer = new LoggerTimer(Log);
            DateTime utcNow = loggerTimer.UtcStartTime;
            // With the default of 604800 seconds, an entry last seen more than seven days before
            // this run is removed.
            DateTime utcCutoff = utcNow.AddSeconds(-_minAgeSecOldToRemove);
            int cRemove = 0;

            // Cleared before the lock is taken, so keys from an earlier run are never removed a
            // second time.
            _listKeysToRemove.Clear();
            // Keys are collected first and removed afterwards, because removing from a Dictionary
            // while enumerating it throws InvalidOperationException.
            lock (_lockDictionary)
            {
                // If there are any, find all to remove
                if (0 < Count)
                {
                    InvalidMachineRequest machineRequest;
                    foreach (KeyValuePair<string, InvalidMachineRequest> valuePair in _dictionaryData)
                    {
                        machineRequest = valuePair.Value;
                        if (machineRequest.LastRequestTimestampUtc < utcCutoff)
                        {
                            _listKeysToRemove.Add(valuePair.Key);
                        }
                    }
                }

                // The count is read once and reused both as the loop bound and as the value
                // reported to the timer.
                cRemove = _listKeysToRemove.Count;
                if (0 < cRemove)
                {
                    for (var i = 0; i < cRemove; i++)
                    {
                        // The object in the dictionary can be released for GC
                        _dictionaryData.Remove(_listKeysToRemove[i]);
                    }

                    // Set only when something was removed, so the timer reports how many entries
                    // this run deleted.
                    loggerTimer.Counter = cRemove;
                }
            }
            // Stopped after the dictionary lock is released, so timer work does not lengthen the
            // time the lock is held.
            loggerTimer.Stop();
        }

        private void AppendTitle(StringBuilder titleSuffix, string monitorParameter, object value)
        {
            // The first term gets ":" and each later one "|", producing a suffix such as
            // ":name=web|ip=10". Both the name and the value are HTML-encoded before they go into
            // the page title.
            var delimiter = 0 < titleSuffix.Length ? "|" : ":";
            titleSuffix.Append($@"{delimiter}{WebUtility.HtmlEncode(monitorParameter)}={WebUtility.HtmlEncode(value?.ToString())}");
        }
        #endregion
    }

    /// <summary>
    ///  Latest 'machine request' was not authenticated (ie, wasnt found as valid, etc)
    /// This is not a fatal error, but it will get recorded in InvalidMachineRequestJob
    /// </summary>
    public class InvalidMachineRequestException : Exception
    {
        /// <summary>
        /// Tells the handler whether the failure made it into InvalidMachineRequestJob;
        /// AddAndVerify supplies this as its isAdded result.
        /// </summary>
        public bool WasInvalidRequestRecorded { get; set; }
        // ReSharper disable once RedundantQualifier
        public HttpHeaderUtility.InvalidMachineReason InvalidReason { get; set; }

        // ReSharper disable once RedundantQualifier
        public InvalidMachineRequestException(
            HttpHeaderUtility.InvalidMachineReason invalidReason,
            string message = null, bool wasInvalidRequestRecorded = false) : base(message ?? string.Empty)
        {
            // A null message becomes an empty string in the base constructor call; the reason and
            // the recorded flag are stored as given.
            InvalidReason = invalidReason;
            WasInvalidRequestRecorded = wasInvalidRequestRecorded;
        }

        public InvalidMachineRequestException()
        {
        }
    }
}
