/*
 * Holds one repository's name, branch and commit hash for the monitor page, as the list element of
 * MonitorInformationalVersionData. Read takes the three strings from a JSON dictionary and records
 * whether all of them are non-blank. Write emits the same three keys, and IsDataValid returns the
 * recorded result. The pivoted header and content methods each render one row with the columns in
 * the same order, so a list of these forms a table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Server.Monitor
{
    public class MonitorRepositoryVersionData : BaseVersionedDataAutoMember, IEquatable<MonitorRepositoryVersionData>,
        IMonitorHeaderContentFooterPivoted
    {
        public const string ClassName = "MonitorRepositoryVersionData";

        public const int CurrentVersionValue = 1;

        private const string JsonKeyRepositoryName = "RepositoryName";
        private const string JsonKeyBranchName = "BranchName";
        private const string JsonKeyCommitHash = "CommitHash";

        /// <summary>
        /// Result of the last Read; false after Reset.
        /// </summary>
        private bool _wasReadValid;

        private string _repositoryName;
        private string _branchName;
        private string _commitHash;

        #region AutoMember-Properties

        [AutoMember(RndHasValuePercentage = 100)]
        public string BranchName
        {
            get { return _branchName; }
            set { _branchName = value; }
        }

        [AutoMember(RndHasValuePercentage = 100)]
        public string CommitHash
        {
            get { return _commitHash; }
            set { _commitHash = value; }
        }

        [AutoMember(RndHasValuePercentage = 100)]
        public string RepositoryName
        {
            get { return _repositoryName; }
            set { _repositoryName = value; }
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
            // Delegates to the shared helper with the version key
            // "MonitorRepositoryVersionData.Version".
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, $"{ClassName}.Version");
        }

        public bool Equals(MonitorRepositoryVersionData other)
        {
            // All three strings compare ordinally and case-sensitively, so branch "Main" and
            // branch "main" differ.
            var isEqual = string.Equals(_repositoryName, other._repositoryName) 
                && string.Equals(_branchName, other._branchName) 
                && string.Equals(_commitHash, other._commitHash);

            return isEqual;
        }

        #region Read + Write

        public void Read(JsonObject r)
        {
            // Clearing first makes a null or non-dictionary input yield an empty, invalid record.
            Reset();

            if (r?.IsDictionary == true)
            {
                Read(r.DictionaryObject);
            }
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // No key-count check is made here, so extra keys are ignored and only the three named
            // values matter.
            var deserializer = new JsonDeserializer(reader);

            _repositoryName = deserializer.GetString(JsonKeyRepositoryName);
            _branchName = deserializer.GetString(JsonKeyBranchName);
            _commitHash = deserializer.GetString(JsonKeyCommitHash);

            // Any value that comes back null, empty or whitespace marks the record invalid; a
            // commit hash of " " is one example.
            _wasReadValid = !string.IsNullOrWhiteSpace(_repositoryName) 
                && !string.IsNullOrWhiteSpace(_branchName) 
                && !string.IsNullOrWhiteSpace(_commitHash);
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
            // Writes the same keys that Read looks up, so a valid record survives a round trip.
            writer.AddEntry(JsonKeyRepositoryName, _repositoryName)
                .AddEntry(JsonKeyBranchName, _branchName)
                .AddEntry(JsonKeyCommitHash, _commitHash);
        }

        #endregion

        public bool IsDataValid()
        {
            return _wasReadValid;
        }

        public override string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            // The column order Repository, Branch, Hash matches the cell order in
            // GetMonitorContentPivoted.
            var reporter = new HtmlWriter().Table().Tr();

            reporter.Th("Repository").Th("Branch").Th("Hash")
                .TrEnd();

            return reporter.ToString();
        }

        public override string GetMonitorContentPivoted(MonitorFormat format)
        {
            var reporter = new HtmlWriter();

            reporter.Tr();
            // Neither pivoted method uses the format argument; the output is always HTML.
            reporter.Td(_repositoryName)
                .Td(_branchName)
                .Td(CommitHash);
            reporter.TrEnd();

            return reporter.ToString();
        }
        
        public void Reset()
        {
            // Read(JsonObject) relies on this to drop earlier values before parsing.
            _branchName = null;
            _commitHash = null;
            _repositoryName = null;

            _wasReadValid = false;
        }

        #endregion
    }
}
