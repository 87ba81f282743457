using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Core.Har
{
	/// <summary>
	/// Represent a browser or creator json object.
	/// </summary>
	public class HarNameVersionData : IEquatable<HarNameVersionData>, IJsonReaderWriter, IRandomize
	{
		/// <summary>Key to lookup the randomization for Name in results returned from a call to
		/// Randomize. Provide a value for this key in the IDictionary passed to Randomize to adjust
		/// the randomization provided for this member.</summary>
		public const string	RandomizeNameKey = "HarNameVersionData.Name";

		/// <summary>Key to lookup the randomization for Version in results returned from a call to
		/// Randomize. Provide a value for this key in the IDictionary passed to Randomize to adjust
		/// the randomization provided for this member.</summary>
		public const string RandomizeVersionKey = "HarNameVersionData.Version";

		private static readonly RandomizeParameter	RandomizeName = new EnglishStringRandomizeParameter(
			RandomizeNameKey, RandomizeStringCase.Any, 8, 32);
		/// <summary>
		/// Both numbers of the version come from this one parameter, so a value under
		/// RandomizeVersionKey changes the major and minor parts together.
		/// </summary>
		private static readonly RandomizeParameter	RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1, 9);

		internal const string JsonKeyName = "name";
		internal const string JsonKeyVersion = "version";

		private string				_name;
		private string				_version;

		/// <summary>The type of application creating the HAR file.</summary>
		public string				Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>The version of the application used to create the HAR file.</summary>
		public string				Version
		{
			get { return _version; }
			set { _version = value; }
		}

		protected HarNameVersionData()
		{
		}

		protected HarNameVersionData(string name, string version)
		{
			Name = name;
			Version = version;
		}

		public virtual void Write(out JsonObject writer)
		{
			Dictionary<string, JsonObject> container = new Dictionary<string, JsonObject>(5);
			writer = new JsonObject(container);

			// Null and empty values are left out. Read then leaves them null, so an empty Name or
			// Version does not survive a round trip, and Equals against the original fails.
			if (!String.IsNullOrEmpty(_name)) container[JsonKeyName] = new JsonObject(_name);
			if (!String.IsNullOrEmpty(_version)) container[JsonKeyVersion] = new JsonObject(_version);
		}

		public virtual void Read(JsonObject reader)
		{
			// Clearing first means a key missing from the json yields null instead of a value kept
			// from an earlier read.
			Clear();
			JsonObject result;
			IDictionary<string, JsonObject> container = reader.DictionaryObject;
			if (null != container)
			{
				if (container.TryGetValue(JsonKeyName, out result)) Name = result.StringObject;
				if (container.TryGetValue(JsonKeyVersion, out result)) Version = result.StringObject;
			}
		}

		public bool Equals(HarNameVersionData other)
		{
			// String.Equals here is ordinal and case-sensitive; null equals only null.
			bool output = String.Equals(_name, other._name) &&
				String.Equals(_version, other._version);
			return output;
		}


		#region IRandomize

		public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Name = RandomizeUtility.RandomString(parameters, RandomizeName);
			// randomize a version between 1.1 and 9.9 (no zeroes)
			Version = String.Format(System.Globalization.CultureInfo.InvariantCulture,
				"{0}.{1}", RandomizeUtility.RandomInt(parameters, RandomizeVersion),
				RandomizeUtility.RandomInt(parameters, RandomizeVersion));
		}

		#endregion

		#region IClearable

		public virtual void Clear()
		{
			_name = null;
			_version = null;
		}

		#endregion
	}
}
