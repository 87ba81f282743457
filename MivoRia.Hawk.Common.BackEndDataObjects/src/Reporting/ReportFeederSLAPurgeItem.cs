/*
 * Holds one SLA purge rule (name, division id, flag bits and a list of match records) and decides
 * whether a given object falls under it. Instances are built from a database row, copied, read
 * from or written to a JSON dictionary, or filled with random values; each path sets the same four
 * fields after the base class has handled its own part. IsMatch and IsCustomDataMatch walk the
 * match records in order and accept the first record that matches and also belongs to this rule's
 * division. Match records are not loaded by the row constructor; they are added afterwards through
 * AddMatchRecord, which keeps the list within MaxMatchRecords.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
    [DataContract()]
    public class ReportFeederSLAPurgeItem : ReportFeederDataIntervalBase, System.IEquatable<ReportFeederSLAPurgeItem>, IName
    {


        /// <summary>
        /// Version stored under RandomizeSLAPurgeVersionKey by GetVersionParameters, on top of the
        /// base class version.
        /// </summary>
        public const byte CurrentSLAPurgeVersionValue = 1;

        public const string ClassName = nameof(ReportFeederSLAPurgeItem);
        /// <summary>
        /// Each key is prefixed with the class name, so this type's parameters stay apart from the
        /// base class entries in the same parameter dictionary.
        /// </summary>
        public const string RandomizeSLAPurgeVersionKey = ClassName + ".SLAPurgeVersion";
        public const string RandomizeBitFlagKey = ClassName + ".BitFlags";
        public const string RandomizeCountMatchRecordsKey = ClassName + ".CountMatchRecords";

        public const string RandomizeDivisionIdKey = ClassName + ".DivisionId";

        public const string RandomizeNameKey = ClassName + ".Name";

        /// <summary>
        /// Cap on the match list: AddMatchRecord refuses to grow past it and Read passes it as
        /// maxCount; the Name setter also hands this value to SetMember.
        /// </summary>
        private const int MaxMatchRecords = 255;

        /// <summary>
        /// Short JSON keys shared by Write and Read; renaming one on only one side would make
        /// stored items load without that field.
        /// </summary>
        private const string JsonKeyBitFlags = "BF";

        private const string JsonKeyDivisionId = "D";

        private const string JsonKeyName = "N";

        private const string JsonKeyListMatchRecords = "LMR";

        #region Randomizer
        private static readonly RandomizeParameter RandomizeSLAPurgeVersion = new RandomizeParameter(RandomizeSLAPurgeVersionKey, 1);
        /// <summary>
        /// Randomized flags stay in 0..1, match record counts in 1..100 and division ids in 1..100.
        /// </summary>
        private static readonly RandomizeParameter RandomizeBitFlag = new RandomizeParameter(RandomizeBitFlagKey, 0, 1);
        private static readonly RandomizeParameter RandomizeCountMatchRecords = new RandomizeParameter(RandomizeCountMatchRecordsKey, 1, 100);
        private static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 1, 100);
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, 1, 10);
        #endregion


        private AvailableSLAPurgeItemFlags _bitFlags;
        private int _divisionId;
        /// <summary>
        /// Stays null until a record is added, a non-empty source is copied, or Read fills it;
        /// CountMatchRecords treats null as zero.
        /// </summary>
        private List<ReportFeederDataIntervalMatch> _listMatchRecords;
        private string _name;

        #region public properties

        [DataMember]
        public AvailableSLAPurgeItemFlags BitFlags { get => _bitFlags; set => _bitFlags = value; }
        /// <summary>
        /// Derived from the list and not a DataMember, so it is never serialized separately and
        /// cannot disagree with the list.
        /// </summary>
        public int CountMatchRecords => _listMatchRecords?.Count ?? 0;

        [DataMember]
        public int DivisionId { get => _divisionId; set => _divisionId = value; }

        [DataMember]
        public List<ReportFeederDataIntervalMatch> ListMatchRecords { get => _listMatchRecords; set => _listMatchRecords = value; }

        [DataMember]
        public string Name { get { return _name; } set { ConfigParameter.SetMember(ref _name, value ?? string.Empty, MaxMatchRecords, RandomizeNameKey, ConfigParameter.SetMemberOptions.None); } }
        public bool PurgeFailedRunsOnly
        {
            // True when the PurgeFailedRunsOnly bit is set, whatever other bits hold; the setter
            // changes only that bit.
            get => (_bitFlags & AvailableSLAPurgeItemFlags.PurgeFailedRunsOnly) > 0;
            set
            {
                if (value)
                    _bitFlags |= AvailableSLAPurgeItemFlags.PurgeFailedRunsOnly;
                else
                    _bitFlags &= ~AvailableSLAPurgeItemFlags.PurgeFailedRunsOnly;
            }
        }


        #endregion


        #region constructor and clone


        public ReportFeederSLAPurgeItem()
        {
        }

        public ReportFeederSLAPurgeItem(int id) : base(id)
        {
        }

        /// <summary>
        /// Builds the rule from its database row without match records;
        /// ReportFeederSLAPurgeItemJob.LoadAssociatedData adds them later for active items.
        /// </summary>
        public ReportFeederSLAPurgeItem(MivoRia.Hawk.Common.DataObjectsEF.SLAPurgeItem data) : base(data)
        {
            Name = data.Name;
            _divisionId = data.DivisionId;
            // The row's integer flag column is cast straight to the enum, so unknown bits are kept
            // as they are.
            _bitFlags = (AvailableSLAPurgeItemFlags)data.SLAPurgeItemBitFlags;
        }

        public ReportFeederSLAPurgeItem(ReportFeederSLAPurgeItem copyFrom) : base(copyFrom)
        {
            _name = copyFrom._name;
            _divisionId = copyFrom._divisionId;
            _bitFlags = copyFrom._bitFlags;
            // The copy gets its own list, so adding records to the clone leaves the source's list
            // unchanged; with no records the list stays null.
            int count = copyFrom.CountMatchRecords;
            if (count > 0)
            {
                _listMatchRecords = new List<ReportFeederDataIntervalMatch>(count);
                for (int i = 0; i < count; i++)
                {
                    _listMatchRecords.Add(copyFrom._listMatchRecords[i]);
                }
            }
        }

        #endregion


        #region implementation of ReportFeederDataIntervalBase


        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // The base class parameters are always fetched at version 3, independent of the
            // requested version; only this class's own version key follows the argument.
            IDictionary<string, RandomizeParameter> parametersResults = ReportFeederDataIntervalBase.GetVersionParameters(3, parameters);
            parametersResults = RandomizeUtility.GetVersionParameters(version, parametersResults, CurrentSLAPurgeVersionValue, RandomizeSLAPurgeVersionKey);
            return parametersResults;
        }

        public override object Clone() => new ReportFeederSLAPurgeItem(this);

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var builder = new JsonSerializationBuilder(writer);
            // The base fields are written into the same dictionary first, so the short keys here
            // must not clash with the base class keys.
            base.Write(writer);
            builder
                .AddEntry(JsonKeyName, _name)
                .AddEntry(JsonKeyDivisionId, _divisionId, 0)
                .AddEntry(JsonKeyListMatchRecords, _listMatchRecords)
                .AddEntry(JsonKeyBitFlags, (int)_bitFlags, 0);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var deserializer = new JsonDeserializer(reader);
            base.Read(reader);
            // Name goes through the setter, so a missing entry ends up as an empty string rather
            // than null.
            Name = deserializer.GetString(JsonKeyName);
            _divisionId = deserializer.GetInt(JsonKeyDivisionId, 0);
            _bitFlags = (AvailableSLAPurgeItemFlags)deserializer.GetByte(JsonKeyBitFlags, 0);
            // The returned value is discarded; at most MaxMatchRecords entries are read into the
            // list.
            _ = deserializer.GetListWithObjects(JsonKeyListMatchRecords, out _listMatchRecords, maxCount: MaxMatchRecords);
        }
        public override string GetMonitorContent(MonitorFormat format)
        {
            var ret = new HtmlWriter();
            ret.Append(base.GetMonitorContent(format));
            ret.TableKeyValueRecord("Name", _name);
            ret.TableKeyValueRecord("Division-Id", MonitorQuerySingleton.GetMonitorAnchor(ReportFeederDivisionJob.Instance, _divisionId));
            ret.TableKeyValueRecord("Bit-Flags", EnumerationUtility.GetBitFlagsString<AvailableSLAPurgeItemFlags>((int)_bitFlags, false, true));
            // The match record table is shown only when the list holds at least one record.
            if (CountMatchRecords > 0)
            {
                ret.TableKeyValueRecord("Match-Records", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listMatchRecords));
            }
            return ret.ToString();
        }
        #endregion

        #region equal
        public bool Equals(ReportFeederSLAPurgeItem other)
        {
            // Counts are compared before the elements, so the loop below can index both lists
            // safely; a null list and an empty list both count 0 and compare equal.
            bool bEquals = base.Equals(other) && _bitFlags.Equals(other._bitFlags)
                && string.Equals(_name, other._name) 
                && _divisionId.Equals(other._divisionId)
                && CountMatchRecords.Equals(other.CountMatchRecords);

            if (bEquals)
            {
                int countMatchRecords = CountMatchRecords;

                // Records are compared by position, so the same records in a different order make
                // the items unequal.
                for (int i = 0; i < countMatchRecords; i++)
                {
                    bEquals = _listMatchRecords[i].Equals(other._listMatchRecords[i]);
                    if (!bEquals)
                        break;
                }
            }

            return bEquals;
        }
        #endregion

        #region public methods


        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            Name = RandomizeUtility.RandomString(parameters,RandomizeName);

            _bitFlags = (AvailableSLAPurgeItemFlags)RandomizeUtility.RandomByte(parameters, RandomizeBitFlag);
            _divisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
            // The list length comes from RandomByte with RandomizeCountMatchRecords, so it falls
            // in 1..100 unless the parameters override that range.
            RandomizeUtility.RandomizeList(ref _listMatchRecords, parameters, RandomizeUtility.RandomByte(parameters, RandomizeCountMatchRecords));
        }


        public override bool IsMatch(AvailableObjectType divisionObjectType, long divisionObjectId, int divisionId,
            int productId, List<int> listFolderIds, long testId)
        {
            // With no match records the loop does not run and the result is false; otherwise the
            // first record that matches and passes ValidateMatchRecord ends the search.
            bool bIsMatch = false;
            int countMatchRecords = CountMatchRecords;
            for (int i = 0; i < countMatchRecords; i++)
            {
                ReportFeederDataIntervalMatch matchRecord = _listMatchRecords[i];
                bIsMatch = matchRecord.IsMatch(divisionObjectType, divisionObjectId, divisionId, productId, listFolderIds, testId);
                if (bIsMatch)
                {
                    // A record that matches is still rejected when its target object does not
                    // belong to this rule's division.
                    bIsMatch = ValidateMatchRecord(matchRecord);
                }
                if (bIsMatch)
                    break;
            }
            return bIsMatch;
        }
        public override bool IsCustomDataMatch(int productId, long testId)
        {
            bool bIsMatch = false;
            int countMatchRecords = CountMatchRecords;

            for (int i = 0; i < countMatchRecords; i++)
            {
                var listMatchRecord = _listMatchRecords[i];
                bIsMatch = listMatchRecord.IsCustomDataMatch(productId, testId);
                if (bIsMatch)
                {
                    // Same division check as in IsMatch; a rejected record lets the loop try the
                    // next one.
                    bIsMatch = ValidateMatchRecord(_listMatchRecords[i]);
                }
                if (bIsMatch)
                    break;
            }
            return bIsMatch;
        }

        public bool AddMatchRecord(ReportFeederDataIntervalMatch matchRecord)
        {
            // The list is created on first use, so the first call always adds; later calls return
            // false and add nothing once MaxMatchRecords records are held.
            bool bAdd = true;
            if (_listMatchRecords == null)
                _listMatchRecords = new List<ReportFeederDataIntervalMatch>();
            else
                bAdd = _listMatchRecords.Count < MaxMatchRecords;

            if (bAdd)
                _listMatchRecords.Add(matchRecord);
            return bAdd;
        }
        #endregion

        #region protected/internal/private methods
        /// <summary>
        /// The header cells must stay in the same order as the Td cells in
        /// GetMonitorContentPivotedNoEndOfRecord, or columns show under the wrong titles.
        /// </summary>
        protected override string GetMonitorHeaderPivotedNoEndOfRecord(MonitorFormat format)
        {
            var ret = new HtmlWriter();
            ret.Th("Name")
                .Th("Division-Id")
                .Th("Bit-Flags")
                .Th("Match-Records");
            return ret.ToString();
        }

        protected override string GetMonitorContentPivotedNoEndOfRecord(MonitorFormat format)
        {
            var ret = new HtmlWriter();
            ret.Td(_name)
                .Td(MonitorQuerySingleton.GetMonitorAnchor(ReportFeederDivisionJob.Instance, _divisionId))
                .Td(EnumerationUtility.GetBitFlagsString<AvailableSLAPurgeItemFlags>((int)_bitFlags, false, true))
                .Td(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listMatchRecords));
            return ret.ToString();
        }

        /// <summary>
        /// Accepts a record only when its object lies in this rule's division; for example, with
        /// _divisionId 7, a Product record whose product has DivisionId 7 passes, one with
        /// DivisionId 8 fails, and a Division record passes only when its ObjectId is 7.
        /// </summary>
        private bool ValidateMatchRecord(ReportFeederDataIntervalMatch matchRecord)
        {
            bool bIsMatch = false;
            long objectId = matchRecord.ObjectId;
            switch (matchRecord.ObjectType)
            {
                case AvailableObjectType.Division:
                    {
                        bIsMatch = _divisionId == objectId;
                    }
                    break;
                case AvailableObjectType.Product:
                    {
                        var productJob = Feeder.FeederProductJob.Instance;
                        // When the product job singleton is not initialized, no product can be
                        // checked and the record is rejected.
                        if (productJob is null)
                            bIsMatch = false;
                        else
                        {
                            // ObjectId is a long but the job is indexed by int; a lookup that
                            // finds nothing rejects the record.
                            var product = productJob[(int)objectId];
                            bIsMatch = product != null && product.DivisionId == _divisionId;
                        }
                    }
                    break;
                case AvailableObjectType.TestFolder:
                    {
                        var folderJob = MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederTestFolderJob.Instance;
                        if (folderJob is null)
                            bIsMatch = false;
                        else
                        {
                            var folder = folderJob[(int)objectId];
                            bIsMatch = folder != null && folder.DivisionId == _divisionId;
                        }
                    }
                    break;
                case AvailableObjectType.TestFlyweight:
                    {
                        var testJob = ReportFeederTestFlyweightJob.Instance;
                        if (testJob is null)
                            bIsMatch = false;
                        else
                        {
                            var test = testJob[(int)objectId];
                            bIsMatch = test != null && test.DivisionId == _divisionId;
                        }
                    }
                    break;
            }
            // Any object type not handled in the switch leaves the result false.
            return bIsMatch;
        }
        #endregion
    }
}
