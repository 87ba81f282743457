/*
 * Extends the feeder division with report-only state: a report format version, a set of custom
 * report division host names, a list of test ids, and the report-data retention days taken from
 * the division table. Binary reading and writing first defer to the base class. They add report
 * fields only when the base Version is not above HawkServerData.BaseVersionNumber1509_15: the
 * report version byte and, for report version 1 alone, a one-byte host count followed by the host
 * strings. Randomize, Equals and the monitor output follow the same version-1 host layout.
 * GetVersionParameters maps a report version onto the base class version used for randomized data.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
    [Serializable]
    [DataContract]
    public class ReportFeederDivision : FeederDivision, IEquatable<ReportFeederDivision>
    {
        #region Fields

        /// <summary>
        /// Under report version 1 the binary record carries the custom host list; under version 2,
        /// the current one, it carries only the version byte.
        /// </summary>
        public const byte CurrentVersionValueReport = 2;

        public const string ClassName = @"ReportFeederDivision";

        public const string RandomizeVersionReportKey = ClassName + @".Version";
        public const string RandomizeCountCustomReportDivisionHostsKey = ClassName + @".CountCustomReportDivisionHosts";

        public const string RandomizeHostKey = ClassName + @".Host";

        //versioned-member
        private byte _versionReport = CurrentVersionValueReport;
        /// <summary>
        /// Works as a set of host names: only the keys matter, and every stored value is true. It
        /// stays null until a read or Randomize needs it.
        /// </summary>
        private Dictionary<string, bool> _dictionaryCustomReportDivisionHosts = null;

        //Added in version to track Test Ids.
        private List<long> _listTestIds;

        #endregion Fields

        #region Properties

        #region Custom Report Division Hosts Methods

        public byte CountCustomReportDivisionHosts
        {
            get
            {
                // The count is cast to byte to fit the one-byte count used in the binary format.
                return (byte)(_dictionaryCustomReportDivisionHosts != null ? _dictionaryCustomReportDivisionHosts.Count : 0);
            }
        }

        #endregion Custom Report Division Hosts Methods

        [DataMember]
        public byte VersionReport
        {
            get { return _versionReport; }
            // Incoming versions are checked against CurrentVersionValueReport by
            // BaseVersionedData.ValidateVersionForReading before being stored.
            set { _versionReport = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueReport); }
        }

        public int CountTestIds
        {
            get
            {
                if (_listTestIds == null)
                {
                    return 0;
                }
                return _listTestIds.Count;
            }
        }

        /// <summary>
        /// Exposes the live list, or null before the first AddTestId, so callers see later changes.
        /// </summary>
        public IList<long> ListTestIds { get => _listTestIds; }

        /// <summary>Days the division's 5-minute report data are kept (division table; not in the feed file, so 100, the table default, after a read).</summary>
        public short MaxTestReportDays5Min { get; set; } = 100;

        public override int DictionaryCapacity
        {
            get
            {
                return 73;
            }
        }

        #endregion Properties

        #region Constructors

        public ReportFeederDivision()
            : base()
        {
        }

        public ReportFeederDivision(int id)
            : base(id)
        {
        }

        public ReportFeederDivision(Division data)
            : base(data)
        {
            // Takes the retention days from the division row; the other constructors leave the
            // default.
            MaxTestReportDays5Min = data.MaxTestReportDays5Min;
        }

        public ReportFeederDivision(ReportFeederDivision copyFrom)
            : base(copyFrom)
        {
            // The collections are copied into new instances, so the copy can change its hosts and
            // ids independently of the source.
            _versionReport = copyFrom._versionReport;
            if (copyFrom._dictionaryCustomReportDivisionHosts != null)
            {
                _dictionaryCustomReportDivisionHosts = new Dictionary<string, bool>(copyFrom._dictionaryCustomReportDivisionHosts);
            }
            if (copyFrom._listTestIds != null)
            {
                _listTestIds = new List<long>(copyFrom._listTestIds);
            }
        }

        #endregion Constructors

        #region Version Methods

        #region Versioned-Members
        private static readonly RandomizeParameter RandomizeVersionReport = new RandomizeParameter(RandomizeVersionReportKey, CurrentVersionValueReport);
        private static readonly RandomizeParameter RandomizeCountCustomReportDivisionHosts = new RandomizeParameter(RandomizeCountCustomReportDivisionHostsKey, 1, 10);
        /// <summary>
        /// Supplies the random middle part of each generated host name.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHost = new EnglishStringRandomizeParameter(RandomizeHostKey);

        #endregion

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Report versions below 2 pair with base version 15 and later ones with 26, so
            // randomized data uses a base layout that matches the report layout.
            byte versionFeeder = version < CurrentVersionValueReport ? (byte)15 : (byte)26; //add versioned-member-dependency for specific version mapping to base class here
            IDictionary<string, RandomizeParameter> versionedParameters = FeederDivision.GetVersionParameters(versionFeeder, parameters);
            return RandomizeUtility.GetVersionParameters(version, versionedParameters, CurrentVersionValueReport, RandomizeVersionReportKey);
        }

        #endregion Version Methods

        #region ICloneable Members

        public override byte CurrentVersion
        {
            get
            {
                return base.CurrentVersion;
            }
        }

        public override object Clone()
        {
            // Goes through the copy constructor, so the clone's hosts and test ids live in fresh
            // collections.
            ReportFeederDivision copy = new ReportFeederDivision(this);
            return copy;
        }

        #endregion ICloneable Members

        #region Read Methods
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);
            // Reading from JSON sets no report fields, so the version resets to current and any
            // hosts from earlier are dropped.
            _versionReport = CurrentVersionValueReport;

            if (_dictionaryCustomReportDivisionHosts != null)
            {
                _dictionaryCustomReportDivisionHosts.Clear();
            }
        }
        #endregion Read Methods

        #region IBinaryReaderWriter Methods

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            if (Version > HawkServerData.BaseVersionNumber1509_15)
            {
                //ReportFeederDivision is used in ECX - no need to serialize it.
                //for more details please refer to the detailed desc in - HawkServerData.WriteNoEndOfRecord
                return;
            }

            // _versionReport goes by ref to ValidateVersionForWriting, and the host block below
            // keys off its value after that call.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionReport, CurrentVersionValueReport));

            //versioned-member - add here
            if (_versionReport == (byte)1)
            {
                //versioned-member
                byte countCustomReportDivisionHosts = CountCustomReportDivisionHosts;
                // The version-1 layout is a count byte followed by each host as a var-string; the
                // dictionary's true values are not written.
                writer.Write(countCustomReportDivisionHosts);
                if (0 < countCustomReportDivisionHosts)
                {
                    foreach (KeyValuePair<string, bool> host in _dictionaryCustomReportDivisionHosts)
                    {
                        BinaryFileUtility.WriteVarString1(writer, host.Key);
                    }
                }
            }
        }

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);

            // This check must mirror the one in WriteNoEndOfRecord, so that reader and writer
            // agree on whether report fields follow the base record.
            if (Version > HawkServerData.BaseVersionNumber1509_15)
            {
                //ReportFeederDivision is used in ECX - no need to serialize it.
                //for more details please refer to the detailed desc in - HawkServerData.WriteNoEndOfRecord
                return;
            }

            // Goes through the VersionReport setter, so the byte read is validated before it
            // selects the layout.
            VersionReport = reader.ReadByte();

            //versioned-member - add here
            if (_dictionaryCustomReportDivisionHosts != null)
            {
                // Hosts from an earlier read are dropped, so a version-2 record leaves the set
                // empty.
                _dictionaryCustomReportDivisionHosts.Clear();
            }
            if (_versionReport == (byte)1)
            {
                //versioned-member
                byte countCustomReportDivisionHosts = reader.ReadByte();
                string host = null;
                if (0 < countCustomReportDivisionHosts)
                {
                    if (_dictionaryCustomReportDivisionHosts == null)
                    {
                        // The capacity is 1 + 2 × count, for example 11 for 5 hosts.
                        _dictionaryCustomReportDivisionHosts = new Dictionary<string, bool>(1 + (2 * countCustomReportDivisionHosts));
                    }
                    for (byte index = 0; index < countCustomReportDivisionHosts; index++)
                    {
                        BinaryFileUtility.ReadVarString1(reader, ref host);
                        // Assigning through the indexer stores a repeated host once instead of
                        // throwing.
                        _dictionaryCustomReportDivisionHosts[host] = true;
                    }
                }
            }
        }

        #endregion IBinaryReaderWriter Methods

        #region IEquatable<ReportFeederDivision Members

        /// <summary>
        /// Two divisions are equal when their base parts, report versions and host sets match; test
        /// ids and MaxTestReportDays5Min play no part in the result.
        /// </summary>
        public bool Equals(ReportFeederDivision other)
        {
            //CheckUsage-Region-Code
            bool isSame =
                 base.Equals(other) &&

                 _versionReport.Equals(other._versionReport) &&
                 CountCustomReportDivisionHosts.Equals(other.CountCustomReportDivisionHosts);

            //versioned-member - add here

            if (isSame)
            {
                //versioned-member
                if (0 < CountCustomReportDivisionHosts)
                {
                    bool _;
                    foreach (KeyValuePair<string, bool> keyValue in _dictionaryCustomReportDivisionHosts)
                    {
                        // With equal counts and unique keys, finding every key of this set in the
                        // other means the two sets are identical.
                        isSame = other._dictionaryCustomReportDivisionHosts.TryGetValue(keyValue.Key, out _);
                        if (!isSame)
                        {
                            break;
                        }
                    }
                }
            }
            return isSame;
        }

        #endregion IEquatable<ReportFeederDivision Members

        #region IRandomize Members

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // The random version decides below whether hosts are generated, following the same
            // rule as the binary layout.
            VersionReport = parameters.RandomByte(RandomizeVersionReport);
            //CheckUsage-Region-Randomize

            if (_dictionaryCustomReportDivisionHosts != null)
            {
                _dictionaryCustomReportDivisionHosts.Clear();
            }

            //versioned-member - add here

            if (_versionReport == (byte)1)
            {
                //versioned-member
                byte countCustomReportDivisionHosts = parameters.RandomByte(RandomizeCountCustomReportDivisionHosts);

                if (0 < countCustomReportDivisionHosts)
                {
                    if (_dictionaryCustomReportDivisionHosts == null)
                    {
                        _dictionaryCustomReportDivisionHosts = new Dictionary<string, bool>(1 + (2 * countCustomReportDivisionHosts));
                    }

                    string host;
                    for (byte index = 0; index < countCustomReportDivisionHosts; index++)
                    {
                        host = string.Format(CultureInfo.InvariantCulture, @"www.{0}.com", parameters.RandomString(RandomizeHost));
                        _dictionaryCustomReportDivisionHosts[host] = true;
                    }
                }
            }
        }

        #endregion IRandomize Members

        #region IMonitorContent

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // The base monitor rows come first, and the report rows are appended after them in the
            // same table.
            writer.Append(base.GetMonitorContent(format));

            //CheckUsage-Region-Monitor
            writer.TableKeyValueRecord(@"Version-Report", _versionReport);

            //versioned-member
            byte countCustomReportDivisionHosts = CountCustomReportDivisionHosts;
            if (0 < countCustomReportDivisionHosts)
            {
                // The hosts render as a nested one-column table inside the second cell of a
                // labelled row.
                writer.Tr().Td(string.Format(CultureInfo.InvariantCulture, @"Custom-Report-Division-Hosts ({0})", countCustomReportDivisionHosts)).Td().Table();
                foreach (KeyValuePair<string, bool> keyValue in _dictionaryCustomReportDivisionHosts)
                {
                    writer.Tr().Td(keyValue.Key).TrEnd();
                }
                writer.TableEnd().TdEnd().TrEnd();
            }

            return writer.ToString();
        }

        #endregion IMonitorContent

        #region CheckUsage-Methods

        public void AddTestId(long testId)
        {
            if (_listTestIds == null)
            {
                _listTestIds = new List<long>();
            }

            // Duplicates are kept, since nothing here checks whether the id is already present.
            _listTestIds.Add(testId);
        }

        public void ClearTestIds()
        {
            if (_listTestIds != null)
            {
                // Empties the list but keeps the instance, so ListTestIds then returns an empty
                // list, not null.
                _listTestIds.Clear();
            }
        }
        #endregion CheckUsage-Methods
    }
}
