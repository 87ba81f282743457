/*
 * Holds the repository name, branch and commit hash as a versioned data record. The record
 * round-trips through a JSON dictionary under three fixed keys and renders as HTML table rows for
 * a monitor page. Read clears all fields, fills them, and records whether every value came back
 * non-blank. IsDataValid reports that recorded flag.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Common.Server.Monitor
{
    public class MonitorRepositoryVersionData : BaseVersionedDataAutoMember, System.IEquatable<MonitorRepositoryVersionData>, IJsonReaderWriter, IDataValidator
    {
		public const string ClassName = "MonitorRepositoryVersionData";

        #region Json Keys Static Constants

        private const string JsonKeyRepositoryName = "RepositoryName";
        private const string JsonKeyBranchName = "BranchName";
        private const string JsonKeyCommitHash = "CommitHash";

        #endregion

        #region Version Static Constants

        public const int CurrentVersionValue = 1;

        #endregion

        #region Properties
        #region Member Properties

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

        #endregion
        #endregion
        #region Public Methods

        /// <summary>
        /// Compares the three fields with ordinal string equality, in which two nulls count as
        /// equal. The validity flag is not compared, so a record that failed validation can equal
        /// one whose properties were assigned directly.
        /// </summary>
        public bool Equals(MonitorRepositoryVersionData other)
        {
            var equal =
                other != null &&
                string.Equals(_repositoryName, other._repositoryName) &&
                    string.Equals(_branchName, other._branchName) &&
                    string.Equals(_commitHash, other._commitHash);

            return equal;
        }

        /// <summary>
        /// Reset runs first, so a null or non-dictionary input leaves every field null and the
        /// record invalid instead of keeping earlier values.
        /// </summary>
        public void Read(JsonObject r)
        {
            Reset();

            if (r?.IsDictionary ?? false)
                Read(r.DictionaryObject);
        }

        /// <summary>
        /// The backing dictionary is sized with DictionaryCapacity and wrapped before it is filled,
        /// so the returned object sees the entries that Write(IDictionary) adds.
        /// </summary>
        public void Write(out JsonObject w)
        {
            var dictionary = new Dictionary<string, JsonObject>(DictionaryCapacity);
            w = new JsonObject(dictionary);

            Write(dictionary);
        }

        /// <summary>
        /// Opens the table and its header row. The columns are ordered to match the cells that
        /// GetMonitorContentPivoted writes for each record.
        /// </summary>
        public override string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            var html =
                new HtmlWriter()
                    .Table()
                        .Tr()
                            .Th("Repository")
                            .Th("Branch")
                            .Th("Hash")
                            .TrEnd();

            return html.ToString();
        }

        public override string GetMonitorContentPivoted(MonitorFormat format)
        {
            var html = new HtmlWriter();
            html
                .Tr()
                    .Td(_repositoryName)
                    .Td(_branchName)
                    .Td(CommitHash)
                    .TrEnd();

            return html.ToString();
        }

        public void Reset()
        {
			_branchName = null;
			_commitHash = null;
			_repositoryName = null;
            _wasReadValid = false;
        }

        #endregion
        #region BaseVersionedData methods

        /// <summary>
        /// Missing keys read as null. The record counts as valid only when all three values are
        /// non-null and contain a non-whitespace character, so a branch of " " makes IsDataValid
        /// return false.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var deserialize = new JsonDeserializer(reader);

			_repositoryName = deserialize.GetString(JsonKeyRepositoryName, null);
			_branchName = deserialize.GetString(JsonKeyBranchName, null);
			_commitHash = deserialize.GetString(JsonKeyCommitHash, null);

            _wasReadValid = !string.IsNullOrWhiteSpace(_repositoryName) &&
                                !string.IsNullOrWhiteSpace(_branchName) &&
                                !string.IsNullOrWhiteSpace(_commitHash);
        }

        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            var serialize = new JsonSerializationBuilder(dictionary);

            serialize
                .AddEntry(JsonKeyRepositoryName, _repositoryName, null)
                    .AddEntry(JsonKeyBranchName, _branchName, null)
                        .AddEntry(JsonKeyCommitHash, _commitHash, null);
        }

        #endregion
        #region Other properties

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public override int DictionaryCapacity
        {
            // This is only the initial-size hint for the dictionary created in Write(out
            // JsonObject); it does not limit how many entries can be added.
            get { return 7; }
        }

        #endregion
        #region Other public methods

        /// <summary>
        /// Delegates to RandomizeUtility, passing this class's current version and the name
        /// "MonitorRepositoryVersionData.Version".
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, "MonitorRepositoryVersionData.Version");
        }

        #endregion
        #region IDataValidator methods

        /// <summary>
        /// Reflects only the last Read. Assigning the properties directly or calling Write leaves
        /// it unchanged, and Reset sets it to false.
        /// </summary>
        public bool IsDataValid()
        {
            return _wasReadValid;
        }

        #endregion
        #region Private members

        private bool _wasReadValid;
		private string _repositoryName;
		private string _branchName;
		private string _commitHash;

        #endregion
    }
}
