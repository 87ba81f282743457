/*
 * Holds the results of a single-object synthetic node test on top of the shared synthetic node
 * result base: a content hash, content-zone and host-collection breakdowns, wire and client times
 * and an optional actual runtime. Persistence is versioned by its own VersionSNO byte. Write, Read
 * and Randomize each run after the base class and walk the same nested version gates, so a field
 * appears in the stream only from the version that introduced it. PopulateContentZones and
 * PopulateHostCollections build the breakdowns from the page metric and the feeder job lists, and
 * CheckContentZonesHostCollections drives both, timing them and logging the spans.
 * GetAlertResponseTime maps alert metric types onto these stored values and otherwise falls back
 * to the base class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable]
    [CPDataContract(71)]
    [DataContract]
    public class SyntheticNodeSingleObjectTestResultsData : BaseSyntheticNodeTestResultsData, IEquatable<SyntheticNodeSingleObjectTestResultsData>
    {
        /// <summary>
        /// Highest VersionSNO this code reads and writes. New instances start at it, and the binary
        /// gates below compare against 1, 2, 3 and 4.
        /// </summary>
        public const byte CurrentVersionValueSNO = 5;

        #region Constants

        public const string ClassName = "SyntheticNodeSingleObjectTestResultsData";

        /// <summary>
        /// Randomize keys are built as ClassName, a dot and the field name, e.g.
        /// "SyntheticNodeSingleObjectTestResultsData.Version". Callers can override one parameter
        /// under that key in the dictionary passed to Randomize.
        /// </summary>
        public const string RandomizeVersionSNOKey = $"{ClassName}.Version";

        public const string RandomizeActualRuntimeForSNAPIRTKey = $"{ClassName}.ActualRuntimeForSNAPIRT";

        public const string RandomizeClientTimeMSecKey = $"{ClassName}.ClientTimeMSec";

        public const string RandomizeContentHashCodeKey = $"{ClassName}.ContentHashCode";

        public const string RandomizeContentHashCodeDJB2Key = $"{ClassName}.ContentHashCodeDJB2";

        public const string RandomizeHasActualRuntimeForSNAPIRTKey = $"{ClassName}.HasActualRuntimeForSNAPIRT";

        public const string RandomizeHasContentHashCodeKey = $"{ClassName}.HasContentHashCode";

        public const string RandomizeHasContentZoneDataKey = $"{ClassName}.HasContentZoneData";

        public const string RandomizeHasHostCollectionDataKey = $"{ClassName}.HasHostCollectionData";

        public const string RandomizeWireTimeMSecKey = $"{ClassName}.WireTimeMSec";

        /// <summary>
        /// Short JSON keys for the CPMember attributes; each must stay unique within this class.
        /// </summary>
        private const string JsonKeyVersionSNO = "V";
        private const string JsonKeyActualRuntimeForSNAPIRT = "AR";
        private const string JsonKeyClientTimeMSec = "CT";
        private const string JsonKeyContentHashCodeDJB2 = "CH";
        private const string JsonKeyContentZoneDictionary = "ZD";
        private const string JsonKeyHostCollectionDictionary = "HD";
        private const string JsonKeyWireTimeMSec = "WT";

        /// <summary>
        /// Byte keys for CPMember: the version is key 0 and the other members take 1 through 6, one
        /// key per property.
        /// </summary>
        private const byte ByteKeyActualRuntimeForSNAPIRT = 1;
        private const byte ByteKeyClientTimeMSec = 2;
        private const byte ByteKeyContentHashCodeDJB2 = 3;
        private const byte ByteKeyContentZoneDictionary = 4;
        private const byte ByteKeyHostCollectionDictionary = 5;

        private const byte ByteKeyVersionSNO = 0;
        private const byte ByteKeyWireTimeMSec = 6;

        /// <summary>
        /// Version parameter seeded with CurrentVersionValueSNO. Randomize passes it to RandomByte
        /// and assigns the result through the validating VersionSNO setter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionSNO = new RandomizeParameter(RandomizeVersionSNOKey, CurrentVersionValueSNO);

        private static readonly RandomizeParameter RandomizeActualRuntimeForSNAPIRT =
            new RandomizeParameter(RandomizeActualRuntimeForSNAPIRTKey, 0, 100);

        private static readonly RandomizeParameter RandomizeClientTimeMSec = new RandomizeParameter(RandomizeClientTimeMSecKey, 0, 1000);

        /// <summary>
        /// Alphanumeric string of length 32, which matches the limit of 32 passed to
        /// ConfigParameter.SetMember in the ContentHashCode setter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeContentHashCode =
            new EnglishStringRandomizeParameter(RandomizeContentHashCodeKey, RandomizeStringCase.Alphanumeric, 32);

        private static readonly RandomizeParameter RandomizeContentHashCodeDJB2 = new RandomizeParameter(RandomizeContentHashCodeDJB2Key, int.MaxValue, long.MaxValue);

        private static readonly RandomizeParameter RandomizeHasActualRuntimeForSNAPIRT = new RandomizeParameter(RandomizeHasActualRuntimeForSNAPIRTKey,
            0, 0, 0, 0, 1);

        private static readonly RandomizeParameter RandomizeHasContentHashCode = new BooleanRandomizeParameter(RandomizeHasContentHashCodeKey);

        protected static readonly RandomizeParameter RandomizeHasContentZoneData = new RandomizeParameter(RandomizeHasContentZoneDataKey, 0, 0, 0, 0, 1);

        protected static readonly RandomizeParameter RandomizeHasHostCollectionData = new RandomizeParameter(RandomizeHasHostCollectionDataKey, 0, 0, 0, 0, 1);

        /// <summary>
        /// Wire time bounds of 1000 and 30 * 1000 = 30000 msec, handed to RandomInt.
        /// </summary>
        private static readonly RandomizeParameter RandomizeWireTimeMSec = new RandomizeParameter(RandomizeWireTimeMSecKey, 1000, 30 * 1000);

        #endregion Constants

        #region Attributes

        private DateTime? _actualRuntimeForSNAPIRT;

        private int _clientTimeMSec;

        /// <summary>
        /// Text hash stored by versions 1 to 3. From version 4 the binary form carries
        /// _contentHashCodeDJB2 instead.
        /// </summary>
        private string _contentHashCode;
        private SyntheticNodeContentZoneDictionary _contentZoneDictionary;
        private SyntheticNodeHostCollectionDictionary _hostCollectionDictionary;
        private UInt64? _contentHashCodeDJB2;

        /// <summary>
        /// Filled only by PopulateTagTypes. It is not written or read by Write/Read.
        /// </summary>
        private SyntheticNodeTagTypeDictionary _tagTypeDictionary;

        private int _wireTimeMSec;

        #endregion Attributes

        #region Start-DataMembers

        [CPMember(ByteKeyVersionSNO, JsonKey = JsonKeyVersionSNO, CurrentVersion = CurrentVersionValueSNO)]
        public byte VersionSNO
        {
            get => _versionSNO;
            // Assignments go through ValidateVersionForReading against CurrentVersionValueSNO, so
            // Read, Randomize and SetToLatestVersion all pass through this check.
            set => _versionSNO = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSNO);
        }

        #endregion Start-DataMembers

        /// <summary>
        /// Initialised so a new object is already at the current version before Read or Randomize
        /// runs.
        /// </summary>
        private byte _versionSNO = CurrentVersionValueSNO;

        public byte VersionSNOForUnitTest
        {
            get => _versionSNO;
            // Writes the backing field directly and skips ValidateVersionForReading, so tests can
            // set any byte.
            set => _versionSNO = value;
        }

        #region Actual-DataMembers

        [CPMember(ByteKeyActualRuntimeForSNAPIRT, JsonKey = JsonKeyActualRuntimeForSNAPIRT)]
        [DataMember]
        public DateTime? ActualRuntimeForSNAPIRT
        {
            get => _actualRuntimeForSNAPIRT;
            set => _actualRuntimeForSNAPIRT = value;
        }

        [CPMember(ByteKeyClientTimeMSec, JsonKey = JsonKeyClientTimeMSec)]
        [DataMember]
        public int ClientTimeMSec
        {
            get => _clientTimeMSec;
            set => _clientTimeMSec = value;
        }

        /// <summary>
        /// Transaction variants are virtual; in this class each simply returns the plain value.
        /// GetAlertResponseTime picks ContentZoneDictionaryTransaction when forceTransactionValue
        /// is true.
        /// </summary>
        public virtual int ClientTimeMSecTransaction => ClientTimeMSec;

        [CPMember(ByteKeyContentZoneDictionary, JsonKey = JsonKeyContentZoneDictionary)]
        [DataMember]
        public SyntheticNodeContentZoneDictionary ContentZoneDictionary
        {
            get => _contentZoneDictionary;
            set => _contentZoneDictionary = value;
        }

        public virtual SyntheticNodeContentZoneDictionary ContentZoneDictionaryTransaction => ContentZoneDictionary;

        /// <summary>
        /// A null dictionary counts as zero entries, so callers need no null check.
        /// </summary>
        public int CountContentZones => _contentZoneDictionary != null ? _contentZoneDictionary.Count : 0;

        public int CountHostCollections => _hostCollectionDictionary != null ? _hostCollectionDictionary.Count : 0;

        public bool HasContentZones => _contentZoneDictionary != null && 0 < _contentZoneDictionary.Count;

        public bool HasHostCollections => _hostCollectionDictionary != null && 0 < _hostCollectionDictionary.Count;

        [CPMember(ByteKeyHostCollectionDictionary, JsonKey = JsonKeyHostCollectionDictionary)]
        [DataMember]
        public SyntheticNodeHostCollectionDictionary HostCollectionDictionary
        {
            get => _hostCollectionDictionary;
            set => _hostCollectionDictionary = value;
        }

        /// <summary>
        /// IgnoreDataMember and no CPMember keep tag types out of both contracts.
        /// </summary>
        [IgnoreDataMember]
        public SyntheticNodeTagTypeDictionary TagTypeDictionary
        {
            get => _tagTypeDictionary;
            set => _tagTypeDictionary = value;
        }

        [CPMember(ByteKeyWireTimeMSec, JsonKey = JsonKeyWireTimeMSec)]
        [DataMember]
        public int WireTimeMSec
        {
            get => _wireTimeMSec;
            set => _wireTimeMSec = value;
        }

        public virtual int WireTimeMSecTransaction => WireTimeMSec;

        #endregion Actual-DataMembers

        #region Access-DataMembers

        [DataMember]
        public override string ContentHashCode
        {
            get => _contentHashCode;
            // The setter goes through ConfigParameter.SetMember with the limit 32 and the
            // randomize key rather than assigning directly.
            set => ConfigParameter.SetMember(ref _contentHashCode, value, 32, RandomizeContentHashCodeKey);
        }

        /// <summary>
        /// The DJB2 hash has a CPMember key but no DataMember, while the text hash has the reverse.
        /// </summary>
        [CPMember(ByteKeyContentHashCodeDJB2, JsonKey = JsonKeyContentHashCodeDJB2)]
        public override UInt64? ContentHashCodeDJB2
        {
            get => _contentHashCodeDJB2;
            set => _contentHashCodeDJB2 = value;
        }

        /// <summary>
        /// In this class this equals TotalTimeMSec. The zone, tag and host population methods use
        /// it as the total duration passed to FinalizeResults.
        /// </summary>
        public virtual int DocumentCompleteOrTotalTimeMSec => TotalTimeMSec;

        public virtual int DocumentCompleteOrTotalTimeMSecTransaction => DocumentCompleteOrTotalTimeMSec;

        public virtual bool HasContentZonesTransaction => HasContentZones;

        public virtual bool HasHostCollectionsTransaction => HasHostCollections;

        #endregion Access-DataMembers

        #region Construction

        public SyntheticNodeSingleObjectTestResultsData()
        {
        }

        /// <param name="applySyntheticNodeMachineName"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public SyntheticNodeSingleObjectTestResultsData(bool applySyntheticNodeMachineName) : base(applySyntheticNodeMachineName)
        {
        }

        /// <param name="copyFrom"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public SyntheticNodeSingleObjectTestResultsData(SyntheticNodeSingleObjectTestResultsData copyFrom)
            : base(copyFrom)
        {
            // Scalars are assigned as they are. Each dictionary below is rebuilt through its own
            // constructor from the source's when present and stays null otherwise.
            _versionSNO = copyFrom._versionSNO;

            _actualRuntimeForSNAPIRT = copyFrom._actualRuntimeForSNAPIRT;
            _clientTimeMSec = copyFrom._clientTimeMSec;
            _contentHashCode = copyFrom._contentHashCode;
            _contentHashCodeDJB2 = copyFrom._contentHashCodeDJB2;
            _wireTimeMSec = copyFrom._wireTimeMSec;

            if (copyFrom._contentZoneDictionary != null)
                _contentZoneDictionary = new SyntheticNodeContentZoneDictionary(copyFrom._contentZoneDictionary);

            if (copyFrom._hostCollectionDictionary != null)
                _hostCollectionDictionary = new SyntheticNodeHostCollectionDictionary(copyFrom._hostCollectionDictionary);
        }

        #endregion Construction

        #region Static

        /// <param name="version"></param>
        /// <param name="parameters"></param>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Base parameters are always requested at version 1, whatever version is asked for
            // here. RandomizeUtility then applies the requested version against
            // CurrentVersionValueSNO under RandomizeVersionSNOKey.
            IDictionary<string, RandomizeParameter> output = BaseSyntheticNodeTestResultsData.GetVersionParameters(1, parameters);

            return RandomizeUtility.GetVersionParameters(version, output, CurrentVersionValueSNO, RandomizeVersionSNOKey);
        }

        #endregion Static

        #region IPersistable

        /// <param name="writer"></param>
        public override void Write(BinaryWriter writer)
        {
            // Base fields come first, and Read consumes them in the same order, so the two methods
            // must change together.
            base.Write(writer);

            // The byte written is what ValidateVersionForWriting returns. Because it takes
            // _versionSNO by ref, the gates below test the field as it stands after that call.
            writer.Write(ValidateVersionForWriting(ref _versionSNO, CurrentVersionValueSNO));

            // Versions 4 and up store the nullable DJB2 hash and earlier ones the text hash; only
            // one of the two is written.
            if (3 < _versionSNO)
                BinaryFileUtility.WriteNullable(writer, _contentHashCodeDJB2);
            else
                BinaryFileUtility.WriteVarString1(writer, _contentHashCode);

            // Each later gate nests in the earlier one. Version 1 writes only the text hash.
            // Version 3 writes the text hash, both dictionaries and the wire and client times,
            // with no runtime. Version 5 writes the DJB2 hash, both dictionaries, both times and
            // the runtime.
            if (1 < _versionSNO)
            {
                BinaryFileUtility.WriteObject(writer,
                    _contentZoneDictionary);

                BinaryFileUtility.WriteObject(writer,
                    _hostCollectionDictionary);

                if (2 < _versionSNO)
                {
                    // Wire time comes before client time, and Read takes them in this order.
                    writer.Write(_wireTimeMSec);
                    writer.Write(_clientTimeMSec);

                    if (4 < _versionSNO)
                    {
                        BinaryFileUtility.WriteNullable(writer, _actualRuntimeForSNAPIRT);
                    }
                }
            }
        }

        /// <param name="reader"></param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Assigned through the property, so ValidateVersionForReading handles the stream's
            // version before any gated field is read.
            VersionSNO = reader.ReadByte();

            // Mirrors Write: the DJB2 hash for version 4 and up, the text hash otherwise. The
            // other hash field is not touched.
            if (3 < _versionSNO)
                BinaryFileUtility.ReadNullable(reader, out _contentHashCodeDJB2);
            else
                BinaryFileUtility.ReadVarString1(reader, ref _contentHashCode);

            // Fields behind a gate the stream's version does not reach are not assigned. A reused
            // object therefore keeps its previous values for them unless Clear ran first.
            if (1 < _versionSNO)
            {
                BinaryFileUtility.ReadObject(reader, ref _contentZoneDictionary, false);

                BinaryFileUtility.ReadObject(reader, ref _hostCollectionDictionary, false);

                if (2 < _versionSNO)
                {
                    _wireTimeMSec = reader.ReadInt32();
                    _clientTimeMSec = reader.ReadInt32();

                    if (4 < _versionSNO)
                    {
                        BinaryFileUtility.ReadNullable(reader, out _actualRuntimeForSNAPIRT);
                    }
                }
            }
        }

        #endregion IPersistable

        #region POD

        public override void Clear()
        {
            base.Clear();

            // Resets the fields this class persists; VersionSNO and _tagTypeDictionary keep their
            // values.
            _actualRuntimeForSNAPIRT = null;
            _clientTimeMSec = 0;

            _contentHashCode = null;
            _contentHashCodeDJB2 = null;
            _contentZoneDictionary = null;
            _hostCollectionDictionary = null;
            _wireTimeMSec = 0;
        }

        /// <returns></returns>
        public override object Clone()
        {
            // Delegates to the copy constructor, so a clone gets dictionaries constructed from
            // this object's.
            return new SyntheticNodeSingleObjectTestResultsData(this);
        }

        /// <param name="other"></param>
        /// <returns></returns>
        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
        {
            // Any other derived type compares unequal here, even with equal base fields.
            return other is SyntheticNodeSingleObjectTestResultsData c && Equals(c);
        }

        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(SyntheticNodeSingleObjectTestResultsData other)
        {
            // The text hash counts only below version 4, where it is the stored hash; from version
            // 4 only the DJB2 hash is compared. Tag types are not part of equality.
            bool output = base.Equals(other)

                          && _versionSNO.Equals(other._versionSNO)

                          && ObjectUtility.Equals(_actualRuntimeForSNAPIRT, other._actualRuntimeForSNAPIRT)

                          && _clientTimeMSec.Equals(other._clientTimeMSec)

                          && (4 <= _versionSNO || string.Equals(_contentHashCode, other._contentHashCode))

                          && ObjectUtility.Equals(_contentHashCodeDJB2, other._contentHashCodeDJB2)

                          && _wireTimeMSec.Equals(other._wireTimeMSec)

                          && ObjectUtility.Equals(_contentZoneDictionary, other._contentZoneDictionary)
                          && ObjectUtility.Equals(_hostCollectionDictionary, other._hostCollectionDictionary);

            return output;
        }

        /// <param name="parameters"></param>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            // The version is picked first, so the gates below match what Write would emit for it.
            VersionSNO = RandomizeUtility.RandomByte(parameters, RandomizeVersionSNO);

            // One random boolean decides whether any hash is set. Which field receives it follows
            // the same version-4 split as Write.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasContentHashCode))
            {
                if (3 < _versionSNO)
                    _contentHashCodeDJB2 = RandomizeUtility.RandomULong(parameters, RandomizeContentHashCodeDJB2);
                else
                    ContentHashCode = RandomizeUtility.RandomString(parameters, RandomizeContentHashCode);
            }

            // Each dictionary has its own flag, and neither is assigned here when its flag is
            // false.
            if (1 < _versionSNO)
            {
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasContentZoneData))
                    _contentZoneDictionary = RandomizeUtility.RandomizeObject<SyntheticNodeContentZoneDictionary>(parameters);

                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasHostCollectionData))
                    _hostCollectionDictionary = RandomizeUtility.RandomizeObject<SyntheticNodeHostCollectionDictionary>(parameters);

                if (2 < _versionSNO)
                {
                    // From version 3 both times are always assigned, within their parameter
                    // bounds.
                    _wireTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeWireTimeMSec);
                    _clientTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeClientTimeMSec);

                    if (4 < _versionSNO)
                    {
                        // The runtime is set only from version 5 and only when its own flag comes
                        // up true.
                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasActualRuntimeForSNAPIRT))
                            _actualRuntimeForSNAPIRT = RandomizeUtility.RandomDateTime(parameters, RandomizeActualRuntimeForSNAPIRT);
                    }
                }
            }
        }

        #endregion POD

        #region ITimingTestResults

        /// <returns></returns>
        public virtual SyntheticNodeWaterfallMetric GetDebugOnErrorFirstChildFailure() => null;

        #endregion ITimingTestResults

        #region BaseTimingTestResultsData

        /// <returns></returns>
        public override BaseSyntheticNodeRawData CreateRawData() => new SyntheticNodeSingleObjectRawData();

        #endregion BaseTimingTestResultsData

        #region Content Zone

        /// <param name="test"></param>
        /// <returns></returns>
        public virtual bool PopulateContentZones(SyntheticNodeTest test)
        {
            // Returns whether the regex stopwatch was still running after zone matching.
            // CheckContentZonesHostCollections logs false as a timeout.
            int divisionId = test.DivisionId;

            // A missing FeederContentZoneJob instance is treated like an empty list.
            IList<FeederContentZone> list = FeederContentZoneJob.Instance?.List;

            bool hasContentZones = list != null && 0 < list.Count;
            // With no feeder zones and no self-versus-third-party split there is nothing to build.
            // The dictionary is dropped and true is returned, so no timeout is reported.
            if (!hasContentZones && !test.DoSelfVersusThirdPartyZones)
            {
                _contentZoneDictionary = null;
                return true;
            }

            int totalowaspduration = DocumentCompleteOrTotalTimeMSec;

            IList<int> invalidContentZoneIds = new List<int>();

            _contentZoneDictionary = new SyntheticNodeContentZoneDictionary();

            SyntheticNodeWaterfallMetric metric = PageMetric;

            // The self-zone pass and the feeder-zone pass share one stopwatch, so its state after
            // both passes decides the return value.
            StopWatch stopWatch = SyntheticNodeUtility.CreateRegexStopWatchZoneHost();

            // The self zone is applied before the feeder zones, using the regexes prepared by the
            // caller.
            if (test.DoSelfVersusThirdPartyZones)
                metric.ApplySelfZoneToContentZoneDictionary(test, _contentZoneDictionary, stopWatch);

            if (hasContentZones)
            {
                // Feeder zones are matched using the division id and the total duration taken
                // above.
                metric.ApplyToContentZoneDictionary(list, invalidContentZoneIds, _contentZoneDictionary, divisionId, totalowaspduration, stopWatch);
            }

            // Captured before FinalizeResults, so only the matching passes affect the result.
            bool isRunning = stopWatch.IsRunning();

            _contentZoneDictionary.FinalizeResults(totalowaspduration);

            int count = _contentZoneDictionary.Count;
            // && binds tighter than ||. The dictionary is dropped when it is empty, or when it has
            // exactly one entry and [0] is non-null. In both cases the metric's associated zone
            // ids are cleared too.
            if (count == 0 || 1 == count && _contentZoneDictionary[0] != null)
            {
                _contentZoneDictionary = null;
                metric.ClearAssociatedContentZoneIds();
            }

            return isRunning;
        }

        #endregion Content Zone

        #region Tag Types

        /// <param name="clearDomains">
        ///     this is to capture the possibility of one domain to many unique zone tag combinations - basically coming into play during
        ///     recovery and looking at historical values where that was not the case
        /// </param>
        public virtual void PopulateTagTypes(bool clearDomains)
        {
            // A fresh tag type dictionary is built from the page metric on every call and
            // finalized with the total duration. It is kept only in memory.
            int totalowaspduration = DocumentCompleteOrTotalTimeMSec;

            _tagTypeDictionary = new SyntheticNodeTagTypeDictionary();

            SyntheticNodeWaterfallMetric page = PageMetric;

            page.ApplyToTagTypeDictionary(_tagTypeDictionary);

            _tagTypeDictionary.FinalizeResults(totalowaspduration);
        }

        #endregion Tag Types

        #region Host Collections

        /// <param name="clearDomains">
        ///     this is to capture the possibility of one domain to many unique host collection combinations - basically coming into play during
        ///     recovery and looking at historical values where that was not the case
        /// </param>
        /// <returns></returns>
        public virtual bool PopulateHostCollections(bool clearDomains)
        {
            // The blacklist list is null when the job has no instance and is passed on as it is.
            IList<FeederHostCollectionBlacklist> list = FeederHostCollectionBlacklistJob.Instance?.List;

            int totalowaspduration = DocumentCompleteOrTotalTimeMSec;

            // Always replaced with a new dictionary, so earlier host results are discarded.
            _hostCollectionDictionary = new SyntheticNodeHostCollectionDictionary();

            StopWatch stopWatch = SyntheticNodeUtility.CreateRegexStopWatchZoneHost();

            PageMetric.ApplyToHostCollectionDictionary(list, _hostCollectionDictionary, totalowaspduration, stopWatch);

            bool isRunning = stopWatch.IsRunning();

            // FinalizeResults receives _wireTimeMSec and _clientTimeMSec by ref; this is where
            // this method can set those two values.
            _hostCollectionDictionary.FinalizeResults(totalowaspduration, ref _wireTimeMSec, ref _clientTimeMSec);

            int count = _hostCollectionDictionary.Count;
            // An empty result is stored as null, which HasHostCollections, CountHostCollections
            // and Write all accept.
            if (count == 0)
                _hostCollectionDictionary = null;

            return isRunning;
        }

        #endregion Host Collections

        #region Feeder/Base

        /// <param name="alertGroupItem"></param>
        /// <param name="forceTransactionValue"></param>
        /// <returns></returns>
        public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            int? output;
            output = null;

            // Until the page metric is fully loaded no value is reported, not even the base
            // class's.
            if (!PageMetric.IsLoadedFull)
                return output;

            // Without a metric type the base class decides.
            if (!alertGroupItem.MetricTypeId.HasValue)
            {
                output = base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
                return output;
            }

            SyntheticNodeContentZoneDictionary contentzonedictionary;
            SyntheticNodeContentZoneData contentzonedata;

            switch (alertGroupItem.MetricTypeId.Value)
            {
                // Client and wire time come from the stored values, never from the Transaction
                // variants. Only the two DOM cases honour forceTransactionValue.
                case (byte) AvailablePartitionTestReportMetricType.ClientTimePage:
                    output = ClientTimeMSec;
                    break;
                case (byte) AvailablePartitionTestReportMetricType.DomImpactedByThirdParty:

                    // Only an explicit true selects the transaction dictionary; false and null
                    // both use the plain one.
                    contentzonedictionary = forceTransactionValue == true
                                                ? ContentZoneDictionaryTransaction
                                                : ContentZoneDictionary;

                    // ReSharper disable once UseNullPropagation
                    if (contentzonedictionary != null)
                    {
                        // A missing dictionary or a missing third-party zone leaves the result
                        // null.
                        contentzonedata = contentzonedictionary.GetZoneThirdParty();
                        if (contentzonedata != null)
                            output = contentzonedata.ImpactTimeMSec;
                    }

                    break;
                case (byte) AvailablePartitionTestReportMetricType.DomImpactedByThisZone:

                    contentzonedictionary = forceTransactionValue == true
                                                ? ContentZoneDictionaryTransaction
                                                : ContentZoneDictionary;

                    // ReSharper disable once UseNullPropagation
                    if (contentzonedictionary != null)
                    {
                        // Same lookup as the third-party case, but for the self zone.
                        contentzonedata = contentzonedictionary.GetZoneSelf();
                        if (contentzonedata != null)
                            output = contentzonedata.ImpactTimeMSec;
                    }

                    break;
                case (byte) AvailablePartitionTestReportMetricType.WireTimePage:
                    output = _wireTimeMSec;
                    break;
                // Metric types not listed here fall back to the base class.
                default:
                    output = base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
                    break;
            }

            return output;
        }

        public override void ValidateVersion()
        {
            base.ValidateVersion();

            // Checks VersionSNO against CurrentVersionValueSNO after the base check, then lets
            // each non-null dictionary validate its own version.
            BinaryFileUtility.ValidateVersion(this, "VersionSNO", VersionSNO, CurrentVersionValueSNO);

            _contentZoneDictionary?.ValidateVersion();
            _hostCollectionDictionary?.ValidateVersion();
        }

        public override void SetToLatestVersion()
        {
            base.SetToLatestVersion();

            // Goes through the validating setter. The nested dictionaries are not changed here.
            VersionSNO = CurrentVersionValueSNO;
        }

        /// <param name="address"></param>
        /// <returns></returns>
        public override IEnumerable<int> GetStackMapServicesForAdditionalMonitor(IPAddress address) =>
            PageMetric?.SetStackMapServicesUsed;

        #endregion Feeder/Base

        #region IMonitor

        /// <param name="writer"></param>
        protected override void GetMonitorContent(HtmlWriter writer)
        {
            MonitorFormat format = MonitorFormat.None;

            base.GetMonitorContent(writer);

            // The DJB2 hash is shown when present and the text hash only as a fallback. Neither
            // row appears when both are empty.
            if (_contentHashCodeDJB2 != null)
                writer.TableKeyValueRecord($"Single-Object-Hash-Code-DJB2", _contentHashCodeDJB2.Value);
            else if (!string.IsNullOrEmpty(_contentHashCode))
                writer.TableKeyValueRecord($"Single-Object-Hash-Code", _contentHashCode);

            // Both dictionary tables use MonitorFormat.None.
            if (_contentZoneDictionary != null)
            {
                writer.TableKeyValueRecord("Content-Zones", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _contentZoneDictionary));
            }

            if (_hostCollectionDictionary != null)
            {
                writer.TableKeyValueRecord("Host-Collections", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _hostCollectionDictionary));
            }

            // Client time is shown only together with a positive wire time, so a client time on a
            // zero wire time does not appear.
            if (0 < _wireTimeMSec)
            {
                writer.TableKeyValueRecord("Wire-Time (msec)", _wireTimeMSec);
                writer.TableKeyValueRecord("Client-Time (msec)", _clientTimeMSec);
            }

            if (_actualRuntimeForSNAPIRT != null)
            {
                writer.TableKeyValueRecord("Actual-Runtime-For-SNAPIRT", _actualRuntimeForSNAPIRT.Value.GetString(DateTimeUtility.Format.DateTimeMilliseconds));
            }
        }

        #endregion IMonitor

        /// <param name="test"></param>
        /// <param name="isVerifyOnError"></param>
        /// <param name="log"></param>
        public void CheckContentZonesHostCollections(SyntheticNodeTest test, bool isVerifyOnError, ILogger log)
        {
            // Nothing is populated for results that are not logable.
            if (!IsLogable)
                return;

            // The stopwatch and the common info string exist only when ShowZoneHostProcessingTime
            // is on. Otherwise both stay null and nothing is logged.
            StopWatch stopWatch = SyntheticNodeUtility.ShowZoneHostProcessingTime ? new StopWatch() : null;

            string commonInfo = stopWatch != null ? test.GetCommonInfo() : null;

            double? spanZone;
            spanZone = null;

            // Starts true, so a skipped zone pass is never reported as a timeout.
            bool isRunningZone = true;

            // Self-zone regexes are prepared before PopulateContentZones uses them. With no
            // configured pattern, NameFinal is passed; otherwise null is passed.
            if (!isVerifyOnError && test.DoSelfVersusThirdPartyZones)
                test.PrepareSelfZoneRegexes(string.IsNullOrEmpty(test.SelfZonePattern)
                                                ? NameFinal
                                                : null);

            // Zones are computed only outside verify-on-error. Otherwise spanZone stays null,
            // which selects the shorter log line.
            if (!isVerifyOnError)
            {
                stopWatch?.Start();
                isRunningZone = PopulateContentZones(test);
                if (stopWatch != null) spanZone = stopWatch.Stop();
            }

            // Restarting the stopwatch makes the logged host span cover only
            // PopulateHostCollections.
            stopWatch?.Start();
            // Host collections are built even in verify-on-error mode, so FinalizeResults can
            // still update the wire and client times. Only the dictionary itself is then dropped.
            bool isRunningHost = PopulateHostCollections(false);

            if (isVerifyOnError)
                _hostCollectionDictionary = null;

            if (stopWatch != null && log != null)
            {
                // Both spans are printed with three decimals, each followed by " (timeout)" when
                // its stopwatch had stopped running.
                if (spanZone != null)
                {
                    log.Info($"CheckContentZonesHostCollections - {commonInfo}, host_span={stopWatch.Stop():f3}{(isRunningHost ? string.Empty : " (timeout)")}, zone_span={spanZone.Value:f3}{(isRunningZone ? string.Empty : " (timeout)")}");
                }
                else
                {
                    log?.Info($"CheckContentZonesHostCollections - {commonInfo}, host_span={stopWatch.Stop():f3}{(isRunningHost ? string.Empty : " (timeout)")}");
                }
            }
        }
    }
}
