using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.Har
{
	/// <summary>
	/// Represent a page json object in the har file.
	/// </summary>
	public class HarPage : IEquatable<HarPage>, IJsonReaderWriter, IRandomize
	{
		/// <summary>Key to lookup the randomization for Id in results returned from a call to
		/// Randomize. Provide a value for this key in the IDictionary passed to Randomize to adjust
		/// the randomization provided for this member.</summary>
		public const string	RandomizeIdKey = "HarPage.Id";

		/// <summary>Key to lookup the randomization for StartedDateTime in results returned from a call to
		/// Randomize. Provide a value for this key in the IDictionary passed to Randomize to adjust
		/// the randomization provided for this member.</summary>
		public const string RandomizeStartedDateTimeKey = "HarPage.StartedDateTime";

		/// <summary>Key to lookup the randomization for the Title in results returned from a call to
		/// Randomize. Provide a value for this key in the IDictionary passed to Randomize to adjust
		/// the randomization provided for this member.</summary>
		public const string RandomizeTitleKey = "HarPage.Title";

		private static readonly RandomizeParameter	RandomizeId = new RandomizeParameter(
			RandomizeIdKey, 1, 9);

		private static readonly RandomizeParameter	RandomizeStartedDateTime = new RandomizeParameter(
			RandomizeStartedDateTimeKey, 0, 100);

		private static readonly RandomizeParameter	RandomizeTitle = new EnglishStringRandomizeParameter(
			RandomizeTitleKey, RandomizeStringCase.AnyWithSpaces, 8, 64);

		internal const string JsonKeyIgnoreDocComplete = "ignoreDocComplete";
		internal const string JsonKeyIgnoreDocCompleteAbbreviated = "idc";

		internal const string JsonKeyStartedDateTime = "startedDateTime";
		internal const string JsonKeyStartedDateTimeAbbreviated = "st";

		internal const string JsonKeyId = "id";
		internal const string JsonKeyTitle = "title";

		private DateTime						_startedDateTime;
		private string							_id;
		private string							_title;

		private string							_startedDateTimeJson;
		private HarPageTimingsContainer			_pageTimings = new HarPageTimingsContainer();

		#region Properties

		/// <summary>
		/// A timestamp for the start of the page load.
		/// </summary>
		public DateTime StartedDateTime
		{
			get { return _startedDateTime; }
			set { _startedDateTime = value; }
		}

		/// <summary>
		/// An extension that represents whether the associated [capture side] web page iframe has a "doc complete".
		/// </summary>
		public bool IsIgnoreDocComplete { get; set; }

		/// <summary>
		/// The page timings.
		/// </summary>
		public HarPageTimingsContainer PageTimings
		{
			get { return _pageTimings; }
		}

		/// <summary>
		/// An identifier for the page. This is unique within a container of HarPage objects.
		/// </summary>
		public string Id
		{
			get { return _id; }
			set { _id = value; }
		}

		/// <summary>
		/// The title of the page. This is specific to the har file, and may be set when the page is committed to another
		/// serialization like mmdb.
		/// </summary>
		public string Title
		{
			get { return _title; }
			set { _title = value; }
		}

		/// <summary>
		/// This holds the page load start time as read from the json.
		/// </summary>
		public string StartedDateTimeJson
		{
			// * Getter for now.  Inner details, like how we got this from the har file and how we calculate the epoch seconds for
			// * gui generation, are not important.
			get { return _startedDateTimeJson; }
		}

		#endregion

		public HarPage()
		{
		}

		/// <summary>
		/// Create an object with with all properties set.
		/// </summary>
		/// <param name="startedDateTime"></param>
		/// <param name="id"></param>
		/// <param name="title"></param>
		public HarPage(DateTime startedDateTime, string id, string title, HarPageTimingsContainer pageTimings)
		{
			_startedDateTime = startedDateTime;
			Id = id;
			Title = title;
			// A null argument keeps the empty container from the initializer, so PageTimings is
			// never null.
			if (null != pageTimings) _pageTimings = pageTimings;
		}

		public void Write(out JsonObject writer)
		{
			JsonObject result;
			Dictionary<string, JsonObject> container = new Dictionary<string, JsonObject>(5);
			writer = new JsonObject(container);

			// Always written, even when unset as DateTime.MinValue. The round-trip "o" format
			// keeps all ticks and the Kind marker, which Read turns into UTC.
			container[JsonKeyStartedDateTime] = new JsonObject(_startedDateTime.ToString("o",
				System.Globalization.CultureInfo.InvariantCulture));
			if (!String.IsNullOrEmpty(_id)) container[JsonKeyId] = new JsonObject(_id);
			if (!String.IsNullOrEmpty(_title)) container[JsonKeyTitle] = new JsonObject(_title);

			// page timings
			if (null != _pageTimings)
			{
				_pageTimings.Write(out result);
				container["pageTimings"] = result;
			}
		}

		public void Read(JsonObject reader)
		{
			Clear();
			JsonObject result;
			IDictionary<string, JsonObject> container = reader.DictionaryObject;
			if (null != container)
			{
				// The abbreviated key is tried first and wins if both exist; when it is present
				// but unparsable, the long key is not tried. A failed parse leaves
				// DateTime.MinValue and StartedDateTimeJson null.
				if ((container.TryGetValue(JsonKeyStartedDateTimeAbbreviated, out result) || 
					 container.TryGetValue(JsonKeyStartedDateTime, out result)) && 
					DateTime.TryParse(result.StringObject, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out _startedDateTime)) {

					// The raw text is kept only when it parsed, and Write never writes it back.
					_startedDateTimeJson = result.StringObject;
				}

				// Only an integer 1 sets the flag; any other value leaves it as it was. Write
				// never writes this flag.
				if ((container.TryGetValue(JsonKeyIgnoreDocCompleteAbbreviated, out result) ||
					 container.TryGetValue(JsonKeyIgnoreDocComplete, out result)) && 1 == result.IntegerObject) {
					IsIgnoreDocComplete = true;
				}

				if (container.TryGetValue(JsonKeyId, out result)) Id = result.StringObject;
				if (container.TryGetValue(JsonKeyTitle, out result)) Title = result.StringObject;

				// As with the start time, the short key "pt" is preferred over "pageTimings";
				// timings are read into the existing container.
				if (container.TryGetValue("pt", out result)
					|| container.TryGetValue("pageTimings", out result))
				{
					_pageTimings.Read(result);
				}
			}
		}

		public bool Equals(HarPage other)
		{
			// IsIgnoreDocComplete and StartedDateTimeJson take no part in equality.
			// DateTime.Equals compares ticks only, so the same ticks with a different Kind count
			// as equal.
			bool output = _startedDateTime.Equals(other._startedDateTime) && String.Equals(_id, other._id)
				&& String.Equals(_title, other._title) && ObjectUtility.Equals(_pageTimings, other._pageTimings);
			return output;
		}

		#region IRandomize

		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Clear();

			_startedDateTime = RandomizeUtility.RandomDateTime(parameters, RandomizeStartedDateTime);
			// Ids are "page_" plus a small number, so pages randomized into one container can
			// share an Id.
			Id = String.Format(System.Globalization.CultureInfo.InvariantCulture, "page_{0}",
				RandomizeUtility.RandomInt(parameters, RandomizeId));
			Title = RandomizeUtility.RandomString(parameters, RandomizeTitle);

			_pageTimings.Randomize(parameters);
		}

		#endregion

		#region IClearable

		public void Clear()
		{
			// DateTime.MinValue stands for no start time, matching what a failed parse in Read
			// leaves.
			_startedDateTime = DateTime.MinValue;
			_startedDateTimeJson = null;
			_id = null;
			_title = null;
			_pageTimings.Clear();
		}

		#endregion
	}
}
