/*
 * Holds a monitor record of a build time, an environment name and an optional list of repository
 * versions, and converts it to and from a JSON dictionary. Read checks the dictionary's shape and
 * each nested entry, and stores the outcome in a flag that IsDataValid reports. Write emits the
 * same keys Read expects: three when the list is non-empty, otherwise two. GetMonitorContent
 * renders the fields as an HTML key-value table, and Reset clears every field and the flag.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Server.Monitor
{
	public class MonitorInformationalVersionData : BaseVersionedDataAutoMember, IEquatable<MonitorInformationalVersionData>, IJsonReaderWriter, IJsonReader, IJsonWriter, IJsonReaderWriterDictionary, IJsonReaderDictionary, IJsonWriterDictionary, IDataValidator, IMonitorContent

	{
		#region Constants

		public const string ClassName = "MonitorInformationalVersionData";
		public const int CurrentVersionValue = 1;

		private const string JsonKeyRepositoryVersions  = "RepositoryVersions";
		private const string JsonKeyEnvironment          = "Environment";
		private const string JsonKeyBuildTime       = "BuildTime";

		#endregion
		#region Attributes

		private List<MonitorRepositoryVersionData> _listRepositoryVersions;

		private string   _environment;
		private DateTime _buildTime = default;

		/// <summary>
		/// Stays false until a Read passes every check, so an instance filled only through its
		/// property setters reports itself as invalid.
		/// </summary>
		private bool _wasReadValid = false;

		#endregion
		#region Properties

		[AutoMember(RndHasValuePercentage = 100)]
		public DateTime BuildTime
		{
			get => _buildTime;
			set => _buildTime = value;
		}

		[AutoMember(RndHasValuePercentage = 100)]
		public string Environment
		{
			get => _environment;
			set => _environment = value;
		}

		[AutoMember(RndName = "$Count", RndFixedCount = 3)]
		public List<MonitorRepositoryVersionData> RepositoryVersions
		{
			get => _listRepositoryVersions;
			set => _listRepositoryVersions = value;
		}

		public override byte CurrentVersion => CurrentVersionValue;
		public override int  DictionaryCapacity => 7;

		#endregion
		#region Methods

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, ClassName + ".Version");
		}

		public bool Equals(MonitorInformationalVersionData other)
		{
			if (other is null)
				return false;

			// Build times are compared truncated to the second, so sub-second differences alone
			// never make two instances unequal.
			var r = _buildTime.TruncateToSecond()  .Equals(other._buildTime.TruncateToSecond())
			     && string.Equals(_environment, other._environment)
			     && ObjectUtility.Equals<MonitorRepositoryVersionData>(_listRepositoryVersions, other._listRepositoryVersions, false);

			return r;
		}

		public void Read(JsonObject r)
		{
			// Resetting first means a null or non-dictionary input leaves an empty, invalid object
			// instead of values from an earlier read.
			Reset();

			if (r?.IsDictionary == true)
				Read(r.DictionaryObject);
		}

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			var readCount = reader.Count;
			// Only two or three keys are accepted. A dictionary with BuildTime, Environment and
			// one unknown key passes this test, which is why the three-key case is checked again
			// for RepositoryVersions.
			_wasReadValid = readCount >= 2 && readCount <= 3 && reader.ContainsKey(JsonKeyBuildTime) && reader.ContainsKey(JsonKeyEnvironment);

			if (!_wasReadValid)
				return;

			if (readCount == 3)
			{
				_wasReadValid = reader.ContainsKey(JsonKeyRepositoryVersions);

				if (!_wasReadValid)
					return;
			}

			var r = new JsonDeserializer(reader);

			if (readCount > 2)
			{
				r.GetListWithObjects<MonitorRepositoryVersionData>(JsonKeyRepositoryVersions, out _listRepositoryVersions, null, null, true);

				var listCount = _listRepositoryVersions?.Count ?? 0;

				// Every list entry must be valid on its own. The first invalid one ends the read
				// before BuildTime and Environment are taken.
				for (var n = 0; n < listCount; n++)
				{
					var pair = _listRepositoryVersions[n];

					_wasReadValid = pair.IsDataValid();

					if (!_wasReadValid)
						return;
				}
			}


			var key = r.GetString(JsonKeyBuildTime);

			// The value is written as local time, so it is converted back to UTC here;
			// a string that is missing or cannot be parsed marks the data invalid.
			_wasReadValid = DateTime.TryParse(key, out var buildTime);

			if (!_wasReadValid)
				return;

			_buildTime = buildTime.ToUniversalTime();

			_environment          = r.GetString(JsonKeyEnvironment);
			// Even after a successful parse, a build time equal to the default value or a blank
			// environment makes the data invalid.
			_wasReadValid       = _buildTime != default && !string.IsNullOrWhiteSpace(_environment);
		}

		public void Write(out JsonObject w)
		{
			var r = new Dictionary<string, JsonObject>(DictionaryCapacity);

			w = new JsonObject(r);

			Write(r);
		}

		public override void Write(IDictionary<string, JsonObject> dictionary)
		{
			var w = new JsonSerializationBuilder(dictionary);

			// The build time is written as a local-time string, which the parse in Read turns back
			// into UTC.
			w.AddEntry(JsonKeyBuildTime  , _buildTime.ToLocalTime().ToString())
			 .AddEntry(JsonKeyEnvironment, _environment);

			// A null or empty list is left out entirely, so the output has just two keys and
			// matches Read's two-key case.
			if ((_listRepositoryVersions?.Count ?? 0) > 0)
				w.AddEntry(JsonKeyRepositoryVersions, JsonObject.ConvertListToJsonObject(_listRepositoryVersions));
		}

		public bool IsDataValid()
		{
			return _wasReadValid;
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			// The build time is shown under a UTC label, which holds after a successful Read
			// because Read stores the converted UTC value.
			var t = new HtmlWriter()
				   .Table()
				   .TableKeyValueHeader()
				   .TableKeyValueRecord(JsonKeyEnvironment   , _environment)
				   .TableKeyValueRecord("Build-Time (UTC)"   , _buildTime)
				   .TableKeyValueRecord("Repository-Versions", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listRepositoryVersions))
				   .TableEnd();

			return t.ToString();
		}

		public void Reset()
		{
			_buildTime      = default;
			_environment      = null;
			_listRepositoryVersions = null;
			_wasReadValid      = false;
		}

		#endregion
	}
}
