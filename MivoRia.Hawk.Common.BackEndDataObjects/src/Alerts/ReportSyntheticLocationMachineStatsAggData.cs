namespace MivoRia.Hawk.Common.BackEndDataObjects.Alerts
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    /// <summary>
    /// Location Machine Stats aggregate of one synthetic location and monitor type: the run counts of
    /// the flyweight plus the failure counts per category, the machines seen and the failure total of
    /// the previous report (VersionFull 3) used to detect increasing failures.
    /// </summary>
    public class ReportSyntheticLocationMachineStatsAggData : ReportSyntheticLocationMachineStatsAggDataFlyweight, IEquatable<ReportSyntheticLocationMachineStatsAggData>
    {
        #region Public Constant Data

        /// <summary>
        /// Version of the fields this class adds on top of the flyweight. Version 3 added
        /// CountFailuresTotalPrevious.
        /// </summary>
        public const byte CurrentVersionValueFull = 3;

        public const string RandomizeCountFailuresKey = "ReportSyntheticLocationMachineStatsAggData.CountFailures";
        public const string RandomizeVersionFullKey = "ReportSyntheticLocationMachineStatsAggData.VersionFull";

        #endregion

        #region Private Data

        private static readonly RandomizeParameter RandomizeCountFailures = new RandomizeParameter(RandomizeCountFailuresKey, 0, 5);
        private static readonly RandomizeParameter RandomizeVersionFull = new RandomizeParameter(RandomizeVersionFullKey, CurrentVersionValueFull);

        /// <summary>
        /// VersionFull, the name, the SSL run count, 7 failure counts, the machine names and the
        /// previous failure total.
        /// </summary>
        private const int JsonSizeFull = 12;

        private byte _versionFull = CurrentVersionValueFull;
        private string _syntheticLocationName;
        private int _countTestsSsl;
        private int _countFailuresConnection;
        private int _countFailuresDns;
        private int _countFailuresSsl;
        private int _countFailuresWait;
        private int _countFailuresResponse;
        private int _countFailuresSystemLimit;
        private int _countFailuresOther;
        private int _countFailuresTotalPrevious;
        private Dictionary<string, bool> _dictionaryMachineNames = new Dictionary<string, bool>();
        // Runtime only: monitor types shown on the node's header row of the alert email.
        private List<KeyValuePair<byte, double>> _listAdditionalMonitorTypes;

        #endregion

        #region Public Properties

        public int CountTestsSsl { get { return _countTestsSsl; } set { _countTestsSsl = value; } }

        public int CountFailuresConnection { get { return _countFailuresConnection; } set { _countFailuresConnection = value; } }

        public int CountFailuresDns { get { return _countFailuresDns; } set { _countFailuresDns = value; } }

        public int CountFailuresSsl { get { return _countFailuresSsl; } set { _countFailuresSsl = value; } }

        public int CountFailuresWait { get { return _countFailuresWait; } set { _countFailuresWait = value; } }

        public int CountFailuresResponse { get { return _countFailuresResponse; } set { _countFailuresResponse = value; } }

        public int CountFailuresSystemLimit { get { return _countFailuresSystemLimit; } set { _countFailuresSystemLimit = value; } }

        public int CountFailuresOther { get { return _countFailuresOther; } set { _countFailuresOther = value; } }

        /// <summary>
        /// Sum of all failure categories.
        /// </summary>
        public int CountFailuresTotal
        {
            get
            {
                return _countFailuresConnection + _countFailuresDns + _countFailuresSsl + _countFailuresWait
                    + _countFailuresResponse + _countFailuresSystemLimit + _countFailuresOther;
            }
        }

        /// <summary>
        /// Failure total of the previous report of the same location and monitor type.
        /// </summary>
        public int CountFailuresTotalPrevious { get { return _countFailuresTotalPrevious; } set { _countFailuresTotalPrevious = value; } }

        /// <summary>
        /// Change of the failure total against the previous report in percent. Without previous
        /// failures any failure counts as a 100% increase.
        /// </summary>
        public double CountFailuresTotalPercentDifference
        {
            get
            {
                int total = CountFailuresTotal;
                // A zero or negative previous total counts as no history. 5 failures after 0 gives
                // 100; 0 after 0 gives 0.
                if (0 >= _countFailuresTotalPrevious)
                {
                    return 0 < total ? 100 : 0;
                }

                // Receives the change and the base. Previous 4 and current 6 pass 2 and 4.
                return MathUtility.GetPercentage(total - _countFailuresTotalPrevious, _countFailuresTotalPrevious);
            }
        }

        /// <summary>
        /// Machine names (lower case) that reported for this location.
        /// </summary>
        public Dictionary<string, bool> DictionaryMachineNames { get { return _dictionaryMachineNames; } }

        public bool HasEnoughSlippageToWarrantShowing { get; set; }

        public bool HasIncreasedFailures { get; set; }

        public string SyntheticLocationName { get { return _syntheticLocationName; } set { _syntheticLocationName = value; } }

        /// <summary>
        /// Slippage of the whole node, set only when it is high enough to alert.
        /// </summary>
        public double? TotalSlippage { get; set; }

        public byte VersionFull
        {
            get { return _versionFull; }
            set { _versionFull = ValidateVersionForReading(value, CurrentVersionValueFull); }
        }

        /// <inheritdoc />
        public override int JsonSize
        {
            // This class's 12 entries follow the flyweight's entries in the same array.
            get { return base.JsonSize + JsonSizeFull; }
        }

        #endregion

        #region Constructors

        public ReportSyntheticLocationMachineStatsAggData()
        {
        }

        public ReportSyntheticLocationMachineStatsAggData(short syntheticLocationId, byte monitorTypeId)
            : base(syntheticLocationId, monitorTypeId)
        {
        }

        public ReportSyntheticLocationMachineStatsAggData(ReportSyntheticLocationMachineStatsAggData copyFrom)
            : base(copyFrom)
        {
            _versionFull = copyFrom._versionFull;
            _syntheticLocationName = copyFrom._syntheticLocationName;
            _countTestsSsl = copyFrom._countTestsSsl;
            _countFailuresConnection = copyFrom._countFailuresConnection;
            _countFailuresDns = copyFrom._countFailuresDns;
            _countFailuresSsl = copyFrom._countFailuresSsl;
            _countFailuresWait = copyFrom._countFailuresWait;
            _countFailuresResponse = copyFrom._countFailuresResponse;
            _countFailuresSystemLimit = copyFrom._countFailuresSystemLimit;
            _countFailuresOther = copyFrom._countFailuresOther;
            _countFailuresTotalPrevious = copyFrom._countFailuresTotalPrevious;
            // A new dictionary, so later aggregation into the copy leaves the source's machine set
            // alone. The runtime-only monitor list and the alert flags are not copied.
            _dictionaryMachineNames = new Dictionary<string, bool>(copyFrom._dictionaryMachineNames);
        }

        #endregion

        #region Public Methods

        public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> result = ReportSyntheticLocationMachineStatsAggDataFlyweight.GetVersionParameters(version, parameters);
            // The flyweight's parameters are resolved first, then this class's own VersionFull
            // key.
            return RandomizeUtility.GetVersionParameters(version, result, CurrentVersionValueFull, RandomizeVersionFullKey);
        }

        public void AddAdditionalMonitorTypeId(byte monitorTypeId, double slippage)
        {
            // Created on first use. ClearAdditionalMonitorTypeIds sets it back to null.
            _listAdditionalMonitorTypes ??= new List<KeyValuePair<byte, double>>();
            _listAdditionalMonitorTypes.Add(new KeyValuePair<byte, double>(monitorTypeId, slippage));
        }

        public void ClearAdditionalMonitorTypeIds()
        {
            _listAdditionalMonitorTypes = null;
        }

        /// <inheritdoc />
        public override void Aggregate(ReportSyntheticLocationMachineStatsAggDataFlyweight data)
        {
            // The flyweight's counts are merged first, whatever the runtime type of data is.
            base.Aggregate(data);
            // A plain flyweight adds only the base counts. Failure categories and machine names
            // come only from a full instance.
            if (data is ReportSyntheticLocationMachineStatsAggData other)
            {
                _countTestsSsl += other._countTestsSsl;
                _countFailuresConnection += other._countFailuresConnection;
                _countFailuresDns += other._countFailuresDns;
                _countFailuresSsl += other._countFailuresSsl;
                _countFailuresWait += other._countFailuresWait;
                _countFailuresResponse += other._countFailuresResponse;
                _countFailuresSystemLimit += other._countFailuresSystemLimit;
                _countFailuresOther += other._countFailuresOther;
                // The previous totals are summed as well. An aggregate is therefore compared with
                // the combined previous failures of everything merged into it.
                _countFailuresTotalPrevious += other._countFailuresTotalPrevious;
                foreach (string machine in other._dictionaryMachineNames.Keys)
                {
                    _dictionaryMachineNames[machine] = true;
                }
            }
        }

        /// <inheritdoc />
        public override object Clone()
        {
            return new ReportSyntheticLocationMachineStatsAggData(this);
        }

        public bool Equals(ReportSyntheticLocationMachineStatsAggData other)
        {
            return base.Equals(other)
                && _versionFull.Equals(other._versionFull)
                && string.Equals(_syntheticLocationName, other._syntheticLocationName, StringComparison.Ordinal)
                && _countTestsSsl == other._countTestsSsl
                && _countFailuresConnection == other._countFailuresConnection
                && _countFailuresDns == other._countFailuresDns
                && _countFailuresSsl == other._countFailuresSsl
                && _countFailuresWait == other._countFailuresWait
                && _countFailuresResponse == other._countFailuresResponse
                && _countFailuresSystemLimit == other._countFailuresSystemLimit
                && _countFailuresOther == other._countFailuresOther
                && _countFailuresTotalPrevious == other._countFailuresTotalPrevious
                && _dictionaryMachineNames.Count == other._dictionaryMachineNames.Count
                && _dictionaryMachineNames.Keys.All(other._dictionaryMachineNames.ContainsKey);
        }

        /// <summary>
        /// Header of the short node table of the alert email.
        /// </summary>
        public string GetMonitorHeaderLight(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter(256);
            writer.Table().Tr().Th("Node").Th("Name").Th("Monitor").Th("Runs").Th("Runs<br/>Expect").Th("Slippage").Th("Failures").Th("Failures<br/>Previous").TrEnd();
            return writer.ToString();
        }

        /// <summary>
        /// One row of the short node table; the additional monitor types follow in the monitor cell.
        /// </summary>
        public string GetMonitorContentLight(MonitorFormat format)
        {
            string monitors = MonitorTypeAcronym;
            if (_listAdditionalMonitorTypes != null)
            {
                foreach (KeyValuePair<byte, double> item in _listAdditionalMonitorTypes)
                {
                    // One line per extra monitor type with its slippage to one decimal. A slippage
                    // of 12.345 shows as "(12.3%)".
                    monitors += string.Format(CultureInfo.InvariantCulture, "<br/>{0} ({1:f1}%)", SyntheticUtility.GetMonitorTypeAcronym((AvailableMonitorType)item.Key), item.Value);
                }
            }

            HtmlWriter writer = new HtmlWriter(256);
            writer.Tr()
                .Td(SyntheticLocationId)
                .Td(HtmlUtility.Nobr(_syntheticLocationName ?? "&nbsp;"))
                .Td(monitors)
                .Td(HtmlUtility.Nobr(CountTests.ToString("n0", CultureInfo.InvariantCulture)), "right")
                .Td(HtmlUtility.Nobr(CountTestsExpectedInfo ?? "&nbsp;"), "right")
                .Td(HtmlUtility.Nobr((TotalSlippage ?? Slippage).ToString("f1", CultureInfo.InvariantCulture) + "%"), "right")
                .Td(HtmlUtility.Nobr(CountFailuresTotal.ToString("n0", CultureInfo.InvariantCulture)), "right")
                .Td(HtmlUtility.Nobr(_countFailuresTotalPrevious.ToString("n0", CultureInfo.InvariantCulture)), "right")
                .TrEnd();
            return writer.ToString();
        }

        /// <inheritdoc />
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            VersionFull = RandomizeUtility.RandomByte(parameters, RandomizeVersionFull);
            _countTestsSsl = RandomizeUtility.RandomInt(parameters, RandomizeCountFailures);
            _countFailuresConnection = RandomizeUtility.RandomInt(parameters, RandomizeCountFailures);
            _countFailuresDns = RandomizeUtility.RandomInt(parameters, RandomizeCountFailures);
            _countFailuresSsl = RandomizeUtility.RandomInt(parameters, RandomizeCountFailures);
            _countFailuresWait = RandomizeUtility.RandomInt(parameters, RandomizeCountFailures);
            _countFailuresResponse = RandomizeUtility.RandomInt(parameters, RandomizeCountFailures);
            _countFailuresSystemLimit = RandomizeUtility.RandomInt(parameters, RandomizeCountFailures);
            _countFailuresOther = RandomizeUtility.RandomInt(parameters, RandomizeCountFailures);
            // Mirrors the binary format. A random version 2 item must keep 0 here, or it would not
            // compare equal after a binary round trip.
            _countFailuresTotalPrevious = _versionFull > 2 ? RandomizeUtility.RandomInt(parameters, RandomizeCountFailures) : 0;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// The flyweight record (with its own end-of-record marker) comes first, then this class's
        /// fields as a second versioned record.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // Writes this class's own version byte, which is independent of the flyweight's
            // version.
            writer.Write(ValidateVersionForWriting(ref _versionFull, CurrentVersionValueFull));
            BinaryFileUtility.WriteVarString1(writer, _syntheticLocationName);
            writer.Write(_countTestsSsl);
            writer.Write(_countFailuresConnection);
            writer.Write(_countFailuresDns);
            writer.Write(_countFailuresSsl);
            writer.Write(_countFailuresWait);
            writer.Write(_countFailuresResponse);
            writer.Write(_countFailuresSystemLimit);
            writer.Write(_countFailuresOther);
            // The count precedes the names so Read can size the dictionary and know how many
            // strings follow.
            writer.Write(_dictionaryMachineNames.Count);
            foreach (string machine in _dictionaryMachineNames.Keys)
            {
                writer.Write(machine);
            }

            // Must match the version check in Read. A record written at version 2 or lower has no
            // trailing total, and reading one would consume the end-of-record marker.
            if (_versionFull > 2)
            {
                writer.Write(_countFailuresTotalPrevious);
            }

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // Goes through the property so the version is validated before it decides whether the
            // trailing total is read.
            VersionFull = reader.ReadByte();
            BinaryFileUtility.ReadVarString1(reader, ref _syntheticLocationName);
            _countTestsSsl = reader.ReadInt32();
            _countFailuresConnection = reader.ReadInt32();
            _countFailuresDns = reader.ReadInt32();
            _countFailuresSsl = reader.ReadInt32();
            _countFailuresWait = reader.ReadInt32();
            _countFailuresResponse = reader.ReadInt32();
            _countFailuresSystemLimit = reader.ReadInt32();
            _countFailuresOther = reader.ReadInt32();
            int count = reader.ReadInt32();
            _dictionaryMachineNames = new Dictionary<string, bool>(count);
            for (int index = 0; index < count; index++)
            {
                // Assigned through the indexer, so a name that repeats in the stream collapses
                // into one entry.
                _dictionaryMachineNames[reader.ReadString()] = true;
            }

            // The previous failure total is stored only from version 3 on. Older records leave it
            // 0, so the percentage logic treats them as having no previous failures.
            _countFailuresTotalPrevious = _versionFull > 2 ? reader.ReadInt32() : 0;
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// The flyweight's array entries come first, this class's entries follow.
        /// </summary>
        public override void Write(out JsonObject writer)
        {
            base.Write(out writer);
            IList<JsonObject> list = writer.ArrayObject;
            list.Add(new JsonObject((long)_versionFull));
            list.Add(new JsonObject(_syntheticLocationName ?? string.Empty));
            list.Add(new JsonObject((long)_countTestsSsl));
            list.Add(new JsonObject((long)_countFailuresConnection));
            list.Add(new JsonObject((long)_countFailuresDns));
            list.Add(new JsonObject((long)_countFailuresSsl));
            list.Add(new JsonObject((long)_countFailuresWait));
            list.Add(new JsonObject((long)_countFailuresResponse));
            list.Add(new JsonObject((long)_countFailuresSystemLimit));
            list.Add(new JsonObject((long)_countFailuresOther));
            list.Add(new JsonObject(_dictionaryMachineNames.Keys.Select(machine => new JsonObject(machine)).ToList()));
            list.Add(new JsonObject((long)_countFailuresTotalPrevious));
        }

        public override void Read(JsonObject reader, ref int index)
        {
            base.Read(reader, ref index);
            IList<JsonObject> list = reader.ArrayObject;
            // If fewer than 12 entries remain after the flyweight's, the fields keep their current
            // values and index is not advanced. The previous total is always written to JSON,
            // whatever VersionFull says.
            if (list.Count < index + JsonSizeFull)
            {
                return;
            }

            VersionFull = (byte)list[index++].IntegerObject;
            _syntheticLocationName = list[index++].StringObject;
            // Write stores a null name as an empty string; this turns it back into null so round
            // trips compare equal.
            if (string.IsNullOrEmpty(_syntheticLocationName))
            {
                _syntheticLocationName = null;
            }

            _countTestsSsl = (int)list[index++].IntegerObject;
            _countFailuresConnection = (int)list[index++].IntegerObject;
            _countFailuresDns = (int)list[index++].IntegerObject;
            _countFailuresSsl = (int)list[index++].IntegerObject;
            _countFailuresWait = (int)list[index++].IntegerObject;
            _countFailuresResponse = (int)list[index++].IntegerObject;
            _countFailuresSystemLimit = (int)list[index++].IntegerObject;
            _countFailuresOther = (int)list[index++].IntegerObject;
            _dictionaryMachineNames = list[index++].ArrayObject.ToDictionary(machine => machine.StringObject, machine => true);
            _countFailuresTotalPrevious = (int)list[index++].IntegerObject;
        }

        #endregion
    }
}
