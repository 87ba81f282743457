/*
 * Holds one BGP push request, which carries either a list of test results with their peer
 * addresses or a list of peer statuses, plus identifying metadata such as machine name, MAC
 * address, RAI version, flags, push status and a schedule minute. PushTypeValue decides which list
 * is active: Randomize, both Read overloads, both Write overloads and GetMonitorContent look only
 * at that list and at the batch fields that go with it. The same content can be serialized to a
 * string-keyed JSON dictionary, a byte-keyed dictionary, or binary BSON after the base version
 * data. Batch counter and index split the work so that IsHandledByBatch selects the tests
 * belonging to one batch.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    using MivoRia.Common.Core.Configuration;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Monitor;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// A BGP push request structure.
    public class BgpPushRequestData : BaseVersionedData, ICloneable, IEquatable<BgpPushRequestData>, IJsonReaderWriter, IJsonReaderWriterDictionary, IJsonReaderWriterByteDictionary, IRandomize
    {
        /// <summary>Bgp flags.</summary>
        [Flags]
        public enum BgpPushRequestFlags
        {
            /// <summary>None</summary>
            None = 0,

            /// <summary>IPv6</summary>
            IPv6 = 0x0001,

            /// <summary>RIS Live</summary>
            RISLive = 0x0002
        }

        /// <summary>The push types.</summary>
        public enum PushType
        {
            /// <summary>Tests.</summary>
            BgpTests,

            /// <summary>Peer Statuses.</summary>
            BgpPeerStatuses
        }

        /// <summary>Gets a value indicating whether this instance is push type peer statuses.</summary>
        /// <value>
        /// <c>true</c> if this instance is push type peer statuses; otherwise, <c>false</c>.</value>
        public bool IsPushTypePeerStatuses { get => PushTypeValue == PushType.BgpPeerStatuses; }

        /// <summary>
        /// The version written by this build; Randomize uses it to gate fields: flags above 1, RAI
        /// version above 2, push type above 3 and batches above 4.
        /// </summary>
        public const byte CurrentVersionValue = 5;
        public const string ClassName = "BgpPushRequestData";
        public const string RandomizeVersionKey = "BgpPushRequestData.Version";
        public const string RandomizeBatchCounterKey = "BgpPushRequestData.BatchCounter";
        public const string RandomizeBatchIndexKey = "BgpPushRequestData.BatchIndex";
        public const string RandomizeCountPeersKey = "BgpPushRequestData.CountPeers";
        public const string RandomizeCountPrivatePeerStatusesKey = ClassName + ".CountPrivatePeerStatuses";
        public const string RandomizeCountTestsKey = "BgpPushRequestData.CountTests";
        public const string RandomizeFlagsKey = "BgpPushRequestData.BgpFlags";
        public const string RandomizeMACAddressKey = "BgpPushRequestData.MACAddress";
        public const string RandomizeMachineNameKey = "BgpPushRequestData.MachineName";
        public const string RandomizePushStatusKey = "BgpPushRequestData.PushStatus";
        public const string RandomizePushTypeKey = "BgpPushRequestData.PushType";
        public const string RandomizeRAIVersionKey = "BgpPushRequestData.RAIVersion";
        public const string RandomizeScheduleWindowMinuteKey = "BgpPushRequestData.ScheduleWindowMinute";

        /// <summary>
        /// Defaults for Randomize, looked up by key in the caller's parameter dictionary; a caller
        /// can override any of them by supplying an entry with the same key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeBatchCounter = new RandomizeParameter(RandomizeBatchCounterKey, 0, 5);
        private static readonly RandomizeParameter RandomizeBatchIndex = new RandomizeParameter(RandomizeBatchIndexKey, 0, 4);
        private static readonly RandomizeParameter RandomizeCountPeers = new RandomizeParameter(RandomizeCountTestsKey, 1, 5);
        private static readonly RandomizeParameter RandomizeCountPrivatePeerStatuses = new RandomizeParameter(RandomizeCountPrivatePeerStatusesKey, 1, 5);
        private static readonly RandomizeParameter RandomizeCountTests = new RandomizeParameter(RandomizeCountTestsKey, 0, 20);
        private static readonly RandomizeParameter RandomizeFlags = new RandomizeParameter(RandomizeFlagsKey, 0, 3);
        private static readonly RandomizeParameter RandomizeMachineName = new EnglishStringRandomizeParameter(RandomizeMachineNameKey, 8, 16);
        private static readonly RandomizeParameter RandomizeMACAddress = new EnglishStringRandomizeParameter(RandomizeMACAddressKey, RandomizeStringCase.upper, 12);
        /// <summary>
        /// Randomized push status is drawn from this explicit list of two values, not from a range
        /// over the enum.
        /// </summary>
        private static readonly RandomizeParameter RandomizePushStatus = new RandomizeParameter(RandomizePushStatusKey, new long[] { (byte)AvailableBgpPushStatus.OutlyingData, (byte)AvailableBgpPushStatus.WithdrawalMoreSpecificFromLessSpecific });
        private static readonly RandomizeParameter RandomizePushType = new RandomizeParameter(RandomizePushTypeKey, (byte)PushType.BgpTests, (byte)PushType.BgpPeerStatuses);
        /// <summary>
        /// Choices for the randomized RAI version string; the empty string is included so that a
        /// missing version is also exercised through RaiVersionString.
        /// </summary>
        private static readonly RandomizeParameter RandomizeRAIVersion = new RandomizeParameter(RandomizeRAIVersionKey, "1.0.0.0", "1.1.0.0", "1.2.3.0", "1.3.4.5", string.Empty);
        private static readonly RandomizeParameter RandomizeScheduleWindowMinute = new RandomizeParameter(RandomizeScheduleWindowMinuteKey, 1, 100);

        /// <summary>
        /// Keys for the byte-keyed dictionary form; stored or transmitted data depends on these
        /// numbers, so changing one breaks reading data already written with it.
        /// </summary>
        private const byte ByteKeyRAIVersion = 0;
        private const byte ByteKeyMachineName = 1;
        private const byte ByteKeyMACAddress = 2;
        private const byte ByteKeyScheduleWindowMinute = 3;
        private const byte ByteKeyPushStatus = 4;
        private const byte ByteKeyPeers = 5;
        private const byte ByteKeyTests = 6;
        private const byte ByteKeyFlags = 7;
        private const byte ByteKeyPushType = 8;
        private const byte ByteKeyPeerStatuses = 9;
        private const byte ByteKeyBatchCounter = 10;
        private const byte ByteKeyBatchIndex = 11;

        /// <summary>
        /// Single-letter keys for the string-keyed JSON form; like the byte keys, they must stay
        /// stable for existing data to read back.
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

        private static readonly HashSet<int> SetValidScheduleWindowRangeMinutes = new HashSet<int>() { 0, 4, 14 };

        /// <summary>
        /// Backing fields whose setters normalize input; Reset and the copy constructor assign them
        /// directly, bypassing that normalization.
        /// </summary>
        private ushort[] _raiVersion;
        private DateTime _scheduleWindowMinute;
        private string _machineName;
        private string _macAddress;

        public BgpPushRequestData()
        {
        }

        /// <summary>
        /// Copy constructor used by Clone; scalar values are copied and each non-null list is
        /// rebuilt as a new list, so adding or removing items on the copy leaves the source
        /// untouched, though the elements themselves are not cloned one by one.
        /// </summary>
        public BgpPushRequestData(BgpPushRequestData copyFrom) : base(copyFrom)
        {
            BatchCounter = copyFrom.BatchCounter;
            BatchIndex = copyFrom.BatchIndex;
            _machineName = copyFrom._machineName;
            _macAddress = copyFrom._macAddress;
            Flags = copyFrom.Flags;
            PushTypeValue = copyFrom.PushTypeValue;
            _scheduleWindowMinute = copyFrom._scheduleWindowMinute;
            PushStatus = copyFrom.PushStatus;
            // Goes through the RaiVersion setter, so the value passes through
            // BgpMostRecentTestCacheJob.CopyRaiVersion, as every assignment of that property does.
            RaiVersion = copyFrom.RaiVersion;

            // A null list stays null in the copy rather than becoming empty, which keeps Equals
            // results and Count properties identical between source and copy.
            if (copyFrom.ListPeers != null)
            {
                ListPeers = new List<IPAddressStruct>(copyFrom.ListPeers);
            }

            if (copyFrom.ListTests != null)
            {
                ListTests = new List<BgpPushTestData>(copyFrom.ListTests);
            }

            if (copyFrom.ListPeerStatuses != null)
            {
                ListPeerStatuses = new List<BgpPushPeerStatusData>(copyFrom.ListPeerStatuses);
            }
        }

        /// <summary>
        /// Hides the base static; it hands this class's current version and version key to
        /// RandomizeUtility.GetVersionParameters to build the parameter set for the requested
        /// version.
        /// </summary>
        public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Number of batches the tests are split into; together with BatchIndex it drives
        /// HasBatches and IsHandledByBatch.
        /// </summary>
        public byte BatchCounter { get; set; }

        public byte BatchIndex { get; set; }

        public List<IPAddressStruct> ListPeers { get; set; }

        /// <summary>
        /// String view of ListPeers used by serialization; both directions convert through
        /// IPAddressStruct, so Read sets peers by assigning strings here.
        /// </summary>
        public List<string> ListPeerStrings
        {
            get
            {
                return IPAddressStruct.ConvertToListString(ListPeers);
            }

            set
            {
                ListPeers = IPAddressStruct.ConvertFromListString(value);
            }
        }

        public List<BgpPushPeerStatusData> ListPeerStatuses { get; set; }

        public List<BgpPushTestData> ListTests { get; set; }

        /// <summary>
        /// The three Count properties return 0 for a null list, so callers such as
        /// GetMonitorContent need no null check.
        /// </summary>
        public int CountPeers { get => (ListPeers != null) ? ListPeers.Count : 0; }

        public int CountPrivatePeerStatuses { get => (ListPeerStatuses != null) ? ListPeerStatuses.Count : 0; }

        public int CountTests { get => (ListTests != null) ? ListTests.Count : 0; }

        /// <summary>
        /// Serialized as a single byte, so only the low eight bits of the flags survive a round
        /// trip.
        /// </summary>
        public BgpPushRequestFlags Flags
        {
            get;

            set;
        }

        /// <summary>Has batches.</summary>
        public bool HasBatches { get => BatchIndex < BatchCounter && BatchCounter > 1; }

        /// <summary>
        /// Tests the IPv6 bit alone; a value of IPv6 | RISLive (3) makes both IsIPv6 and IsRISLive
        /// true.
        /// </summary>
        public bool IsIPv6 { get => (Flags & BgpPushRequestFlags.IPv6) > 0; }

        public bool IsRISLive { get => (Flags & BgpPushRequestFlags.RISLive) > 0; }

        /// <summary>
        /// Both string properties store through ConfigParameter.SetMember with a length argument of
        /// 255 and the ConvertEmptyNull option, so Read and Randomize go through the same rules as
        /// any other caller.
        /// </summary>
        public string MACAddress
        {
            get => _macAddress;

            set
            {
                ConfigParameter.SetMember(ref _macAddress, value, 255, RandomizeMACAddressKey, ConfigParameter.SetMemberOptions.ConvertEmptyNull);
            }
        }

        public string MachineName
        {
            get => _machineName;

            set
            {
                ConfigParameter.SetMember(ref _machineName, value, 255, RandomizeMachineNameKey, ConfigParameter.SetMemberOptions.ConvertEmptyNull);
            }
        }

        public AvailableBgpPushStatus PushStatus { get; set; }

        public PushType PushTypeValue { get; set; }

        /// <summary>
        /// Stored as an array of ushort parts; the string form in RaiVersionString is the one that
        /// is serialized and compared in Equals.
        /// </summary>
        public ushort[] RaiVersion
        {
            get => _raiVersion;

            set
            {
                _raiVersion = BgpMostRecentTestCacheJob.CopyRaiVersion(value);
            }
        }

        /// <summary>
        /// Converts between the stored array and text through BgpMostRecentTestCacheJob; Read,
        /// Randomize and both Write overloads use only this string form.
        /// </summary>
        public string RaiVersionString
        {
            get => BgpMostRecentTestCacheJob.GetRaiVersionString(_raiVersion);

            set
            {
                _raiVersion = BgpMostRecentTestCacheJob.ParseRaiVersionString(value);
            }
        }

        /// <summary>
        /// The setter passes the value through DateTimeUtility.TruncateToMinute, so Read and
        /// Randomize store it at minute granularity and Equals compares the truncated value.
        /// </summary>
        public DateTime ScheduleWindowMinute
        {
            get => _scheduleWindowMinute;

            set
            {
                _scheduleWindowMinute = DateTimeUtility.TruncateToMinute(value);
            }
        }

        /// <summary>
        /// Reported to the base versioning so the value written with the data matches
        /// CurrentVersionValue.
        /// </summary>
        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Initial capacity used when Write(out JsonObject) allocates its string-keyed dictionary.
        /// </summary>
        public override int DictionaryCapacity => 7;

        /// <summary>
        /// Returns a new instance built with the copy constructor, so its lists are separate from
        /// this instance's.
        /// </summary>
        public object Clone()
        {
            return new BgpPushRequestData(this);
        }

        /// <summary>
        /// Compares field by field in nested steps and stops at the first mismatch; RAI versions
        /// are compared through their strings, so two separate arrays with equal parts count as
        /// equal, and lists are compared with ObjectUtility.Equals.
        /// </summary>
        public bool Equals(BgpPushRequestData other)
        {
            bool bCounter = BatchCounter.Equals(other.BatchCounter);

            if (bCounter)
            {
                bool bIndex = BatchIndex.Equals(other.BatchIndex);

                if (bIndex)
                {
                    // Machine name and MAC address are compared through the backing fields with
                    // ordinal string equality, so values differing only in case are not equal.
                    bool bConstraints = string.Equals(RaiVersionString, other.RaiVersionString) &&
                                        string.Equals(_machineName, other._machineName) &&
                                        string.Equals(_macAddress, other._macAddress);

                    if (bConstraints)
                    {
                        bool bFlags = Flags.Equals(other.Flags);

                        if (bFlags)
                        {
                            bool bType = PushTypeValue.Equals(other.PushTypeValue) &&
                                         _scheduleWindowMinute.Equals(other._scheduleWindowMinute);

                            if (bType)
                            {
                                // All three lists are compared regardless of push type, so two
                                // peer-status requests that differ only in leftover test or peer
                                // lists are not equal.
                                bool bPush = PushStatus.Equals(other.PushStatus) &&
                                             ObjectUtility.Equals(ListPeers, other.ListPeers) &&
                                             ObjectUtility.Equals(ListTests, other.ListTests);

                                if (bPush)
                                {
                                    return ObjectUtility.Equals(ListPeerStatuses, other.ListPeerStatuses);
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds an HTML key/value table for monitoring; the batch row and the list rows depend on
        /// HasBatches and on the push type.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            writer.TableKeyValueRecord("RAI-Version", RaiVersionString)
                  .TableKeyValueRecord("Machine-Name", _machineName)
                  .TableKeyValueRecord("MAC-Address", _macAddress)
                  .TableKeyValueRecord("Flags", EnumerationUtility.GetBitFlagsString<BgpPushRequestFlags>((long)Flags, false))
                  .TableKeyValueRecord("Schedule-Window-Minute (UTC)", DateTimeUtility.GetString(_scheduleWindowMinute, DateTimeUtility.Format.YearMonthDayHourMinute))
                  .TableKeyValueRecord("Push-Status", PushStatus)
                  .TableKeyValueRecord("Push-Type", PushTypeValue);

            // The batch row appears only when HasBatches holds, shown as index/counter, for
            // example "1/3".
            if (HasBatches)
            {
                writer.TableKeyValueRecord("Batch-Index/Counter", $"{BatchIndex}/{BatchCounter}");
            }

            int count;

            // For peer statuses only that list is rendered; otherwise peers and tests are shown,
            // and each section appears only when its count is above zero.
            if (IsPushTypePeerStatuses)
            {
                if ((count = CountPrivatePeerStatuses) > 0)
                {
                    writer.TableKeyValueRecord($"Peer Statuses ({count})", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, ListPeerStatuses));
                }
            }
            else
            {
                if ((count = CountPeers) > 0)
                {
                    // Peers are joined with an HTML line break, one address per line, using the
                    // default string form of each IPAddressStruct.
                    writer.TableKeyValueRecord($"Peers ({count})", string.Join("<br/>\n", ListPeers));
                }

                if ((count = CountTests) > 0)
                {
                    writer.TableKeyValueRecord($"Tests ({count})", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, ListTests));
                }
            }

            return writer.ToString();
        }

        /// <summary>Randomizes the specified parameters.</summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is chosen first because the checks below compare against it to decide
            // which fields the randomized instance carries.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            byte v = Version;

            MACAddress = RandomizeUtility.RandomString(parameters, RandomizeMACAddress);
            MachineName = RandomizeUtility.RandomString(parameters, RandomizeMachineName);
            ScheduleWindowMinute = RandomizeUtility.RandomDateTime(parameters, RandomizeScheduleWindowMinute);
            PushStatus = (AvailableBgpPushStatus)RandomizeUtility.RandomByte(parameters, RandomizePushStatus);
            // Versions up to 3 always produce the tests push type, since peer statuses only exist
            // from version 4.
            PushTypeValue = (v > 3) ? (PushType)RandomizeUtility.RandomByte(parameters, RandomizePushType) : PushType.BgpTests;
            // Every field that depends on version or push type is cleared first, so values from an
            // earlier state cannot survive when a branch below does not set them.
            BatchCounter = 0;
            BatchIndex = 0;
            Flags = BgpPushRequestFlags.None;
            _raiVersion = null;
            ListPeers = null;
            ListPeerStatuses = null;
            ListTests = null;

            // The peer-status branch fills only ListPeerStatuses; peers, tests and batch fields
            // stay cleared.
            if (IsPushTypePeerStatuses)
            {
                List<BgpPushPeerStatusData> list = null;

                // The number of peer statuses is drawn from the RandomizeCountPeers parameter.
                RandomizeUtility.RandomizeList(ref list, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountPeers));
                ListPeerStatuses = list;
            }
            else
            {
                List<BgpPushTestData> list = null;
                int counter;

                RandomizeUtility.RandomizeList(ref list, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountTests));
                ListTests = list;
                // Peer addresses are generated directly with RandomIPAddressStruct(false) rather
                // than through RandomizeList.
                counter = RandomizeUtility.RandomByte(parameters, RandomizeCountPeers);
                ListPeers = new List<IPAddressStruct>();

                for (int i = 0; i < counter; i++)
                {
                    ListPeers.Add(RandomizeUtility.RandomIPAddressStruct(false));
                }

                // Batches are randomized only for version 5 and above, and only in the tests
                // branch.
                if (v > 4)
                {
                    BatchCounter = RandomizeUtility.RandomByte(parameters, RandomizeBatchCounter);

                    if (BatchCounter > 1)
                    {
                        // The index is capped at counter - 1 so it stays below the counter; for
                        // example a counter of 3 and a drawn index of 4 gives min(2, 4) = 2, which
                        // keeps HasBatches true.
                        BatchIndex = Math.Min((byte)(BatchCounter - 1), RandomizeUtility.RandomByte(parameters, RandomizeBatchIndex));
                    }
                    else
                    {
                        // A drawn counter of 0 or 1 is stored as 0, so a randomized instance never
                        // carries a counter of 1, which HasBatches would treat as no batching
                        // anyway.
                        BatchCounter = 0;
                    }
                }
            }

            // Flags and the RAI version are nested checks: version 2 gets flags only, version 3
            // and above gets both, and the flags range spans the combinations of the two defined
            // bits.
            if (v > 1)
            {
                Flags = (BgpPushRequestFlags)RandomizeUtility.RandomByte(parameters, RandomizeFlags);

                if (v > 2)
                {
                    RaiVersionString = RandomizeUtility.RandomString(parameters, RandomizeRAIVersion);
                }
            }
        }

        /// <summary>
        /// Reads the byte-keyed form written by Write(IDictionary&lt;byte, JsonObject&gt;); scalar
        /// fields go through the property setters, so the same normalization applies as on
        /// assignment.
        /// </summary>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            JsonByteDeserializer parser = new JsonByteDeserializer(reader);

            RaiVersionString = parser.GetString(ByteKeyRAIVersion);
            MachineName = parser.GetString(ByteKeyMachineName);
            MACAddress = parser.GetString(ByteKeyMACAddress);
            Flags = (BgpPushRequestFlags)parser.GetByte(ByteKeyFlags, 0);
            ScheduleWindowMinute = parser.GetDateTime(ByteKeyScheduleWindowMinute);
            PushStatus = (AvailableBgpPushStatus)parser.GetByte(ByteKeyPushStatus);
            // A missing push type reads as 0, which is BgpTests, so data without this key is
            // treated as a test push.
            PushTypeValue = (PushType)parser.GetByte(ByteKeyPushType, 0);
            // All lists are cleared before reading so only the list belonging to the push type can
            // be set, matching what Write emits.
            ListPeers = null;
            ListPeerStatuses = null;
            ListTests = null;

            // In the peer-status branch BatchCounter and BatchIndex are not read and are left as
            // they were before the call.
            if (IsPushTypePeerStatuses)
            {
                parser.GetListWithObjects(ByteKeyPeerStatuses, out List<BgpPushPeerStatusData> list, null, null, true);
                ListPeerStatuses = list;
            }
            else
            {
                parser.GetListWithObjects(ByteKeyTests, out List<BgpPushTestData> list, null, null, true);
                ListTests = list;

                // Peers arrive as strings and are converted through ListPeerStrings into
                // IPAddressStruct values.
                parser.GetStringList(ByteKeyPeers, out List<string> peers, null, null, true);
                ListPeerStrings = peers;

                // Write omits the batch fields unless HasBatches holds, so an absent key reads as
                // 0 and yields no batching.
                BatchCounter = parser.GetByte(ByteKeyBatchCounter, 0);
                BatchIndex = parser.GetByte(ByteKeyBatchIndex, 0);
            }
        }

        /// <summary>
        /// Same steps as the byte-keyed Read but with the single-letter JSON keys; the order of the
        /// scalar reads does not matter because the setters do not depend on each other.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            JsonDeserializer parser = new JsonDeserializer(reader);

            // The RAI version is stored through RaiVersionString, so the parsed array replaces any
            // previous one.
            RaiVersionString = parser.GetString(JsonKeyRAIVersion);
            MACAddress = parser.GetString(JsonKeyMACAddress);
            MachineName = parser.GetString(JsonKeyMachineName);
            Flags = (BgpPushRequestFlags)parser.GetByte(JsonKeyFlags, 0);
            ScheduleWindowMinute = parser.GetDateTime(JsonKeyScheduleWindowMinute);
            PushStatus = (AvailableBgpPushStatus)parser.GetByte(JsonKeyPushStatus);
            PushTypeValue = (PushType)parser.GetByte(JsonKeyPushType, 0);
            ListPeers = null;
            ListPeerStatuses = null;
            ListTests = null;

            if (IsPushTypePeerStatuses)
            {
                parser.GetListWithObjects(JsonKeyPeerStatuses, out List<BgpPushPeerStatusData> list, null, null, true);
                ListPeerStatuses = list;
            }
            else
            {
                parser.GetListWithObjects(JsonKeyTests, out List<BgpPushTestData> list, null, null, true);
                ListTests = list;

                parser.GetStringList(JsonKeyPeers, out List<string> peers, null, null, true);
                ListPeerStrings = peers;

                BatchCounter = parser.GetByte(JsonKeyBatchCounter, 0);
                BatchIndex = parser.GetByte(JsonKeyBatchIndex, 0);
            }
        }

        /// <summary>Reads the specified binary reader.</summary>
        /// <param name="reader">        The binary reader.</param>
        public override void Read(BinaryReader reader)
        {
            // The base version data is read before the BSON body; this order must mirror
            // Write(BinaryWriter), which writes the base first.
            base.Read(reader);
            JsonObject.ReadByteBson(this, reader, true);
        }

        /// <summary>Reads the specified reader.</summary>
        /// <param name="reader">The reader.</param>
        public void Read(JsonObject reader)
        {
            // Dispatches on the shape of the JSON object: string-keyed dictionaries use the JSON
            // keys and byte-keyed dictionaries use the byte keys.
            if (reader.IsDictionary)
            {
                Read(reader.DictionaryObject);

                return;
            }

            if (reader.IsByteDictionary)
            {
                Read(reader.ByteDictionaryObject);

                return;
            }

            // Any other JSON shape, such as an array or a scalar, is rejected with an
            // ArgumentException.
            throw new ArgumentException("Invalid JSON object");
        }

        /// <summary>
        /// Returns the string-keyed JSON text, built by the same Write used for serialization, so
        /// it shows exactly the fields that would be stored.
        /// </summary>
        public override string ToString()
        {
            IDictionary<string, JsonObject> dict = new Dictionary<string, JsonObject>();
            JsonObject jsonOut;

            Write(dict);
            jsonOut = new JsonObject(dict);

            return jsonOut.ToString();
        }

        /// <summary>
        /// Writes the byte-keyed form; the scalar fields always go in, and the lists depend on the
        /// push type.
        /// </summary>
        public void Write(IDictionary<byte, JsonObject> writer)
        {
            JsonSerializationByteBuilder builder = new JsonSerializationByteBuilder(writer);

            // Flags, push status and push type are cast to bytes, and the schedule minute is
            // written as a string through DateTimeUtility.GetString.
            builder.AddEntry(ByteKeyRAIVersion, RaiVersionString)
                   .AddEntry(ByteKeyMachineName, _machineName)
                   .AddEntry(ByteKeyMACAddress, _macAddress)
                   .AddEntry(ByteKeyFlags, (byte)Flags)
                   .AddEntry(ByteKeyScheduleWindowMinute, DateTimeUtility.GetString(_scheduleWindowMinute))
                   .AddEntry(ByteKeyPushStatus, (byte)PushStatus)
                   .AddEntry(ByteKeyPushType, (byte)PushTypeValue);

            // Only the list for the current push type is written, so a round trip drops any list
            // belonging to the other type.
            if (IsPushTypePeerStatuses)
            {
                builder.AddEntry(ByteKeyPeerStatuses, ListPeerStatuses);
            }
            else
            {
                builder.AddEntry(ByteKeyPeers, ListPeerStrings)
                       .AddEntry(ByteKeyTests, ListTests);

                // Batch fields are written only when HasBatches holds; a counter of 1, or an index
                // not below the counter, is therefore read back as 0 and 0.
                if (HasBatches)
                {
                    builder.AddEntry(ByteKeyBatchCounter, BatchCounter)
                           .AddEntry(ByteKeyBatchIndex, BatchIndex);
                }
            }
        }

        /// <summary>Writes the specified writer.</summary>
        /// <param name="writer">The writer.</param>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var builder = new JsonSerializationBuilder(writer);

            builder.AddEntry(JsonKeyRAIVersion, RaiVersionString)
                   .AddEntry(JsonKeyMachineName, _machineName)
                   .AddEntry(JsonKeyMACAddress, _macAddress)
                   .AddEntry(JsonKeyFlags, (byte)Flags)
                   .AddEntry(JsonKeyScheduleWindowMinute, DateTimeUtility.GetString(_scheduleWindowMinute))
                   .AddEntry(JsonKeyPushStatus, (byte)PushStatus)
                   .AddEntry(JsonKeyPushType, (byte)PushTypeValue);

            if (IsPushTypePeerStatuses)
            {
                builder.AddEntry(JsonKeyPeerStatuses, ListPeerStatuses);
            }
            else
            {
                builder.AddEntry(JsonKeyPeers, ListPeerStrings)
                       .AddEntry(JsonKeyTests, ListTests);

                if (HasBatches)
                {
                    builder.AddEntry(JsonKeyBatchCounter, BatchCounter)
                           .AddEntry(JsonKeyBatchIndex, BatchIndex);
                }
            }
        }

        /// <summary>Writes the specified binary writer.</summary>
        /// <param name="writer">The binary writer.</param>
        public override void Write(BinaryWriter writer)
        {
            // The base data is written first and then the byte-keyed BSON body; Read(BinaryReader)
            // expects the same order.
            base.Write(writer);
            JsonObject.WriteByteBson(this, writer, true, 4);
        }

        /// <summary>Writes the specified writer.</summary>
        /// <param name="writer">The writer.</param>
        public void Write(out JsonObject writer)
        {
            // The dictionary is preallocated with DictionaryCapacity before the string-keyed Write
            // fills it.
            IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>(DictionaryCapacity);

            Write(dictionary);
            writer = new JsonObject(dictionary);
        }

        /// <summary>Determines whether the specified test identifier is handled by batch.</summary>
        /// <param name="testId">      The test identifier.</param>
        /// <returns>
        /// <c>true</c> if the specified test identifier is handled by batch; otherwise, <c>false</c>.
        /// </returns>
        public bool IsHandledByBatch(long testId)
        {
            // Without batches every test is handled; otherwise a test belongs to the batch whose
            // index equals testId modulo the counter, for example testId 7 with counter 3 gives 7
            // % 3 = 1, so it is handled only when BatchIndex is 1.
            return !HasBatches || testId % BatchCounter == BatchIndex;
        }

        /// <summary>Adds the specified BGP data.</summary>
        /// <param name="bgpData">The BGP data.</param>
        public void Add(BgpPushTestData bgpData)
        {
            // A null item is ignored rather than added.
            if (bgpData == null)
            {
                return;
            }

            // The list is created on first use, so an instance whose lists were cleared by Read,
            // Randomize or Reset can still take items.
            if (ListTests == null)
            {
                ListTests = new List<BgpPushTestData>();
            }

            ListTests.Add(bgpData);
        }

        /// <summary>Adds the specified peer status data.</summary>
        /// <param name="peerStatusData">The peer status data.</param>
        public void Add(BgpPushPeerStatusData peerStatusData)
        {
            if (peerStatusData == null)
            {
                return;
            }

            if (ListPeerStatuses == null)
            {
                ListPeerStatuses = new List<BgpPushPeerStatusData>();
            }

            ListPeerStatuses.Add(peerStatusData);
        }

        /// <summary>
        /// Restores the defaults: current version, no batches, no flags, null lists and strings,
        /// Unknown push status, the tests push type and DateTime.MinValue for the schedule minute.
        /// </summary>
        public void Reset()
        {
            Version = CurrentVersionValue;
            BatchCounter = 0;
            BatchIndex = 0;
            Flags = BgpPushRequestFlags.None;
            ListTests = null;
            ListPeers = null;
            ListPeerStatuses = null;
            // Backing fields are cleared directly, so the property setters and their normalization
            // are not invoked here.
            _macAddress = null;
            _machineName = null;
            PushStatus = AvailableBgpPushStatus.Unknown;
            PushTypeValue = PushType.BgpTests;
            _raiVersion = null;
            _scheduleWindowMinute = DateTime.MinValue;
        }
    }
}
