/*
 * Holds one pull request's fields (pull kind, machine name, MAC address, a ushort version array,
 * an optional last-test timestamp and a restart flag) and converts them to and from string-keyed
 * JSON, byte-keyed JSON and a binary stream. Each Write has a matching Read that uses the same key
 * constants, and the binary pair handles the base class's data before the byte-keyed body.
 * Randomize builds sample instances whose fields depend on the drawn version and pull kind.
 * Cloning, equality and HTML monitor output also read the same private fields.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    /// <summary>
    /// Its serialized shape comes from two parallel key sets, byte keys for the compact form and
    /// one-letter string keys for the JSON form. When a field is added, it needs both keys, both
    /// Read and Write entries, Equals, the copy constructor and Reset.
    /// </summary>
    public class BgpPullRequestData : BaseVersionedData, ICloneable, IEquatable<BgpPullRequestData>,
        IJsonReaderWriter, IRandomize
    {
        #region Public Constants

        /// <summary>
        /// The numeric values are written as ints and cast back on Read, so renumbering a member
        /// changes how stored data is read. RandomizePullType draws from 0 to 3, which covers all
        /// four members.
        /// </summary>
        public enum PullType
        {
            BgpTests = 0,
            BgpConfiguration = 1,
            BgpPeers = 2,
            BgpClientAsns = 3
        }

        /// <summary>
        /// Randomize checks the version against 1 and 2, so the restart flag appears from version 2
        /// and the version string from version 3.
        /// </summary>
        public const byte CurrentVersionValue = 3;
        public const string ClassName = "BgpPullRequestData";

        public const string RandomizeVersionKey = "BgpPullRequestData.Version";
        public const string RandomizeHasMostRecentBgpTestTimestampKey = "BgpPullRequestData.HasMostRecentBgpTestTimestamp";
        public const string RandomizeIsRaiRestartKey = "BgpPullRequestData.IsRaiRestart";
        public const string RandomizeMACAddressKey = "BgpPullRequestData.MACAddress";
        public const string RandomizeMachineNameKey = "BgpPullRequestData.MachineName";
        public const string RandomizeMostRecentBgpTestTimestampKey = "BgpPullRequestData.MostRecentBgpTestTimestamp";
        public const string RandomizePullTypeKey = "BgpPullRequestData.PullType";
        public const string RandomizeRAIVersionKey = "BgpPullRequestData.RAIVersion";

        #endregion

        #region Private Constants

        /// <summary>
        /// These numbers are the stored keys in the byte-keyed form. If one is changed, data
        /// written earlier is read under a different field.
        /// </summary>
        private const byte ByteKeyRAIVersion = 0;
        private const byte ByteKeyMachineName = 1;
        private const byte ByteKeyMACAddress = 2;
        private const byte ByteKeyPullType = 3;
        private const byte ByteKeyMostRecentBgpTestTimestamp = 4;
        private const byte ByteKeyIsRaiRestart = 5;

        /// <summary>
        /// These letters are the property names in the string-keyed JSON form, so they must stay
        /// stable for the same reason as the byte keys.
        /// </summary>
        private const string JsonKeyMachineName = "N";
        private const string JsonKeyMACAddress = "M";
        private const string JsonKeyPullType = "P";
        private const string JsonKeyMostRecentBgpTestTimestamp = "D";
        private const string JsonKeyIsRaiRestart = "R";
        private const string JsonKeyRAIVersion = "Z";

        #endregion

        #region Public Properties

        public bool IsRaiRestart { get; set; }

        public DateTime? MostRecentBgpTestTimestamp { get; set; }

        public PullType PullTypeValue { get; set; }

        /// <summary>
        /// The setter copies any non-empty array, so later changes to the caller's array don't
        /// reach this object. A null or zero-length array becomes null, so an empty array and no
        /// array count as the same state.
        /// </summary>
        public ushort[] RaiVersion
        {
            get => _raiVersion;
            set
            {
                var length = (value?.Length ?? 0);
                if (0 < length)
                {
                    _raiVersion = new ushort[length];
                    Array.Copy(value, _raiVersion, length);
                }
                else
                {
                    _raiVersion = null;
                }
            }
        }

        /// <summary>
        /// Equals, the monitor and both Write methods use this string view, not the array. The
        /// setter stores the parse result directly, without the copy in RaiVersion.
        /// </summary>
        public string RaiVersionString
        {
            get => BgpMostRecentTestCacheJob.GetRaiVersionString(_raiVersion);
            set => _raiVersion = BgpMostRecentTestCacheJob.ParseRaiVersionString(value);
        }

        #endregion

        #region Machine Identity Properties

        public string MACAddress
        {
            get => _macAddress;
            set
            {
                // Assignments go through ConfigParameter.SetMember with a 255 limit and the
                // randomize key. The copy constructor and Reset write the field directly and skip
                // that call.
                ConfigParameter.SetMember(ref _macAddress, value, 255, RandomizeMACAddressKey);
            }
        }

        public string MachineName
        {
            get => _machineName;

            set
            {
                ConfigParameter.SetMember(ref _machineName, value, 255, RandomizeMachineNameKey);
            }
        }

        #endregion

        #region BaseVersionedData Overridden Properties

        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Write(out JsonObject) uses this as the initial capacity of the string-keyed dictionary
        /// it fills.
        /// </summary>
        public override int DictionaryCapacity => 7;

        #endregion

        #region Public Constructors

        public BgpPullRequestData()
        {
        }

        /// <summary>
        /// Copying RaiVersion through its setter gives the copy its own array, so Clone's result
        /// and the source don't share version data.
        /// </summary>
        public BgpPullRequestData(BgpPullRequestData copyFrom) : base(copyFrom)
        {
            _machineName = copyFrom._machineName;
            _macAddress = copyFrom._macAddress;

            PullTypeValue = copyFrom.PullTypeValue;
            MostRecentBgpTestTimestamp = copyFrom.MostRecentBgpTestTimestamp;
            IsRaiRestart = copyFrom.IsRaiRestart;
            RaiVersion = copyFrom.RaiVersion;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Takes the matching parameter set from RandomizeUtility, passing this class's current
        /// version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters) =>
            RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            return new BgpPullRequestData(this);
        }

        #endregion

        #region Implements IEquatable<BgpPullRequestData>

        /// <summary>
        /// The version arrays are compared through their string form, so two arrays that format to
        /// the same string are equal. Timestamps are compared as nullables, so two nulls are equal
        /// but null and a value are not.
        /// </summary>
        public bool Equals(BgpPullRequestData other)
        {
            return other != null
                   && string.Equals(RaiVersionString, other.RaiVersionString)
                   && string.Equals(_machineName, other._machineName)
                   && string.Equals(_macAddress, other._macAddress)
                   && PullTypeValue.Equals(other.PullTypeValue)
                   && MostRecentBgpTestTimestamp.Equals(other.MostRecentBgpTestTimestamp)
                   && IsRaiRestart.Equals(other.IsRaiRestart);
        }

        #endregion

        #region IJsonReaderWriter Implementation

        /// <summary>
        /// Leaves out the timestamp row when the timestamp is null and the restart row when the
        /// flag is false, so a default request shows four rows. The timestamp uses the round-trip
        /// format without a zone suffix and is labelled UTC.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter();

            html.TableKeyValueRecord("RAI-Version", RaiVersionString)
                .TableKeyValueRecord("Machine-Name", _machineName)
                .TableKeyValueRecord("MAC-Address", _macAddress)
                .TableKeyValueRecord("Pull-Type", PullTypeValue);

            if (MostRecentBgpTestTimestamp != null)
            {
                html.TableKeyValueRecord("Most-Recent-BGP-Test-Timestamp (UTC)",
                    DateTimeUtility.GetString(MostRecentBgpTestTimestamp.Value,
                        DateTimeUtility.Format.RoundTripNoZonePostfix));
            }

            if (IsRaiRestart)
            {
                html.TableKeyValueRecord("Is-RAI-Restart?", true);
            }

            return html.ToString();
        }

        /// <summary>
        /// Opens the table and writes its key/value header, which the rows from GetMonitorContent
        /// then fill.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var html = new HtmlWriter();

            html.Table().TableKeyValueHeader();

            return html.ToString();
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is drawn first because the later field choices depend on it. The default
            // parameter is the current version, 3.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var version = Version;

            MACAddress = RandomizeUtility.RandomString(parameters, RandomizeMACAddress);
            MachineName = RandomizeUtility.RandomString(parameters, RandomizeMachineName);
            PullTypeValue = (PullType) RandomizeUtility.RandomByte(parameters, RandomizePullType);
            // These fields are cleared before the optional ones are drawn, so a field whose pull
            // kind or version doesn't apply keeps its default.
            MostRecentBgpTestTimestamp = null;
            IsRaiRestart = false;
            _raiVersion = null;

            // The version string is drawn only when the version is 3 or higher. A version 2 object
            // keeps a null array.
            if (2 < version)
            {
                RaiVersionString = RandomizeUtility.RandomString(parameters, RandomizeRAIVersion);
            }

            // Only two pull kinds add a field. BgpTests may get a timestamp and BgpConfiguration
            // may get a restart flag from version 2. BgpPeers and BgpClientAsns keep only the
            // common fields.
            switch (PullTypeValue)
            {
                case PullType.BgpTests:
                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasMostRecentBgpTestTimestamp))
                    {
                        MostRecentBgpTestTimestamp =
                            RandomizeUtility.RandomDateTime(parameters, RandomizeMostRecentBgpTestTimestamp);
                    }

                    break;

                case PullType.BgpConfiguration:
                    if (1 < version)
                    {
                        IsRaiRestart = RandomizeUtility.RandomBoolean(parameters, RandomizeIsRaiRestart);
                    }

                    break;
            }
        }

        /// <summary>
        /// Version is not part of this body. In the binary path, base.Read has already set it
        /// before this runs.
        /// </summary>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            var deserializer = new JsonByteDeserializer(reader);

            RaiVersionString = deserializer.GetString(ByteKeyRAIVersion);
            MachineName = deserializer.GetString(ByteKeyMachineName);
            MACAddress = deserializer.GetString(ByteKeyMACAddress);
            // An int that matches no member is still cast without a check, so the property can
            // hold a value outside the four names.
            PullTypeValue = (PullType) deserializer.GetInt(ByteKeyPullType);
            MostRecentBgpTestTimestamp = deserializer.GetDateTimeNullable(ByteKeyMostRecentBgpTestTimestamp);
            IsRaiRestart = deserializer.GetBool(ByteKeyIsRaiRestart);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var deserializer = new JsonDeserializer(reader);

            RaiVersionString = deserializer.GetString(JsonKeyRAIVersion);
            MachineName = deserializer.GetString(JsonKeyMachineName);
            MACAddress = deserializer.GetString(JsonKeyMACAddress);
            PullTypeValue = (PullType) deserializer.GetInt(JsonKeyPullType);
            MostRecentBgpTestTimestamp = deserializer.GetDateTimeNullable(JsonKeyMostRecentBgpTestTimestamp);
            IsRaiRestart = deserializer.GetBool(JsonKeyIsRaiRestart);
        }

        /// <summary>
        /// Must mirror Write(BinaryWriter): the base class's data comes first, then the byte-keyed
        /// body. Reversing either side would make the two sides read and write in a different
        /// order.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            JsonObject.ReadByteBson(this, reader, true);
        }


        /// <summary>
        /// Checks for a string-keyed dictionary first, then a byte-keyed one. Any other JsonObject
        /// throws ArgumentException and leaves the fields unchanged.
        /// </summary>
        public void Read(JsonObject reader)
        {
            if (reader.IsDictionary)
            {
                Read(reader.DictionaryObject);
            }
            else if (reader.IsByteDictionary)
            {
                Read(reader.ByteDictionaryObject);
            }
            else
            {
                throw new ArgumentException("Invalid JSON object");
            }
        }

        /// <summary>
        /// Produces the string-keyed JSON form, so the text uses the one-letter keys, not the
        /// property names.
        /// </summary>
        public override string ToString()
        {
            var order = new Dictionary<string, JsonObject>();
            Write(order);
            var json = new JsonObject(order);
            return json.ToString();
        }

        public void Write(IDictionary<byte, JsonObject> writer)
        {
            var serialization = new JsonSerializationByteBuilder(writer);
            // Entries are added by key, not position, so MAC address coming before machine name
            // here doesn't need to match the order in Read. A missing timestamp is written as a
            // null entry.
            serialization.AddEntry(ByteKeyRAIVersion, RaiVersionString)
                .AddEntry(ByteKeyMACAddress, _macAddress)
                .AddEntry(ByteKeyMachineName, _machineName)
                .AddEntry(ByteKeyPullType, (int) PullTypeValue)
                .AddEntry(ByteKeyMostRecentBgpTestTimestamp,
                    MostRecentBgpTestTimestamp != null
                        ? DateTimeUtility.GetString(MostRecentBgpTestTimestamp.Value,
                            DateTimeUtility.Format.IsoCompactZoned)
                        : null)
                .AddEntry(ByteKeyIsRaiRestart, IsRaiRestart);
        }

        /// <summary>
        /// Writes the same six fields as the byte-keyed Write, but under string keys. Version is
        /// not written here.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var serialization = new JsonSerializationBuilder(writer);
            serialization.AddEntry(JsonKeyRAIVersion, RaiVersionString)
                .AddEntry(JsonKeyMachineName, _machineName)
                .AddEntry(JsonKeyMACAddress, _macAddress)
                .AddEntry(JsonKeyPullType, (int) PullTypeValue)
                .AddEntry(JsonKeyMostRecentBgpTestTimestamp,
                    MostRecentBgpTestTimestamp != null
                        ? DateTimeUtility.GetString(MostRecentBgpTestTimestamp.Value,
                            DateTimeUtility.Format.IsoCompactZoned)
                        : null)
                .AddEntry(JsonKeyIsRaiRestart, IsRaiRestart);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // Writes the byte-keyed body after the base class's data, which Read(BinaryReader)
            // expects in that order.
            JsonObject.WriteByteBson(this, writer, true, 4);
        }

        public void Write(out JsonObject writer)
        {
            var order = new Dictionary<string, JsonObject>(DictionaryCapacity);
            Write(order);
            writer = new JsonObject(order);
        }

        /// <summary>
        /// Returns the object to the starting point writiable state.
        /// </summary>
        public void Reset()
        {
            // Reset goes back to the current version and the BgpTests pull kind, the defaults a
            // new instance would be written with.
            Version = CurrentVersionValue;
            IsRaiRestart = false;
            _macAddress = null;
            _machineName = null;
            // Reset clears the timestamp to null, so Write emits no value and the monitor shows
            // no timestamp row.
            MostRecentBgpTestTimestamp = null;
            PullTypeValue = PullType.BgpTests;
            _raiVersion = null;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// A null array means no version, which both the RaiVersion setter and Reset rely on.
        /// </summary>
        private ushort[] _raiVersion;
        private string _machineName;
        private string _macAddress;

        #endregion
        
        #region Private Randomize Parameters

        /// <summary>
        /// The default is the current version, so without overrides Randomize produces version 3
        /// objects, which include the version string.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion =
                new(RandomizeVersionKey, CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeHasMostRecentBgpTestTimestamp =
                new BooleanRandomizeParameter(RandomizeHasMostRecentBgpTestTimestampKey, 50);

        private static readonly RandomizeParameter RandomizeIsRaiRestart =
                new BooleanRandomizeParameter(RandomizeIsRaiRestartKey, 20);

        private static readonly RandomizeParameter RandomizeMachineName =
                new EnglishStringRandomizeParameter(RandomizeMachineNameKey, 8, 16);

        private static readonly RandomizeParameter RandomizeMACAddress =
                new EnglishStringRandomizeParameter(RandomizeMACAddressKey,
                    RandomizeStringCase.Upper, 12);

        /// <summary>
        /// Gives the bounds 1 and 100 to RandomizeUtility.RandomDateTime. The value is drawn only
        /// for BgpTests requests that pass the 50-weighted boolean.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMostRecentBgpTestTimestamp =
                new(RandomizeMostRecentBgpTestTimestampKey, 1, 100);

        private static readonly RandomizeParameter RandomizePullType =
                new RandomizeParameter(RandomizePullTypeKey, 0, 3);

        /// <summary>
        /// RaiVersionString parses a value from this fixed pool, so sample versions only come from
        /// these five entries.
        /// </summary>
        private static readonly RandomizeParameter RandomizeRAIVersion =
                new(RandomizeRAIVersionKey, new[]
                    {"1.0.0.0", "1.1.0.0", "1.2.3.0", "1.3.4.5", string.Empty});

        #endregion

    }
}
