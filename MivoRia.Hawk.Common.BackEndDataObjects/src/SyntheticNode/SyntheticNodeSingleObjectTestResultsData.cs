/*
 * Holds one synthetic-node single-object test result on top of the base test-result data: a
 * content hash (a string or a DJB2 number), content-zone and host-collection dictionaries, wire
 * and client times, and an optional actual runtime. A version byte, currently 5, decides which of
 * these fields Write, Read, Randomize and Equals use, so the branches in Write and Read must stay
 * in step for the binary stream to line up. The Populate methods build the dictionaries from
 * PageMetric and the feeder job lists, and CheckContentZonesHostCollections calls them in turn
 * with optional timing logs. GetAlertResponseTime maps alert metric types onto these fields.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode {
    [System.Serializable]
    [MivoRia.Common.Core.IO.CPDataContractAttribute((ushort)71)]
    [System.Runtime.Serialization.DataContractAttribute]
    public class SyntheticNodeSingleObjectTestResultsData : BaseSyntheticNodeTestResultsData, System.IEquatable<SyntheticNodeSingleObjectTestResultsData> {
        /// <summary>
        /// Highest layout the Write, Read and Randomize branches know: above 1 adds both
        /// dictionaries, above 2 adds wire and client time, above 3 swaps the string hash for the
        /// DJB2 hash, and above 4 adds the actual runtime.
        /// </summary>
        public const byte CurrentVersionValueSNO = 5;
        public const string ClassName = "SyntheticNodeSingleObjectTestResultsData";
        public const string RandomizeVersionSNOKey = "SyntheticNodeSingleObjectTestResultsData.Version";
        public const string RandomizeActualRuntimeForSNAPIRTKey = "SyntheticNodeSingleObjectTestResultsData.ActualRuntimeForSNAPIRT";
        public const string RandomizeClientTimeMSecKey = "SyntheticNodeSingleObjectTestResultsData.ClientTimeMSec";
        public const string RandomizeContentHashCodeKey = "SyntheticNodeSingleObjectTestResultsData.ContentHashCode";
        public const string RandomizeContentHashCodeDJB2Key = "SyntheticNodeSingleObjectTestResultsData.ContentHashCodeDJB2";
        public const string RandomizeHasActualRuntimeForSNAPIRTKey = "SyntheticNodeSingleObjectTestResultsData.HasActualRuntimeForSNAPIRT";
        public const string RandomizeHasContentHashCodeKey = "SyntheticNodeSingleObjectTestResultsData.HasContentHashCode";
        public const string RandomizeHasContentZoneDataKey = "SyntheticNodeSingleObjectTestResultsData.HasContentZoneData";
        public const string RandomizeHasHostCollectionDataKey = "SyntheticNodeSingleObjectTestResultsData.HasHostCollectionData";
        public const string RandomizeWireTimeMSecKey = "SyntheticNodeSingleObjectTestResultsData.WireTimeMSec";
        /// <summary>
        /// The candidate list holds only 5, so Randomize sets the current version from this
        /// parameter.
        /// </summary>
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeVersionSNO = new(RandomizeVersionSNOKey, new long[] { 5L });
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeActualRuntimeForSNAPIRT = new(RandomizeActualRuntimeForSNAPIRTKey, 0L, 100L);
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeClientTimeMSec = new(RandomizeClientTimeMSecKey, 0L, 1000L);
        /// <summary>
        /// Random hash strings are 32 characters of upper case letters, lower case letters and
        /// digits, the same length that the ContentHashCode setter passes to SetMember.
        /// </summary>
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeContentHashCode = new MivoRia.Common.Core.Randomize.EnglishStringRandomizeParameter(RandomizeContentHashCodeKey, MivoRia.Common.Core.Randomize.RandomizeStringCase.Upper | MivoRia.Common.Core.Randomize.RandomizeStringCase.Lower | MivoRia.Common.Core.Randomize.RandomizeStringCase.Digit, 32);
        /// <summary>
        /// DJB2 values are drawn between Int32.MaxValue and Int64.MaxValue.
        /// </summary>
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeContentHashCodeDJB2 = new(RandomizeContentHashCodeDJB2Key, (long)System.Int32.MaxValue, System.Int64.MaxValue);
        /// <summary>
        /// Four of the five entries are 0, which weights this flag toward false; the zone and
        /// host-collection flags below use the same list.
        /// </summary>
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeHasActualRuntimeForSNAPIRT = new(RandomizeHasActualRuntimeForSNAPIRTKey, new long[] { 0L, 0L, 0L, 0L, 1L });
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeHasContentHashCode = new MivoRia.Common.Core.Randomize.BooleanRandomizeParameter(RandomizeHasContentHashCodeKey);
        /// <summary>
        /// Protected rather than private, so derived classes can reuse the zone and host-collection
        /// flag parameters.
        /// </summary>
        protected static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeHasContentZoneData = new(RandomizeHasContentZoneDataKey, new long[] { 0L, 0L, 0L, 0L, 1L });
        protected static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeHasHostCollectionData = new(RandomizeHasHostCollectionDataKey, new long[] { 0L, 0L, 0L, 0L, 1L });
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeWireTimeMSec = new(RandomizeWireTimeMSecKey, 1000L, 30000L);
        /// <summary>
        /// Short JSON keys used by the CPMember attributes below.
        /// </summary>
        private const string JsonKeyVersionSNO = "V";
        private const string JsonKeyActualRuntimeForSNAPIRT = "AR";
        private const string JsonKeyClientTimeMSec = "CT";
        private const string JsonKeyContentHashCodeDJB2 = "CH";
        private const string JsonKeyContentZoneDictionary = "ZD";
        private const string JsonKeyHostCollectionDictionary = "HD";
        private const string JsonKeyWireTimeMSec = "WT";
        /// <summary>
        /// Each byte key has the same value as the position given in the matching CPMember
        /// attribute, from 0 for the version to 6 for wire time.
        /// </summary>
        private const byte ByteKeyVersionSNO = 0;
        private const byte ByteKeyActualRuntimeForSNAPIRT = 1;
        private const byte ByteKeyClientTimeMSec = 2;
        private const byte ByteKeyContentHashCodeDJB2 = 3;
        private const byte ByteKeyContentZoneDictionary = 4;
        private const byte ByteKeyHostCollectionDictionary = 5;
        private const byte ByteKeyWireTimeMSec = 6;
        private System.Nullable<System.DateTime> _actualRuntimeForSNAPIRT;
        private int _clientTimeMSec;
        private int _wireTimeMSec;
        private string _contentHashCode;
        private SyntheticNodeContentZoneDictionary _contentZoneDictionary;
        private SyntheticNodeHostCollectionDictionary _hostCollectionDictionary;
        private System.Nullable<ulong> _contentHashCodeDJB2;
        private SyntheticNodeTagTypeDictionary _tagTypeDictionary;
        /// <summary>
        /// New objects start at the current version, so they take every branch in Write unless the
        /// version is lowered.
        /// </summary>
        private byte _versionSNO = CurrentVersionValueSNO;
        public SyntheticNodeSingleObjectTestResultsData() {
        }

        public SyntheticNodeSingleObjectTestResultsData(bool applySyntheticNodeMachineName) : base(applySyntheticNodeMachineName) {
        }

        /// <summary>
        /// Both dictionaries are built anew through their copy constructors, so the copy and the
        /// source do not share dictionary instances; a null dictionary stays null.
        /// </summary>
        public SyntheticNodeSingleObjectTestResultsData(SyntheticNodeSingleObjectTestResultsData copyFrom) : base(copyFrom) {
            _versionSNO = copyFrom._versionSNO;
            _actualRuntimeForSNAPIRT = copyFrom._actualRuntimeForSNAPIRT;
            _clientTimeMSec = copyFrom._clientTimeMSec;
            _contentHashCode = copyFrom._contentHashCode;
            _contentHashCodeDJB2 = copyFrom._contentHashCodeDJB2;
            _wireTimeMSec = copyFrom._wireTimeMSec;
            if (copyFrom._contentZoneDictionary != null) {
                _contentZoneDictionary = new SyntheticNodeContentZoneDictionary(copyFrom._contentZoneDictionary);
            }

            if (copyFrom._hostCollectionDictionary != null) {
                _hostCollectionDictionary = new SyntheticNodeHostCollectionDictionary(copyFrom._hostCollectionDictionary);
            }
        }

        /// <summary>
        /// The setter passes the value through ValidateVersionForReading against the current
        /// version, so Read, Randomize and SetToLatestVersion all go through that check.
        /// </summary>
        [MivoRia.Common.Core.IO.CPMemberAttribute(0, JsonKey = JsonKeyVersionSNO, CurrentVersion = CurrentVersionValueSNO)]
        public byte VersionSNO {
            get { return _versionSNO; }
            set { _versionSNO = MivoRia.Common.Core.IO.BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSNO); }
        }

        /// <summary>
        /// Sets the version without the validation that VersionSNO applies.
        /// </summary>
        public byte VersionSNOForUnitTest {
            get { return _versionSNO; }
            set { _versionSNO = value; }
        }

        [MivoRia.Common.Core.IO.CPMemberAttribute(1, JsonKey = JsonKeyActualRuntimeForSNAPIRT)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> ActualRuntimeForSNAPIRT {
            get { return _actualRuntimeForSNAPIRT; }
            set { _actualRuntimeForSNAPIRT = value; }
        }

        [MivoRia.Common.Core.IO.CPMemberAttribute(2, JsonKey = JsonKeyClientTimeMSec)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ClientTimeMSec {
            get { return _clientTimeMSec; }
            set { _clientTimeMSec = value; }
        }

        /// <summary>
        /// The Transaction properties return the plain values here and are virtual, so a derived
        /// class can return another value; GetAlertResponseTime picks
        /// ContentZoneDictionaryTransaction when forceTransactionValue is true.
        /// </summary>
        public virtual int ClientTimeMSecTransaction {
            get { return ClientTimeMSec; }
        }

        [MivoRia.Common.Core.IO.CPMemberAttribute(4, JsonKey = JsonKeyContentZoneDictionary)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyntheticNodeContentZoneDictionary ContentZoneDictionary {
            get { return _contentZoneDictionary; }
            set { _contentZoneDictionary = value; }
        }

        public virtual SyntheticNodeContentZoneDictionary ContentZoneDictionaryTransaction {
            get { return ContentZoneDictionary; }
        }

        /// <summary>
        /// Returns 0 for a null dictionary instead of throwing.
        /// </summary>
        public int CountContentZones {
            get {
                if (_contentZoneDictionary == null) {
                    return 0;
                }
                return _contentZoneDictionary.Count;
            }
        }

        public int CountHostCollections {
            get {
                if (_hostCollectionDictionary == null) {
                    return 0;
                }
                return _hostCollectionDictionary.Count;
            }
        }

        /// <summary>
        /// False both when the dictionary is null and when it exists but is empty.
        /// </summary>
        public bool HasContentZones {
            get { return (_contentZoneDictionary != null) && (0 < _contentZoneDictionary.Count); }
        }

        public bool HasHostCollections {
            get { return (_hostCollectionDictionary != null) && (0 < _hostCollectionDictionary.Count); }
        }

        [MivoRia.Common.Core.IO.CPMemberAttribute(5, JsonKey = JsonKeyHostCollectionDictionary)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyntheticNodeHostCollectionDictionary HostCollectionDictionary {
            get { return _hostCollectionDictionary; }
            set { _hostCollectionDictionary = value; }
        }

        /// <summary>
        /// Has no CPMember attribute and is skipped by DataContract serialization, and Write, Read,
        /// Clear and Equals leave it out.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember()]
        public SyntheticNodeTagTypeDictionary TagTypeDictionary {
            get { return _tagTypeDictionary; }
            set { _tagTypeDictionary = value; }
        }

        [MivoRia.Common.Core.IO.CPMemberAttribute(6, JsonKey = JsonKeyWireTimeMSec)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int WireTimeMSec {
            get { return _wireTimeMSec; }
            set { _wireTimeMSec = value; }
        }

        public virtual int WireTimeMSecTransaction {
            get { return WireTimeMSec; }
        }

        /// <summary>
        /// Has a DataMember attribute but no CPMember position; in the binary stream it is written
        /// only for versions 3 and below.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public override string ContentHashCode {
            get { return _contentHashCode; }
            // Stored through ConfigParameter.SetMember with length 32 and the randomize key, not
            // by plain assignment.
            set { MivoRia.Common.Core.Configuration.ConfigParameter.SetMember(ref _contentHashCode, value, 32, RandomizeContentHashCodeKey); }
        }

        [MivoRia.Common.Core.IO.CPMemberAttribute(3, JsonKey = JsonKeyContentHashCodeDJB2)]
        public override System.Nullable<ulong> ContentHashCodeDJB2 {
            get { return _contentHashCodeDJB2; }
            set { _contentHashCodeDJB2 = value; }
        }

        /// <summary>
        /// Returns the base TotalTimeMSec here; the Populate methods pass this value as the total
        /// time to the page metric and to FinalizeResults.
        /// </summary>
        public virtual int DocumentCompleteOrTotalTimeMSec {
            get { return TotalTimeMSec; }
        }

        public virtual int DocumentCompleteOrTotalTimeMSecTransaction {
            get { return DocumentCompleteOrTotalTimeMSec; }
        }

        public virtual bool HasContentZonesTransaction {
            get { return HasContentZones; }
        }

        public virtual bool HasHostCollectionsTransaction {
            get { return HasHostCollections; }
        }

        /// <summary>
        /// Builds the base class parameters for version 1 first, then applies this class's version
        /// under RandomizeVersionSNOKey.
        /// </summary>
        public static System.Collections.Generic.IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> GetVersionParameters(byte version, System.Collections.Generic.IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> parameters) {
            var temp = BaseSyntheticNodeTestResultsData.GetVersionParameters(1, parameters);
            return MivoRia.Common.Core.Randomize.RandomizeUtility.GetVersionParameters(version, temp, CurrentVersionValueSNO, RandomizeVersionSNOKey);
        }

        /// <summary>
        /// Writes the base fields first, then the version byte, then this class's fields by
        /// version. At version 3, for example, the output is the string hash, the zone dictionary,
        /// the host dictionary, wire time and client time; version 4 writes the nullable DJB2 hash
        /// in place of the string, and version 5 adds the nullable runtime.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer) {
            base.Write(writer);
            // ValidateVersionForWriting takes the field by reference, and every branch below reads
            // _versionSNO after this call.
            writer.Write(MivoRia.Common.Core.IO.BaseVersionedData.ValidateVersionForWriting(ref _versionSNO, CurrentVersionValueSNO));
            if (3 < _versionSNO) {
                MivoRia.Common.Core.IO.BinaryFileUtility.WriteNullable(writer, _contentHashCodeDJB2);
            }
            else {
                MivoRia.Common.Core.IO.BinaryFileUtility.WriteVarString1(writer, _contentHashCode);
            }

            if (1 < _versionSNO) {
                MivoRia.Common.Core.IO.BinaryFileUtility.WriteObject(writer, _contentZoneDictionary);
                MivoRia.Common.Core.IO.BinaryFileUtility.WriteObject(writer, _hostCollectionDictionary);
                if (2 < _versionSNO) {
                    writer.Write(_wireTimeMSec);
                    writer.Write(_clientTimeMSec);
                    if (4 < _versionSNO) {
                        MivoRia.Common.Core.IO.BinaryFileUtility.WriteNullable(writer, _actualRuntimeForSNAPIRT);
                    }
                }
            }
        }

        public override void Read(System.IO.BinaryReader reader) {
            base.Read(reader);
            // The version byte goes through the VersionSNO setter's validation, and every later
            // branch follows that version. Fields that the stored version lacks keep their current
            // values; this method does not reset them.
            VersionSNO = reader.ReadByte();
            if (3 < _versionSNO) {
                MivoRia.Common.Core.IO.BinaryFileUtility.ReadNullable(reader, out _contentHashCodeDJB2);
            }
            else {
                MivoRia.Common.Core.IO.BinaryFileUtility.ReadVarString1(reader, ref _contentHashCode);
            }

            // Zone dictionary before host dictionary, and wire time before client time, in the
            // same order as Write; changing one without the other misreads the stream.
            if (1 < _versionSNO) {
                MivoRia.Common.Core.IO.BinaryFileUtility.ReadObject(reader, ref _contentZoneDictionary, false);
                MivoRia.Common.Core.IO.BinaryFileUtility.ReadObject(reader, ref _hostCollectionDictionary, false);
                if (2 < _versionSNO) {
                    _wireTimeMSec = reader.ReadInt32();
                    _clientTimeMSec = reader.ReadInt32();
                    if (4 < _versionSNO) {
                        MivoRia.Common.Core.IO.BinaryFileUtility.ReadNullable(reader, out _actualRuntimeForSNAPIRT);
                    }
                }
            }
        }

        /// <summary>
        /// Resets every field that Write serializes except the version byte, which keeps its value.
        /// </summary>
        public override void Clear() {
            base.Clear();
            _actualRuntimeForSNAPIRT = null;
            _clientTimeMSec = 0;
            _contentHashCode = null;
            _contentHashCodeDJB2 = null;
            _contentZoneDictionary = null;
            _hostCollectionDictionary = null;
            _wireTimeMSec = 0;
        }

        public override object Clone() {
            return new SyntheticNodeSingleObjectTestResultsData(this);
        }

        /// <summary>
        /// Returns false when other is null or is not a single-object result; otherwise uses the
        /// typed overload.
        /// </summary>
        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other) {
            var singleObjectOther = other as SyntheticNodeSingleObjectTestResultsData;
            if (singleObjectOther == null) {
                return false;
            }
            return Equals(singleObjectOther);
        }

        public bool Equals(SyntheticNodeSingleObjectTestResultsData other) {
            // The string hash is compared only while this object's version is below 4; from
            // version 4 on only the DJB2 hash is compared. Dictionaries are compared through
            // ObjectUtility.Equals, so two null dictionaries count as equal.
            var ret = base.Equals(other) && _versionSNO.Equals(other._versionSNO) && MivoRia.Common.Core.Utility.ObjectUtility.Equals(_actualRuntimeForSNAPIRT, other._actualRuntimeForSNAPIRT) && _clientTimeMSec.Equals(other._clientTimeMSec) && ((4 <= _versionSNO) || System.String.Equals(_contentHashCode, other._contentHashCode)) && MivoRia.Common.Core.Utility.ObjectUtility.Equals(_contentHashCodeDJB2, other._contentHashCodeDJB2) && _wireTimeMSec.Equals(other._wireTimeMSec) && MivoRia.Common.Core.Utility.ObjectUtility.Equals(_contentZoneDictionary, other._contentZoneDictionary) && MivoRia.Common.Core.Utility.ObjectUtility.Equals(_hostCollectionDictionary, other._hostCollectionDictionary);
            return ret;
        }

        /// <summary>
        /// Picks the version first, because every later branch depends on it. One coin decides
        /// whether any hash is set, and the version decides which kind. At version 5, for example,
        /// both dictionaries and the runtime each hang on their own coin, while wire and client
        /// times are always drawn, from 1000 to 30000 and 0 to 1000 ms.
        /// </summary>
        public override void Randomize(System.Collections.Generic.IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> parameters) {
            base.Randomize(parameters);
            VersionSNO = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeVersionSNO);
            if (MivoRia.Common.Core.Randomize.RandomizeUtility.RandomBoolean(parameters, RandomizeHasContentHashCode)) {
                if (3 < _versionSNO) {
                    _contentHashCodeDJB2 = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomULong(parameters, RandomizeContentHashCodeDJB2);
                }
                else {
                    // Goes through the ContentHashCode setter rather than the field.
                    ContentHashCode = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomString(parameters, RandomizeContentHashCode);
                }
            }

            if (1 < _versionSNO) {
                if (MivoRia.Common.Core.Randomize.RandomizeUtility.RandomBoolean(parameters, RandomizeHasContentZoneData)) {
                    _contentZoneDictionary = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomizeObject<SyntheticNodeContentZoneDictionary>(parameters);
                }

                if (MivoRia.Common.Core.Randomize.RandomizeUtility.RandomBoolean(parameters, RandomizeHasHostCollectionData)) {
                    _hostCollectionDictionary = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomizeObject<SyntheticNodeHostCollectionDictionary>(parameters);
                }

                if (2 < _versionSNO) {
                    _wireTimeMSec = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomInt(parameters, RandomizeWireTimeMSec);
                    _clientTimeMSec = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomInt(parameters, RandomizeClientTimeMSec);
                    if (4 < _versionSNO) {
                        if (MivoRia.Common.Core.Randomize.RandomizeUtility.RandomBoolean(parameters, RandomizeHasActualRuntimeForSNAPIRT)) {
                            _actualRuntimeForSNAPIRT = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomDateTime(parameters, RandomizeActualRuntimeForSNAPIRT);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null here; derived classes may override it.
        /// </summary>
        public virtual SyntheticNodeWaterfallMetric GetDebugOnErrorFirstChildFailure() {
            return null;
        }

        public override BaseSyntheticNodeRawData CreateRawData() {
            return new SyntheticNodeSingleObjectRawData();
        }

        /// <summary>
        /// Returns true at once and leaves no zone dictionary when there is no feeder zone list and
        /// the test does not split self and third-party zones. Otherwise it returns whether the
        /// regex stopwatch is still running after the zones are applied, which
        /// CheckContentZonesHostCollections logs as a timeout when false.
        /// </summary>
        public virtual bool PopulateContentZones(SyntheticNodeTest test) {
            var divisionId = test.DivisionId;
            var zoneJob = MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederContentZoneJob.Instance;
            var zoneList = zoneJob != null ? zoneJob.List : null;
            var hasZoneList = (zoneList != null) && (0 < zoneList.Count);
            if (!hasZoneList && !test.DoSelfVersusThirdPartyZones) {
                _contentZoneDictionary = null;
                return true;
            }

            var totalTimeMSec = DocumentCompleteOrTotalTimeMSec;
            // An empty list handed to ApplyToContentZoneDictionary.
            System.Collections.Generic.IList<int> noOp = new System.Collections.Generic.List<int>();
            _contentZoneDictionary = new SyntheticNodeContentZoneDictionary();
            var pageMetric = PageMetric;
            // One stopwatch is shared by the self-zone pass and the list pass, so both passes
            // count toward the same running check.
            var regexSW = SyntheticNodeUtility.CreateRegexStopWatchZoneHost();
            if (test.DoSelfVersusThirdPartyZones) {
                pageMetric.ApplySelfZoneToContentZoneDictionary(test, _contentZoneDictionary, regexSW);
            }

            if (hasZoneList) {
                pageMetric.ApplyToContentZoneDictionary(zoneList, noOp, _contentZoneDictionary, divisionId, totalTimeMSec, regexSW);
            }

            var retVal = regexSW.IsRunning();
            // Finalizing with the total time comes before the count check below, so that check
            // sees the finished dictionary.
            _contentZoneDictionary.FinalizeResults(totalTimeMSec);
            var count = _contentZoneDictionary.Count;
            // The dictionary is dropped, and the page metric's associated zone ids cleared, when
            // it is empty or when it holds exactly one entry and the entry at [0] is not null.
            if ((count == 0) || ((1 == count) && (_contentZoneDictionary[0] != null))) {
                _contentZoneDictionary = null;
                pageMetric.ClearAssociatedContentZoneIds();
            }

            return retVal;
        }

        /// <summary>
        /// Replaces any earlier tag type dictionary with a new one built from PageMetric and
        /// finalized with the total time.
        /// </summary>
        public virtual void PopulateTagTypes(bool clearDomains) {
            var totalTimeMSec = DocumentCompleteOrTotalTimeMSec;
            _tagTypeDictionary = new SyntheticNodeTagTypeDictionary();
            var pageMetric = PageMetric;
            pageMetric.ApplyToTagTypeDictionary(_tagTypeDictionary);
            _tagTypeDictionary.FinalizeResults(totalTimeMSec);
        }

        /// <summary>
        /// The blacklist list is null when the feeder job has no instance, and it is passed on as
        /// is. As with zones, the result is whether the regex stopwatch is still running.
        /// </summary>
        public virtual bool PopulateHostCollections(bool clearDomains) {
            var job = MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederHostCollectionBlacklistJob.Instance;
            var list = job != null ? job.List : null;
            var totalTimeMSec = DocumentCompleteOrTotalTimeMSec;
            _hostCollectionDictionary = new SyntheticNodeHostCollectionDictionary();
            var regexSW = SyntheticNodeUtility.CreateRegexStopWatchZoneHost();
            var pageMetric = PageMetric;
            pageMetric.ApplyToHostCollectionDictionary(list, _hostCollectionDictionary, totalTimeMSec, regexSW);
            var retVal = regexSW.IsRunning();
            // Wire and client times are passed by reference, so finalizing the host collections is
            // where those two fields can be set.
            _hostCollectionDictionary.FinalizeResults(totalTimeMSec, ref _wireTimeMSec, ref _clientTimeMSec);
            var count = _hostCollectionDictionary.Count;
            // Only an empty dictionary is dropped; unlike the zone dictionary, a single entry is
            // kept.
            if (count == 0) {
                _hostCollectionDictionary = null;
            }

            return retVal;
        }

        /// <summary>
        /// Returns null while the page metric is not fully loaded. Items with no metric type, and
        /// metric types not listed below, fall back to the base class.
        /// </summary>
        public override System.Nullable<int> GetAlertResponseTime(MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederAlertGroupItem alertGroupItem, System.Nullable<bool> forceTransactionValue) {
            System.Nullable<int> ret = null;
            if (!PageMetric.IsLoadedFull) {
                return ret;
            }

            if (!alertGroupItem.MetricTypeId.HasValue) {
                ret = base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
            }
            else {
                // A null forceTransactionValue counts as false, so the plain ContentZoneDictionary
                // is used. The zone cases return null when the dictionary or the requested zone is
                // missing. Wire time and client time are returned as stored, including 0.
                switch ((MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value) {
                    case MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricType.ExecutionTimeSingleObjectBrowser:
                        ret = _clientTimeMSec;
                        break;
                    case MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricType.ImpactTimeMSecZoneSelf:
                        var syntheticNodeContentZoneDictionarySelf = forceTransactionValue.GetValueOrDefault() ? ContentZoneDictionaryTransaction : ContentZoneDictionary;
                        if (syntheticNodeContentZoneDictionarySelf == null) {
                            break;
                        }

                        var syntheticNodeContentZoneSelf = syntheticNodeContentZoneDictionarySelf.GetZoneSelf();
                        if (syntheticNodeContentZoneSelf == null) {
                            break;
                        }

                        ret = syntheticNodeContentZoneSelf.ImpactTimeMSec;
                        break;
                    case MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricType.ImpactTimeMSecZoneThirdParty:
                        var syntheticNodeContentZoneDictionaryThirdParty = forceTransactionValue.GetValueOrDefault() ? ContentZoneDictionaryTransaction : ContentZoneDictionary;
                        if (syntheticNodeContentZoneDictionaryThirdParty == null) {
                            break;
                        }

                        var syntheticNodeContentZone3rdParty = syntheticNodeContentZoneDictionaryThirdParty.GetZoneThirdParty();
                        if (syntheticNodeContentZone3rdParty == null) {
                            break;
                        }

                        ret = syntheticNodeContentZone3rdParty.ImpactTimeMSec;
                        break;
                    case MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricType.WireTimeSingleObjectBrowser:
                        ret = _wireTimeMSec;
                        break;
                    default: {
                            ret = base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
                            break;
                        }
                }
            }

            return ret;
        }

        /// <summary>
        /// Checks the base version, then this class's version, then each dictionary that is
        /// present.
        /// </summary>
        public override void ValidateVersion() {
            base.ValidateVersion();
            MivoRia.Common.Core.IO.BinaryFileUtility.ValidateVersion(this, "VersionSNO", VersionSNO, CurrentVersionValueSNO);
            if (_contentZoneDictionary != null) {
                _contentZoneDictionary.ValidateVersion();
            }

            if (_hostCollectionDictionary != null) {
                _hostCollectionDictionary.ValidateVersion();
            }
        }

        /// <summary>
        /// Goes through the VersionSNO setter, so the current version passes the same validation as
        /// a read value.
        /// </summary>
        public override void SetToLatestVersion() {
            base.SetToLatestVersion();
            VersionSNO = CurrentVersionValueSNO;
        }

        /// <summary>
        /// Returns null when there is no PageMetric.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<int> GetStackMapServicesForAdditionalMonitor(System.Net.IPAddress address) {
            return PageMetric != null ? PageMetric.SetStackMapServicesUsed : null;
        }

        /// <summary>
        /// Shows the DJB2 hash when present and the string hash only when there is no DJB2 value.
        /// Wire and client time appear together, and only when wire time is above 0; the runtime is
        /// shown as an ISO UTC string.
        /// </summary>
        protected override void GetMonitorContent(MivoRia.Common.Core.Web.HtmlWriter writer) {
            var format = MivoRia.Common.Interfaces.Core.MonitorFormat.Normal;
            base.GetMonitorContent(writer);
            if (_contentHashCodeDJB2.HasValue) {
                writer.TableKeyValueRecord("Single-Object-Hash-Code-DJB2", _contentHashCodeDJB2.Value);
            }
            else if (!System.String.IsNullOrEmpty(_contentHashCode)) {
                writer.TableKeyValueRecord("Single-Object-Hash-Code", _contentHashCode);
            }

            if (_contentZoneDictionary != null) {
                writer.TableKeyValueRecord("Content-Zones", MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _contentZoneDictionary));
            }

            if (_hostCollectionDictionary != null) {
                writer.TableKeyValueRecord("Host-Collections", MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _hostCollectionDictionary));
            }

            if (0 < _wireTimeMSec) {
                writer.TableKeyValueRecord("Wire-Time (msec)", _wireTimeMSec);
                writer.TableKeyValueRecord("Client-Time (msec)", _clientTimeMSec);
            }

            if (_actualRuntimeForSNAPIRT.HasValue) {
                writer.TableKeyValueRecord("Actual-Runtime-For-SNAPIRT", MivoRia.Common.Core.Utility.DateTimeUtility.GetString(_actualRuntimeForSNAPIRT.Value, MivoRia.Common.Core.Utility.DateTimeUtility.Format.IsoUTC));
            }
        }

        /// <summary>
        /// Does nothing unless IsLogable. A normal run fills content zones and then host
        /// collections. With isVerifyOnError it skips zones and discards the host dictionary, but
        /// keeps the wire and client times that PopulateHostCollections set. Timing and logging
        /// happen only when ShowZoneHostProcessingTime is on.
        /// </summary>
        public void CheckContentZonesHostCollections(SyntheticNodeTest test, bool isVerifyOnError, MivoRia.Common.Interfaces.Core.ILogger log) {
            if (!IsLogable) {
                return;
            }

            var sw = SyntheticNodeUtility.ShowZoneHostProcessingTime ? new MivoRia.Common.Core.Utility.StopWatch() : null;
            var commonInfo = sw != null ? test.GetCommonInfo() : null;
            System.Nullable<double> elapsedZone = null;
            var zoneNotTimeout = true;
            if (!isVerifyOnError && test.DoSelfVersusThirdPartyZones) {
                // The entry's final name is passed as the self-zone source only when the test has
                // no SelfZonePattern; otherwise null is passed.
                test.PrepareSelfZoneRegexes((System.String.IsNullOrEmpty(test.SelfZonePattern) ? NameFinal : null));
            }

            if (!isVerifyOnError) {
                if (sw != null) {
                    sw.Start();
                }

                zoneNotTimeout = PopulateContentZones(test);
                if (sw != null) {
                    elapsedZone = sw.Stop(false);
                }
            }

            // The stopwatch is restarted for the host pass, so host_span does not include the zone
            // time taken above.
            if (sw != null) {
                sw.Start();
            }

            var hostNotTimeout = PopulateHostCollections(false);
            if (isVerifyOnError) {
                // The host collections are still built on the verify path so FinalizeResults can
                // set wire and client times; only the dictionary is dropped.
                _hostCollectionDictionary = null;
            }

            // The zone span is logged only when zones were populated in this call; otherwise the
            // line reports the host span alone, with " (timeout)" added to any span whose pass
            // returned false.
            if ((sw != null) && (log != null)) {
                if (elapsedZone.HasValue) {
                    log.Info("CheckContentZonesHostCollections - {0}, host_span={1:f3}{2}, zone_span={3:f3}{4}", commonInfo, sw.Stop(false), hostNotTimeout ? System.String.Empty : " (timeout)", elapsedZone.Value, zoneNotTimeout ? System.String.Empty : " (timeout)");
                }
                else if (log != null) {
                    log.Info("CheckContentZonesHostCollections - {0}, host_span={1:f3}{2}", commonInfo, sw.Stop(false), hostNotTimeout ? System.String.Empty : " (timeout)");
                }
            }
        }
    }
}
