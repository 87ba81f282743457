/*
 * Serves as a protected-constructor base for values made of a MIME type and a text, converting
 * them to and from JSON and randomizing them. Write always uses the full keys "mimeType" and
 * "text" and leaves out null or empty values. Read also accepts the short keys "mt" and "tx".
 * Equality compares both strings.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.Har
{
	public class HarMimeTypeTextData : IEquatable<HarMimeTypeTextData>, IJsonReaderWriter, IRandomize
	{
		#region Public Properties

		public string MimeType
		{
			get
			{
				return _mimeType;
			}
			set
			{
				_mimeType = value;
			}
		}

		public string Text
		{
			get
			{
				return _text;
			}
			set
			{
				_text = value;
			}
		}

		#endregion

		#region Constructor

		protected HarMimeTypeTextData()
		{ }

		/// <summary>
		/// Copies both strings from another instance; strings are immutable, so the copy shares no
		/// changeable state.
		/// </summary>
		protected HarMimeTypeTextData(HarMimeTypeTextData copyFrom)
		{
			_mimeType = copyFrom._mimeType;
			_text = copyFrom._text;
		}

		protected HarMimeTypeTextData(string mimeType, string text)
		{
			MimeType = mimeType;
			Text = text;
		}

		#endregion

		#region Write Region

		public virtual void Write(out JsonObject writer)
		{
			Dictionary<string, JsonObject> obj = new Dictionary<string, JsonObject>(5);
			writer = new JsonObject(obj);
			// An empty string is not written, so it comes back as null after a write and read
			// round trip.
			if(!string.IsNullOrEmpty(_mimeType))
				obj[JsonKeyMimeType] = new JsonObject(_mimeType);
			if(!string.IsNullOrEmpty(_text))
				obj[JsonKeyText] = new JsonObject(_text);
		}

		#endregion

		#region Read Region

		public virtual void Read(JsonObject reader)
		{
			Clear();
			IDictionary<string, JsonObject> obj = reader.DictionaryObject;
			if(obj != null)
			{
				// The short key is checked first and wins when both are present, e.g.
				// {"mt":"a","mimeType":"b"} reads as "a".
				if(obj.TryGetValue(JsonKeyMimeTypeAbbreviated, out JsonObject objTemp)
						|| obj.TryGetValue(JsonKeyMimeType, out objTemp))
				{
					MimeType = objTemp.StringObject;
				}
				if(obj.TryGetValue(JsonKeyTextAbbrevaited, out objTemp)
						|| obj.TryGetValue(JsonKeyText, out objTemp))
				{
					Text = objTemp.StringObject;
				}
			}
		}

		#endregion

		#region Virtual Methods

		/// <summary>
		/// Uses ordinal string equality, so two null values are equal. The other instance must not
		/// be null.
		/// </summary>
		public bool Equals(HarMimeTypeTextData other)
		{
			bool result = string.Equals(_mimeType, other._mimeType)
						&& string.Equals(_text, other._text);
			return result;
		}

		public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Clearing before assigning both fields keeps the randomize behavior in line with
			// Read.
			Clear();
			MimeType = RandomizeUtility.RandomString(parameters, RandomizeMimeType);
			Text = RandomizeUtility.RandomString(parameters, RandomizeText);
		}

		public virtual void Clear()
		{
			_mimeType = null;
			_text = null;
		}

		#endregion

		#region Private Fields

		private string _mimeType;
		private string _text;

		#endregion

		#region Constants

		public const string RandomizeMimeTypeKey = "HarMimeTypeTextData.MimeType";
		public const string RandomizeTextKey = "HarMimeTypeTextData.Value";

		internal const string JsonKeyMimeType = "mimeType";
		internal const string JsonKeyMimeTypeAbbreviated = "mt";

			internal const string JsonKeyText = "text";
		internal const string JsonKeyTextAbbrevaited = "tx";

		/// <summary>
		/// The two length pairs, 8 to 32 and 8 to 255, are passed to the parameter constructors,
		/// keyed by the public Randomize*Key constants.
		/// </summary>
		private static readonly RandomizeParameter RandomizeMimeType = new EnglishStringRandomizeParameter(RandomizeMimeTypeKey
				, RandomizeStringCase.Any, 8, 32);
		private static readonly RandomizeParameter RandomizeText = new EnglishStringRandomizeParameter(RandomizeTextKey
				, 8, 255);

		#endregion
	}
}
