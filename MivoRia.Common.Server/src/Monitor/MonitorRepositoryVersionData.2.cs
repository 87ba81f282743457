/*
 * Holds a repository name, branch name and commit hash, reads and writes them as a JSON dictionary
 * under three fixed keys, and renders them as an HTML table row for monitor pages. Read replaces
 * all three values from the dictionary and records whether each one was present and not blank, and
 * IsDataValid reports that flag. The property setters assign the fields directly and leave the
 * flag alone, so validity reflects only the last Read or Reset.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Server.Monitor
{
	[Serializable]
	public class MonitorRepositoryVersionData : BaseVersionedDataAutoMember, IEquatable<MonitorRepositoryVersionData>, IDataValidator
	{
		public const string ClassName = "MonitorRepositoryVersionData";
		public const int CurrentVersionValue = 1;
		private const string JsonKeyRepositoryName = "RepositoryName";
		private const string JsonKeyBranchName = "BranchName";
		private const string JsonKeyCommitHash = "CommitHash";
		private bool _wasReadValid = false;
		private string _repositoryName = null;
		private string _branchName = null;
		private string _commitHash = null;

		#region Properties

		[AutoMember(RndHasValuePercentage = 100)]
		public string BranchName { get { return _branchName; } set { _branchName = value; } }
		[AutoMember(RndHasValuePercentage = 100)]
		public string CommitHash { get { return _commitHash; } set { _commitHash = value; } }
		[AutoMember(RndHasValuePercentage = 100)]
		public string RepositoryName { get { return _repositoryName; } set { _repositoryName = value; } }
		public override byte CurrentVersion { get { return CurrentVersionValue; } }
		public override int DictionaryCapacity { get { return 7; } }

		#endregion

		#region Member Functions (static)

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// Delegates to RandomizeUtility with this class's current version and the key
			// "MonitorRepositoryVersionData.Version".
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, ClassName + ".Version");
		}

		#endregion

		#region Member Functions

		public bool Equals(MonitorRepositoryVersionData other)
		{
			// string.Equals returns true for two nulls, so two freshly reset instances compare
			// equal.
			bool isEqual = string.Equals(_repositoryName, other._repositoryName) &&
			                string.Equals(_branchName, other._branchName) &&
			                string.Equals(_commitHash, other._commitHash);
			return isEqual;
		}

		public void Read(JsonObject r)
		{
			// Reset runs first so that a null or non-dictionary input leaves every field null and
			// the data invalid, rather than keeping values from an earlier read.
			Reset();
			if (r?.IsDictionary == true)
				Read(r.DictionaryObject);
		}

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			JsonDeserializer d = new JsonDeserializer(reader);
			// A missing key yields null, which then makes _wasReadValid false.
			_repositoryName = d.GetString(JsonKeyRepositoryName, null);
			_branchName = d.GetString(JsonKeyBranchName, null);
			_commitHash = d.GetString(JsonKeyCommitHash, null);
			// Example: RepositoryName "core", BranchName "main" and CommitHash " " give false,
			// because a whitespace-only value counts as blank.
			_wasReadValid = !string.IsNullOrWhiteSpace(_repositoryName) &&
			                !string.IsNullOrWhiteSpace(_branchName) &&
			                !string.IsNullOrWhiteSpace(_commitHash);
		}

		public void Write(out JsonObject w)
		{
			// The JsonObject wraps the same dictionary that the following Write call fills, so w
			// holds the entries once the call returns.
			var dictionary = new Dictionary<string, JsonObject>(DictionaryCapacity);
			w = new JsonObject(dictionary);
			Write(dictionary);
		}

		public override void Write(IDictionary<string, JsonObject> dictionary)
		{
			JsonSerializationBuilder b = new JsonSerializationBuilder(dictionary);
			b.AddEntry(JsonKeyRepositoryName, _repositoryName, null)
				.AddEntry(JsonKeyBranchName, _branchName, null)
				.AddEntry(JsonKeyCommitHash, _commitHash, null);
		}

		#endregion

		#region Monitor Member Functions

		public bool IsDataValid()
		{
			return _wasReadValid;
		}

		public override string GetMonitorHeaderPivoted(MonitorFormat format)
		{
			// Opens a table and its header row without closing the table; the header columns are
			// in the same order as the cells that GetMonitorContentPivoted writes.
			HtmlWriter writer = new HtmlWriter()
				.Table().Tr().Th("Repository").Th("Branch").Th("Hash").TrEnd();
			return writer.ToString();
		}

		public override string GetMonitorContentPivoted(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			// Emits one row and no table element, so it is meant to follow the header markup.
			writer.Tr().Td(_repositoryName).Td(_branchName).Td(CommitHash).TrEnd();
			return writer.ToString();
		}

		#endregion

		public void Reset()
		{
			_branchName = null;
			_commitHash = null;
			_repositoryName = null;
			_wasReadValid = false;
		}
	}
}
