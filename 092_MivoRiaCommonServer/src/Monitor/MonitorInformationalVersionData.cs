/*
 * Holds build information for the monitor page: a UTC build time, an environment label and an
 * optional list of repository versions. Read checks the JSON dictionary's key set, each nested
 * repository entry and the parsed values, and stores the outcome in a flag that IsDataValid
 * reports. Write emits the same keys and leaves out the repository list when it is empty. The
 * build time is written as local time, so Read converts it back to UTC. GetMonitorContent renders
 * the values as an HTML key-value table and hands the repository list to its entries' pivoted
 * rendering.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Server.Monitor
{
    public class MonitorInformationalVersionData : BaseVersionedDataAutoMember, IEquatable<MonitorInformationalVersionData>,
        IMonitorContent
    {
        public const string ClassName = "MonitorInformationalVersionData";

        public const int CurrentVersionValue = 1;

        private const string JsonKeyRepositoryVersions = "RepositoryVersions";
        private const string JsonKeyEnvironment = "Environment";
        private const string JsonKeyBuildTime = "BuildTime";

        private List<MonitorRepositoryVersionData> _listRepositoryVersions;
        private string _environment;
        private DateTime _buildTime;

        /// <summary>
        /// Result of the last Read; it stays false after Reset until a Read passes every check.
        /// </summary>
        private bool _wasReadValid;

        #region AutoMember-Properties

        [AutoMember(RndHasValuePercentage = 100)]
        public DateTime BuildTime
        {
            get { return _buildTime; }
            set { _buildTime = value; }
        }

        [AutoMember(RndHasValuePercentage = 100)]
        public string Environment
        {
            get { return _environment; }
            set { _environment = value; }
        }

        [AutoMember(RndName = "$Count", RndFixedCount = 3)]
        public List<MonitorRepositoryVersionData> RepositoryVersions
        {
            get { return _listRepositoryVersions; }
            set { _listRepositoryVersions = value; }
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public override int DictionaryCapacity
        {
            get { return 7; }
        }

        #endregion

        #region Methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to the shared helper, keying the version entry as
            // "MonitorInformationalVersionData.Version".
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, $"{ClassName}.Version");
        }


        public bool Equals(MonitorInformationalVersionData other)
        {
            // Build times are compared to the whole second because Write's default ToString format
            // has no fractional seconds, so a value written and read back still compares equal.
            // Environment strings compare ordinally, and the list comparison is left to
            // ObjectUtility.
            var isEqual = DateTimeUtility.TruncateToSecond(_buildTime).Equals(DateTimeUtility.TruncateToSecond(other._buildTime))
                          && string.Equals(_environment, other._environment)
                          && ObjectUtility.Equals(_listRepositoryVersions, other._listRepositoryVersions);

            return isEqual;
        }

        #region Read + Write

        public void Read(JsonObject r)
        {
            // Clearing first means a null or non-dictionary input leaves an empty, invalid record
            // rather than stale values.
            Reset();

            if (r?.IsDictionary == true)
            {
                Read(r.DictionaryObject);
            }
        }

        /// <summary>
        /// Unlike the JsonObject overload, this does not call Reset, so an early return keeps
        /// whatever fields were set before.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var count = reader.Count;
            // Accepts only two or three keys with both required ones present; for example, a
            // four-key dictionary or one without Environment fails here.
            _wasReadValid = (2 <= count) && (count <= 3) && reader.ContainsKey(JsonKeyBuildTime) && reader.ContainsKey(JsonKeyEnvironment);
            if (!_wasReadValid)
            {
                return;
            }

            if (count == 3)
            {
                // With three keys the third must be the repository list, so {BuildTime,
                // Environment, Extra} is rejected.
                _wasReadValid = reader.ContainsKey(JsonKeyRepositoryVersions);
                if (!_wasReadValid)
                {
                    return;
                }
            }

            var deserializer = new JsonDeserializer(reader);

            // With exactly two keys the list is not read, which matches Write leaving out an empty
            // list.
            if (count > 2)
            {
                deserializer.GetListWithObjects(JsonKeyRepositoryVersions, out _listRepositoryVersions);

                var repCount = _listRepositoryVersions?.Count ?? 0;
                for (var i = 0; i < repCount; i++)
                {
                    var listRepositoryVersion = _listRepositoryVersions[i];
                    // Any invalid entry stops the read before the build time is parsed.
                    _wasReadValid = listRepositoryVersion.IsDataValid();
                    if (!_wasReadValid)
                    {
                        return;
                    }
                }
            }

            var buildTimeStr = deserializer.GetString(JsonKeyBuildTime);
            // The stored time is always UTC. Write converts it back to local time, so a round trip
            // relies on the local-time string parsing back to the same instant. A string that does
            // not parse marks the record invalid.
            DateTime parsedBuildTime;
            _wasReadValid = DateTime.TryParse(buildTimeStr, out parsedBuildTime);
            if (!_wasReadValid)
            {
                return;
            }

            _buildTime = parsedBuildTime.ToUniversalTime();
            _environment = deserializer.GetString(JsonKeyEnvironment);

            // A parse can succeed and still give the default value; that, or a blank environment,
            // still marks the record invalid.
            _wasReadValid = _buildTime != default(DateTime) &&
                            !string.IsNullOrWhiteSpace(_environment);
        }

        public void Write(out JsonObject w)
        {
            var d = new Dictionary<string, JsonObject>(DictionaryCapacity);
            w = new JsonObject(d);
            Write(d);
        }

        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            var writer = new JsonSerializationBuilder(dictionary);
            // The local-time conversion here pairs with ToUniversalTime in Read.
            writer.AddEntry(JsonKeyBuildTime, _buildTime.ToLocalTime().ToString())
                .AddEntry(JsonKeyEnvironment, _environment);

            var repCount = _listRepositoryVersions?.Count ?? 0;
            // Null and empty lists both leave out the key, so the output keeps the two-key shape
            // that Read accepts.
            if (repCount > 0)
            {
                writer.AddEntry(JsonKeyRepositoryVersions, JsonObject.ConvertListToJsonObject(_listRepositoryVersions));
            }
        }

        #endregion

        public bool IsDataValid()
        {
            return _wasReadValid;
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var reporter = new HtmlWriter();
            // Only the repository list uses the format argument; the build time is shown as the
            // stored UTC value.
            reporter.Table()
                .TableKeyValueHeader()
                .TableKeyValueRecord(JsonKeyEnvironment, _environment)
                .TableKeyValueRecord("Build-Time (UTC)", _buildTime)
                .TableKeyValueRecord("Repository-Versions", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listRepositoryVersions))
                .TableEnd();

            return reporter.ToString();
        }

        public void Reset()
        {
            _buildTime = default(DateTime);
            _environment = null;
            _listRepositoryVersions = null;

            _wasReadValid = false;
        }

        #endregion
    }
}
