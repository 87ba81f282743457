/*
 * Holds one BGP push request, which carries either a set of tests with their peer addresses and
 * optional batch split, or a set of peer statuses, depending on PushTypeValue. The same fields are
 * serialized under two key schemes: single-letter string keys for JSON and single-byte keys for
 * the byte dictionary and binary BSON form. Every Read and Write first handles the shared scalars
 * including PushTypeValue, then handles only the lists of the selected branch, so the push type
 * must be known before lists are touched. Randomize builds test instances whose fields depend on
 * the drawn version, Reset returns an instance to defaults for reuse, and IsHandledByBatch assigns
 * a test to a batch when the test id modulo BatchCounter equals BatchIndex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp {
    /// <summary>
    ///     This class represents a single Bgp test batch group
    /// </summary>
    public class BgpPushRequestData : BaseVersionedData, ICloneable, IEquatable<BgpPushRequestData>, IJsonReaderWriter, IJsonReaderWriterDictionary, IJsonReaderWriterByteDictionary, IRandomize {
        /// <summary>
        /// Randomize gates fields on this version: versions up to 3 force BgpTests, flags need more
        /// than 1, the RAI version needs more than 2, and batches need more than 4.
        /// </summary>
        public const byte CurrentVersionValue = 5;
        public const string ClassName = "BgpPushRequestData";

        public const string RandomizeVersionKey = ClassName + ".Version";

        // BatchCounter and BatchIndex, if missing are zero and therefore there are no batches
        public const string RandomizeBatchCounterKey = ClassName + ".BatchCounter";

        public const string RandomizeBatchIndexKey = ClassName + ".BatchIndex";

        public const string RandomizeCountPeersKey = ClassName + ".CountPeers";
        public const string RandomizeCountPrivatePeerStatusesKey = ClassName + ".CountPrivatePeerStatuses";

        public const string RandomizeCountTestsKey = ClassName + ".CountTests";
        public const string RandomizeFlagsKey = ClassName + ".BgpFlags";
        public const string RandomizeMACAddressKey = ClassName + ".MACAddress";
        public const string RandomizeMachineNameKey = ClassName + ".MachineName";
        public const string RandomizePushStatusKey = ClassName + ".PushStatus";
        public const string RandomizePushTypeKey = ClassName + ".PushType";
        public const string RandomizeRAIVersionKey = ClassName + ".RAIVersion";
        public const string RandomizeScheduleWindowMinuteKey = ClassName + ".ScheduleWindowMinute";
        /// <summary>
        /// The only listed choice is CurrentVersionValue, and GetVersionParameters passes this key
        /// to RandomizeUtility when building parameters for another version.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] {CurrentVersionValue});

        /// <summary>
        /// Randomize treats a drawn 0 or 1 as no batching and stores 0, so only 2 to 5 produce
        /// batches.
        /// </summary>
        private static readonly RandomizeParameter RandomizeBatchCounter =
            // 0-5
            new RandomizeParameter(RandomizeBatchCounterKey, 0, 5);
        /// <summary>
        /// Randomize clamps the drawn index to BatchCounter - 1, for example counter 3 with a drawn
        /// 4 gives index 2, which keeps HasBatches true.
        /// </summary>
        private static readonly RandomizeParameter RandomizeBatchIndex =
            // 0-4
            new RandomizeParameter(RandomizeBatchIndexKey, 0, 4);

        /// <summary>
        /// Randomize draws both the peer address count and the peer status count from this range.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountPeers =
            // 1 or more is required
            new RandomizeParameter(RandomizeCountPeersKey, 1, 5);

        private static readonly RandomizeParameter RandomizeCountPrivatePeerStatuses =
            new RandomizeParameter(RandomizeCountPrivatePeerStatusesKey, 1, 5);

        /// <summary>
        /// The lower bound of zero lets a randomized tests request carry an empty test list.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountTests =
            new RandomizeParameter(RandomizeCountTestsKey, 0, 20);

        private static readonly RandomizeParameter RandomizeFlags =
            // 0-3
            new RandomizeParameter(RandomizeFlagsKey, 0, 3);

        private static readonly RandomizeParameter
            RandomizeMachineName = new EnglishStringRandomizeParameter(RandomizeMachineNameKey, 8, 16);

        /// <summary>
        /// Produces a 12 character uppercase string, which the MACAddress setter then stores with
        /// its own uppercase option.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMACAddress = new EnglishStringRandomizeParameter(RandomizeMACAddressKey, RandomizeStringCase.Uppercase, 12);

        private static readonly RandomizeParameter RandomizePushStatus =
            // 0-1
            new RandomizeParameter(RandomizePushStatusKey, new long[] {0, 1});

        /// <summary>
        /// The range spans the two PushType values, so the drawn byte casts to a defined member.
        /// </summary>
        private static readonly RandomizeParameter RandomizePushType =
            // 0-1
            new RandomizeParameter(RandomizePushTypeKey, (byte) PushType.BgpTests, (byte) PushType.BgpPeerStatuses);

        /// <summary>
        /// Each choice is parsed by the RaiVersionString setter into the ushort array.
        /// </summary>
        private static readonly RandomizeParameter RandomizeRAIVersion = new RandomizeParameter(RandomizeRAIVersionKey, new string[] {"1.0.0.0", "1.1.0.0", "1.2.3.0", "1.3.4.5", string.Empty});

        private static readonly RandomizeParameter RandomizeScheduleWindowMinute = new RandomizeParameter(RandomizeScheduleWindowMinuteKey, 1, 100);

        #region Json byte Keys
        /// <summary>
        /// These byte keys identify fields in the byte dictionary and binary form, so a changed
        /// value would stop data written earlier from being read into the same field.
        /// </summary>
        private const byte ByteKeyRAIVersion = 0x00;
        private const byte ByteKeyMachineName = 0x01;
        private const byte ByteKeyMACAddress = 0x02;
        private const byte ByteKeyScheduleWindowMinute = 0x03;
        private const byte ByteKeyPushStatus = 0x04;
        private const byte ByteKeyPeers = 0x05;
        private const byte ByteKeyTests = 0x06;
        private const byte ByteKeyFlags = 0x07;
        private const byte ByteKeyPushType = 0x08;
        private const byte ByteKeyPeerStatuses = 0x09;
        private const byte ByteKeyBatchCounter = 0x0A;
        private const byte ByteKeyBatchIndex = 0x0B;
        #endregion

        #region Json Keys
        /// <summary>
        /// String keys for the dictionary form, which ToString and Write(out JsonObject) also use.
        /// </summary>
        private const string JsonKeyBatchCounter = "B";
        private const string JsonKeyBatchIndex = "C";
        private const string JsonKeyFlags = "I";
        private const string JsonKeyMachineName = "N";
        private const string JsonKeyMACAddress = "M";
        private const string JsonKeyScheduleWindowMinute = "S";
        private const string JsonKeyPushStatus = "U";
        private const string JsonKeyPushType = "Q";
        private const string JsonKeyPeers = "P";
        private const string JsonKeyPeerStatuses = "R";
        private const string JsonKeyRAIVersion = "Z";
        private const string JsonKeyTests = "F";
        #endregion

        #region SetValidScheduleWindowRangeMinutes

        private static readonly HashSet<int> SetValidScheduleWindowRangeMinutes = new HashSet<int> {
            0,
            4,
            14
        };

        #endregion
        /// <summary>
        /// Backing array for RaiVersion, always assigned through CopyRaiVersion or
        /// ParseRaiVersionString, except for the null assignments in Randomize and Reset.
        /// </summary>
        private ushort[] _raiVersion;
        /// <summary>
        /// Set through ScheduleWindowMinute so it is truncated to the minute, while the copy
        /// constructor copies it as is and Reset assigns DateTime.MinValue directly.
        /// </summary>
        private DateTime _scheduleWindowMinute;
        private string _machineName;
        private string _macAddress;
        // if there are multiple batches, then the index/ordinal 0-counter based is used to distribute tests among the peers
        public byte BatchCounter { get; set; }

        // if there are multiple batches, then this is the index/ordinal 0-counter based of the batch  
        public byte BatchIndex { get; set; }

        /// <summary>
        ///     Global list of peers though test results can have a partial subset of these peers
        /// </summary>
        public List<IPAddressStruct> ListPeers { get; set; }

        /// <summary>
        /// Converts ListPeers to strings on every get, and the setter replaces ListPeers;
        /// serialization writes and reads peers only through this string form.
        /// </summary>
        public List<string> ListPeerStrings {
            get => IPAddressStruct.ConvertToListString(ListPeers);
            set => ListPeers = IPAddressStruct.ConvertFromListString(value);
        }

        /// <summary>
        ///     Peer status id data, this data structure omits test data because the test data and the peer statuses data are never
        ///     the same
        /// </summary>
        public List<BgpPushPeerStatusData> ListPeerStatuses { get; set; }

        /// <summary>
        ///     An optional list of tests
        /// </summary>
        public List<BgpPushTestData> ListTests { get; set; }

        /// <summary>
        /// Each count returns 0 when its list is null, so callers need no null check.
        /// </summary>
        public int CountPeers => ListPeers?.Count ?? 0;

        public int CountPrivatePeerStatuses => ListPeerStatuses?.Count ?? 0;

        public int CountTests => ListTests?.Count ?? 0;

        public BgpPushRequestFlags Flags { get; set; }

        /// <summary>
        /// Requires more than one batch and an index inside range, for example counter 3 and index
        /// 2 is true, while counter 1 and index 0, or counter 3 and index 3, are false.
        /// </summary>
        public bool HasBatches => BatchIndex < BatchCounter && BatchCounter > 1;

        /// <summary>
        /// Bit test on Flags, so it stays true whatever other flags are also set.
        /// </summary>
        public bool IsIPv6 => (Flags & BgpPushRequestFlags.IPv6) > 0;

        public bool IsPushTypePeerStatuses => PushTypeValue == PushType.BgpPeerStatuses;

        public bool IsRISLive => (Flags & BgpPushRequestFlags.RISLive) > 0;

        public string MACAddress {
            get => _macAddress;
            // Stored through ConfigParameter.SetMember with a 255 limit and the UpperCase option;
            // the copy constructor and Equals use the backing field that results.
            set => ConfigParameter.SetMember(ref _macAddress, value, 255, RandomizeMACAddressKey, ConfigParameter.SetMemberOptions.UpperCase);
        }

        public string MachineName {
            get => _machineName;
            set => ConfigParameter.SetMember(ref _machineName, value, 255, RandomizeMachineNameKey, ConfigParameter.SetMemberOptions.UpperCase);
        }

        public AvailableBgpPushStatus PushStatus { get; set; }

        public PushType PushTypeValue { get; set; }

        // this parameter can be null in release terminology, which means all versions are permitted
        public ushort[] RaiVersion {
            get => _raiVersion;
            // Copies the incoming array through CopyRaiVersion, and the copy constructor relies on
            // this setter for the array.
            set => _raiVersion = BgpMostRecentTestCacheJob.CopyRaiVersion(value);
        }

        // this parameter can be null in release terminology, which means all versions are permitted
        public string RaiVersionString {
            get => BgpMostRecentTestCacheJob.GetRaiVersionString(_raiVersion);
            // Parses the text into the backing array; Equals compares this string form, so two
            // separate arrays with the same parts compare equal.
            set => _raiVersion = BgpMostRecentTestCacheJob.ParseRaiVersionString(value);
        }

        public DateTime ScheduleWindowMinute {
            get => _scheduleWindowMinute;
            // Every value assigned here passes through TruncateToMinute before storage.
            set => _scheduleWindowMinute = value.TruncateToMinute();
        }

        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        ///     This is approximately the number of fields that will be written during serialization
        /// </summary>
        public override int DictionaryCapacity => 7;

        /// <summary>
        /// Leaves the lists and the RAI version null and the other members at their defaults.
        /// </summary>
        public BgpPushRequestData() {
        }

        /// <summary>
        /// Scalars and strings are copied field by field, bypassing the SetMember setters, while
        /// RaiVersion goes through its copying setter.
        /// </summary>
        public BgpPushRequestData(BgpPushRequestData copyFrom) : base(copyFrom) {
            BatchCounter = copyFrom.BatchCounter;
            BatchIndex = copyFrom.BatchIndex;
            _machineName = copyFrom._machineName;
            _macAddress = copyFrom._macAddress;
            Flags = copyFrom.Flags;
            PushTypeValue = copyFrom.PushTypeValue;
            _scheduleWindowMinute = copyFrom._scheduleWindowMinute;
            PushStatus = copyFrom.PushStatus;
            RaiVersion = copyFrom.RaiVersion;
            // Each list is rebuilt as a new list holding the source's elements, so adding or
            // removing on the copy does not change the source; a null list stays null.
            if (copyFrom.ListPeers != null) ListPeers = new List<IPAddressStruct>(copyFrom.ListPeers);
            if (copyFrom.ListTests != null) ListTests = new List<BgpPushTestData>(copyFrom.ListTests);
            if (copyFrom.ListPeerStatuses != null) ListPeerStatuses = new List<BgpPushPeerStatusData>(copyFrom.ListPeerStatuses);
        }

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) => RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);

        /// <summary>
        /// Returns a copy built by the copy constructor, so it inherits its list and array copying.
        /// </summary>
        public object Clone() => new BgpPushRequestData(this);

        /// <summary>
        /// Compares every field of this class but not the base Version; lists go through
        /// ObjectUtility.Equals.
        /// </summary>
        public bool Equals(BgpPushRequestData other) {
            bool isEqual = (BatchCounter == other.BatchCounter) && (BatchIndex == other.BatchIndex) &&
                           string.Equals(RaiVersionString, other.RaiVersionString) && string.Equals(_machineName, other._machineName) && string.Equals(_macAddress, other._macAddress) &&
                           Flags.Equals(other.Flags) && PushTypeValue.Equals(other.PushTypeValue) &&
                           // compare member variables directly because we don't need to convert up down to ushort[] and back to a string
                           _scheduleWindowMinute.Equals(other._scheduleWindowMinute) && PushStatus.Equals(other.PushStatus) &&
                           ObjectUtility.Equals(ListPeers, other.ListPeers) && ObjectUtility.Equals(ListTests, other.ListTests) && ObjectUtility.Equals(ListPeerStatuses, other.ListPeerStatuses);
            return isEqual;
        }

        /// <summary>
        /// Builds an HTML key/value table; format is only forwarded to the renderers of the test
        /// and peer status lists.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format) {
            HtmlWriter writer = new HtmlWriter();
            writer.TableKeyValueRecord("RAI-Version", RaiVersionString).TableKeyValueRecord("Machine-Name", _machineName).TableKeyValueRecord("MAC-Address", _macAddress).TableKeyValueRecord("Flags", EnumerationUtility.GetBitFlagsString<BgpPushRequestFlags>((long) Flags, false, true))
                  .TableKeyValueRecord("Schedule-Window-Minute (UTC)", _scheduleWindowMinute.GetString(DateTimeUtility.Format.Universal)).TableKeyValueRecord("Push-Status", PushStatus)
                  .TableKeyValueRecord("Push-Type", PushTypeValue);
            // The batch row appears only when HasBatches is true, so a counter of 0 or 1 shows
            // nothing.
            if (HasBatches) writer.TableKeyValueRecord("Batch-Index/Counter", $"{BatchIndex}/{BatchCounter}");

            // Shows only the lists of the active push type, and an empty or null list produces no
            // row.
            if (IsPushTypePeerStatuses) {
                var peerStatuses = CountPrivatePeerStatuses;
                if (peerStatuses > 0) writer.TableKeyValueRecord($"Peer Statuses ({peerStatuses})", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, ListPeerStatuses));
            } else {
                var peers = CountPeers;
                if (peers > 0) writer.TableKeyValueRecord($"Peers ({peers})", string.Join("<br/>\n", ListPeers));

                var tests = CountTests;
                if (tests > 0) writer.TableKeyValueRecord($"Tests ({tests})", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, ListTests));
            }

            return writer.ToString();
        }

        /// <summary>
        /// The version is drawn first because it decides which other fields are drawn, and every
        /// field that is not drawn keeps the default set below.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            Version = parameters.RandomByte(RandomizeVersion);
            var currentVersion = Version;
            MACAddress = parameters.RandomString(RandomizeMACAddress);
            MachineName = parameters.RandomString(RandomizeMachineName);
            ScheduleWindowMinute = parameters.RandomDateTime(RandomizeScheduleWindowMinute);
            PushStatus = (AvailableBgpPushStatus) parameters.RandomByte(RandomizePushStatus);
            // statuses are introduced in version 4, which does not include any tests
            PushTypeValue = currentVersion <= 3 ? PushType.BgpTests : (PushType) parameters.RandomByte(RandomizePushType);

            // Clearing these first means an older version, or the peer status branch, leaves
            // batches, flags, the RAI version and the unused lists at defaults.
            BatchCounter = 0;
            BatchIndex = 0;
            Flags = BgpPushRequestFlags.None;
            _raiVersion = null;
            ListPeers = null;
            ListPeerStatuses = null;
            ListTests = null;

            // The peer status branch fills only ListPeerStatuses, leaving ListPeers and ListTests
            // null just as Write would omit them.
            if (IsPushTypePeerStatuses) {
                List<BgpPushPeerStatusData> peerStatuses = null;
                RandomizeUtility.RandomizeList(ref peerStatuses, parameters, parameters.RandomInt(RandomizeCountPeers), true);
                ListPeerStatuses = peerStatuses;
            } else {
                List<BgpPushTestData> tests = null;
                RandomizeUtility.RandomizeList(ref tests, parameters, parameters.RandomInt(RandomizeCountTests), true);
                ListTests = tests;

                // Peer count is drawn from 1 to 5, so a randomized tests request always has at
                // least one peer address.
                var peerCount = parameters.RandomByte(RandomizeCountPeers);
                ListPeers = new List<IPAddressStruct>();
                for (var i = 0; i < peerCount; i++) ListPeers.Add(RandomizeUtility.RandomIPAddressStruct(false));

                // Batching is drawn only for version 5 and later, for example a drawn counter of 1
                // is reset to 0 and BatchIndex stays 0.
                if (currentVersion > 4) {
                    BatchCounter = parameters.RandomByte(RandomizeBatchCounter);
                    if (BatchCounter > 1) BatchIndex = Math.Min((byte) (BatchCounter - 1), parameters.RandomByte(RandomizeBatchIndex));
                    else BatchCounter = 0;
                }
            }

            // Flags are drawn from version 2 and the RAI version from version 3, so a version 1
            // instance keeps None and a null RAI version.
            if (currentVersion > 1) {
                Flags = (BgpPushRequestFlags) parameters.RandomByte(RandomizeFlags);
                if (currentVersion > 2) {
                    RaiVersionString = parameters.RandomString(RandomizeRAIVersion);
                }
            }
        }

        /// <summary>
        /// Strings go through the property setters so they are normalized as on assignment, and
        /// PushTypeValue is read before the branch that depends on it.
        /// </summary>
        public void Read(IDictionary<byte, JsonObject> reader) {
            JsonByteDeserializer deserializer = new JsonByteDeserializer(reader);
            RaiVersionString = deserializer.GetString(ByteKeyRAIVersion);
            MachineName = deserializer.GetString(ByteKeyMachineName);
            MACAddress = deserializer.GetString(ByteKeyMACAddress);
            Flags = (BgpPushRequestFlags) deserializer.GetByte(ByteKeyFlags);
            ScheduleWindowMinute = deserializer.GetDateTime(ByteKeyScheduleWindowMinute);
            PushStatus = (AvailableBgpPushStatus) deserializer.GetByte(ByteKeyPushStatus);
            PushTypeValue = (PushType) deserializer.GetByte(ByteKeyPushType);

            // Lists are nulled first so the branch not selected by the push type does not keep
            // values from earlier use of this instance.
            ListPeers = null;
            ListPeerStatuses = null;
            ListTests = null;
            if (IsPushTypePeerStatuses) {
                deserializer.GetListWithObjects(ByteKeyPeerStatuses, out List<BgpPushPeerStatusData> entryArray, null, null, true);
                ListPeerStatuses = entryArray;
            } else {
                deserializer.GetListWithObjects(ByteKeyTests, out List<BgpPushTestData> entryArray, null, null, true);
                ListTests = entryArray;

                // Peers arrive as strings and are converted to addresses by the ListPeerStrings
                // setter.
                deserializer.GetStringList(ByteKeyPeers, out List<string> stringArray, null, null, true);
                ListPeerStrings = stringArray;

                // Write omits both batch keys when HasBatches is false, so this read must cope
                // with their absence.
                BatchCounter = deserializer.GetByte(ByteKeyBatchCounter);
                BatchIndex = deserializer.GetByte(ByteKeyBatchIndex);
            }
        }

        /// <summary>
        /// Mirrors the byte-keyed read with the string keys, so both forms restore the same fields
        /// and branches.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader) {
            JsonDeserializer deserializer = new JsonDeserializer(reader);
            RaiVersionString = deserializer.GetString(JsonKeyRAIVersion);
            MACAddress = deserializer.GetString(JsonKeyMACAddress);
            MachineName = deserializer.GetString(JsonKeyMachineName);
            Flags = (BgpPushRequestFlags) deserializer.GetByte(JsonKeyFlags);
            ScheduleWindowMinute = deserializer.GetDateTime(JsonKeyScheduleWindowMinute);
            PushStatus = (AvailableBgpPushStatus) deserializer.GetByte(JsonKeyPushStatus);
            PushTypeValue = (PushType) deserializer.GetByte(JsonKeyPushType);

            ListPeers = null;
            ListPeerStatuses = null;
            ListTests = null;
            if (IsPushTypePeerStatuses) {
                deserializer.GetListWithObjects(JsonKeyPeerStatuses, out List<BgpPushPeerStatusData> entryArray, null, null, true);
                ListPeerStatuses = entryArray;
            } else {
                deserializer.GetListWithObjects(JsonKeyTests, out List<BgpPushTestData> entryArray, null, null, true);
                ListTests = entryArray;

                deserializer.GetStringList(JsonKeyPeers, out List<string> stringArray, null, null, true);
                ListPeerStrings = stringArray;

                BatchCounter = deserializer.GetByte(JsonKeyBatchCounter);
                BatchIndex = deserializer.GetByte(JsonKeyBatchIndex);
            }
        }

        /// <summary>
        /// Reads the base data first and then the byte-keyed BSON, matching the order used by
        /// Write(BinaryWriter).
        /// </summary>
        public override void Read(BinaryReader reader) {
            base.Read(reader);
            JsonObject.ReadByteBson((IJsonReaderByteDictionary) this, reader, true);
        }

        /// <summary>
        /// Chooses the string-keyed or byte-keyed read from the shape of the JSON object, and
        /// throws ArgumentException for any other shape.
        /// </summary>
        public void Read(JsonObject reader) {
            if (reader.IsDictionary) Read(reader.DictionaryObject);
            else if (reader.IsByteDictionary) Read(reader.ByteDictionaryObject);
            else throw new ArgumentException("Invalid JSON object");
        }

        /// <summary>
        /// Uses the string-keyed form, so the text shows the single-letter keys.
        /// </summary>
        public override string ToString() {
            Dictionary<string, JsonObject> full = new Dictionary<string, JsonObject>();
            Write(full);
            JsonObject json = new JsonObject(full);
            return json.ToString();
        }

        /// <summary>
        /// The schedule minute is written as a string in the JsonSerialization format, and only the
        /// lists of the active push type are added.
        /// </summary>
        public void Write(IDictionary<byte, JsonObject> writer) {
            JsonSerializationByteBuilder serializer = new JsonSerializationByteBuilder(writer);
            serializer.AddEntry(ByteKeyRAIVersion, RaiVersionString)
                      .AddEntry(ByteKeyMachineName, _machineName)
                      .AddEntry(ByteKeyMACAddress, _macAddress)
                      .AddEntry(ByteKeyFlags, (byte) Flags)
                      .AddEntry(ByteKeyScheduleWindowMinute, _scheduleWindowMinute.GetString(DateTimeUtility.Format.JsonSerialization))
                      .AddEntry(ByteKeyPushStatus, (byte) PushStatus)
                      .AddEntry(ByteKeyPushType, (byte) PushTypeValue);
            if (IsPushTypePeerStatuses) {
                serializer.AddEntry(ByteKeyPeerStatuses, ListPeerStatuses);
            } else {
                // Peers are written as strings through ListPeerStrings, matching how both Read
                // methods restore them.
                serializer.AddEntry(ByteKeyPeers, ListPeerStrings)
                          .AddEntry(ByteKeyTests, ListTests);
                // Batch values are written only when HasBatches is true, so a counter of 1 or an
                // index at or beyond the counter is not written at all.
                if (HasBatches) {
                    serializer.AddEntry(ByteKeyBatchCounter, BatchCounter)
                              .AddEntry(ByteKeyBatchIndex, BatchIndex);
                }
            }
        }

        /// <summary>
        /// Must stay in step with the byte-keyed Write and with both Read methods, since each
        /// branch and condition is repeated in all four.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer) {
            JsonSerializationBuilder serializer = new JsonSerializationBuilder(writer);
            serializer.AddEntry(JsonKeyRAIVersion, RaiVersionString)
                      .AddEntry(JsonKeyMachineName, _machineName)
                      .AddEntry(JsonKeyMACAddress, _macAddress)
                      .AddEntry(JsonKeyFlags, (byte) Flags)
                      .AddEntry(JsonKeyScheduleWindowMinute, _scheduleWindowMinute.GetString(DateTimeUtility.Format.JsonSerialization))
                      .AddEntry(JsonKeyPushStatus, (byte) PushStatus)
                      .AddEntry(JsonKeyPushType, (byte) PushTypeValue);
            if (IsPushTypePeerStatuses) {
                serializer.AddEntry(JsonKeyPeerStatuses, ListPeerStatuses);
            } else {
                serializer.AddEntry(JsonKeyPeers, ListPeerStrings).AddEntry(JsonKeyTests, ListTests);
                if (HasBatches) {
                    serializer.AddEntry(JsonKeyBatchCounter, BatchCounter)
                              .AddEntry(JsonKeyBatchIndex, BatchIndex);
                }
            }
        }

        /// <summary>
        /// Writes base data before the byte-keyed BSON, the same order Read(BinaryReader) expects.
        /// </summary>
        public override void Write(BinaryWriter writer) {
            base.Write(writer);
            JsonObject.WriteByteBson((IJsonWriterByteDictionary) this, writer, true, 4);
        }

        /// <summary>
        /// Presizes the dictionary with DictionaryCapacity and then fills it through the
        /// string-keyed Write.
        /// </summary>
        public void Write(out JsonObject writer) {
            Dictionary<string, JsonObject> keyWriter = new Dictionary<string, JsonObject>(DictionaryCapacity);
            Write(keyWriter);
            writer = new JsonObject(keyWriter);
        }

        #region Methods

        /// <summary>
        ///     with a single test being the smallest retrievable unit on the back-end can use smaller test groups
        ///     we do not need to group the test id because it is already its a grouping for a single test
        /// </summary>
        public bool IsHandledByBatch(long testId) => !HasBatches || (testId % BatchCounter) == BatchIndex;

        /// <summary>
        /// Ignores null and creates the list on first use; it does not check PushTypeValue, so
        /// tests added to a peer status request are not written.
        /// </summary>
        public void Add(BgpPushTestData bgpData) {
            if (bgpData == null) return;
            if (ListTests == null) ListTests = new List<BgpPushTestData>();
            ListTests.Add(bgpData);
        }

        /// <summary>
        /// Same lazy creation as the test overload; peer statuses are written only when the push
        /// type is BgpPeerStatuses.
        /// </summary>
        public void Add(BgpPushPeerStatusData peerStatusData) {
            if (peerStatusData == null) return;
            if (ListPeerStatuses == null) ListPeerStatuses = new List<BgpPushPeerStatusData>();
            ListPeerStatuses.Add(peerStatusData);
        }

        /// <summary>
        ///     needed for reserving in a free list without allocating
        /// </summary>
        public void Reset() {
            // Matches CurrentVersionValue, so a reset instance is written as current version data.
            const byte V5 = 5;
            Version = V5;

            // if there are multiple batches, then the index/ordinal 0-counter based is used to distribute tests among the peers
            BatchCounter = 0;

            // if there are multiple batches, then this is the index/ordinal 0-counter based of the batch  
            BatchIndex = 0;

            // Restores the same defaults that Randomize sets before drawing, so a reused instance
            // keeps no data from its earlier use.
            Flags = BgpPushRequestFlags.None;
            ListTests = null;
            ListPeers = null;
            ListPeerStatuses = null;

            _macAddress = null;
            _machineName = null;
            // Zero cast to AvailableBgpPushStatus, and the push type returns to BgpTests, the
            // branch a fresh instance uses.
            PushStatus = 0;
            PushTypeValue = PushType.BgpTests;
            _raiVersion = null;
            // Assigned directly, bypassing the truncating setter.
            _scheduleWindowMinute = DateTime.MinValue;
        }

        #endregion

        #region PushType enum

        /// <summary>
        /// Selects which lists are read, written, randomized and shown; values are cast to byte for
        /// storage.
        /// </summary>
        public enum PushType {
            BgpTests = 0x00,

            BgpPeerStatuses = 0x01
        }

        #endregion

        #region Flags enum

        /// <summary>
        /// Stored as a single byte, and Randomize draws 0 to 3 so any combination of the two
        /// defined bits can occur.
        /// </summary>
        [Flags]
        public enum BgpPushRequestFlags {
            None = 0x00,
            IPv6 = 0x01,
            RISLive = 0x02
        }

        #endregion
    }
}
