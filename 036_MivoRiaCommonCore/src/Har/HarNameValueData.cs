/*
 * Serves as a protected-constructor base for a name and value string pair, converting it to and
 * from JSON under the keys "name" and "value". Write leaves out null or empty values. Read accepts
 * only the full keys. NameValueUrlEncoded gives a form-encoded "name=value" string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.Har
{
	public class HarNameValueData : IEquatable<HarNameValueData>, IJsonReaderWriter, IRandomize
	{
		#region Public Properties

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		/// <summary>
		/// Returns null when the name is null or empty. Otherwise both parts are URL-encoded and a
		/// null value counts as empty. Example: name "a b" and value "x&amp;y" give "a+b=x%26y".
		/// </summary>
		public string NameValueUrlEncoded
		{
			get
			{
				string result = null;
				if(!string.IsNullOrEmpty(_name))
				{
					result = string.Format(CultureInfo.InvariantCulture, "{0}={1}", HttpUtility.UrlEncode(_name), HttpUtility.UrlEncode(_value ?? string.Empty));
				}
				return result;
			}
		}

		public string Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}

		#endregion

		#region Constructor

		protected HarNameValueData()
		{ }

		protected HarNameValueData(HarNameValueData copyFrom)
		{
			_name = copyFrom._name;
			_value = copyFrom._value;
		}

		protected HarNameValueData(string name, string value)
		{
			Name = name;
			Value = value;
		}

		#endregion

		#region Write Region

		public virtual void Write(out JsonObject writer)
		{
			Dictionary<string, JsonObject> obj = new Dictionary<string, JsonObject>(5);
			writer = new JsonObject(obj);
			// Empty strings are omitted, so an empty name or value reads back as null.
			if(!string.IsNullOrEmpty(_name))
				obj[JsonKeyName] = new JsonObject(_name);
			if(!string.IsNullOrEmpty(_value))
				obj[JsonKeyValue] = new JsonObject(_value);
		}

		#endregion

		#region Read Region

		public virtual void Read(JsonObject reader)
		{
			Clear();
			IDictionary<string, JsonObject> obj = reader.DictionaryObject;
			if(obj != null)
			{
				if(obj.TryGetValue(JsonKeyName, out JsonObject objTemp))
					Name = objTemp.StringObject;
				if(obj.TryGetValue(JsonKeyValue, out objTemp))
					Value = objTemp.StringObject;
			}
		}

		#endregion

		#region Virtual Methods

		/// <summary>
		/// Uses ordinal string equality on both fields, with null equal to null. The other instance
		/// must not be null.
		/// </summary>
		public bool Equals(HarNameValueData other)
		{
			bool result = string.Equals(_name, other._name)
						&& string.Equals(_value, other._value);
			return result;
		}

		public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Both fields are overwritten directly, which leaves the same state that Clear
			// followed by assignment would.
			Name = RandomizeUtility.RandomString(parameters, RandomizeName);
			Value = RandomizeUtility.RandomString(parameters, RandomizeValue);
		}

		public virtual void Clear()
		{
			_name = null;
			_value = null;
		}

		#endregion

		#region Private Fields

		private string _name;
		private string _value;

		#endregion

		#region Constants

		public const string RandomizeNameKey = "HarNameValueData.Name";
		public const string RandomizeValueKey = "HarNameValueData.Value";

		internal const string JsonKeyName = "name";
		internal const string JsonKeyValue = "value";

		/// <summary>
		/// Name and value use the same 8 and 32 pair. Only the name parameter passes
		/// RandomizeStringCase.Any.
		/// </summary>
		private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey
				, RandomizeStringCase.Any, 8, 32);
		private static readonly RandomizeParameter RandomizeValue = new EnglishStringRandomizeParameter(RandomizeValueKey
				, 8, 32);

		#endregion
	}
}
