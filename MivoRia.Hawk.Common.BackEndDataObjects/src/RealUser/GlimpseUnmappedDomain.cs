using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
	/// <summary>
	/// GlimpseUnmappedDomain class is a data object that holds an unmapped domain with its count and last update time
	/// </summary>
	[Serializable]
	[DataContract]
	public class GlimpseUnmappedDomain : BaseVersionedData,
		IBinaryReaderWriter,
		ICloneable,
		IComparable<GlimpseUnmappedDomain>,
		IEquatable<GlimpseUnmappedDomain>, 
		IKey,
		IMonitorHeaderContentFooterPivoted,
		IRandomize
	{
		// Constants.
		private const string ClassName = "GlimpseUnmappedDomain";
		/// <summary>
		/// Bumping this changes the version written by base.Write and the default of the randomize
		/// version parameter; Read and Write must stay in step with any new field.
		/// </summary>
		public const byte CurrentVersionValue = 1;

		// Statics.
		public const string RandomizeVersionKey = "GlimpseUnmappedDomain.Version";
		public const string RandomizeCountKey = "GlimpseUnmappedDomain.Count";
		public const string RandomizeLastUpdateTimeKey = "GlimpseUnmappedDomain.LastUpdateTime";
		public const string RandomizeUrlKey = "GlimpseUnmappedDomain.Url";
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long)CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 1, 10);
		private static readonly RandomizeParameter RandomizeLastUpdateTime = new RandomizeParameter(RandomizeLastUpdateTimeKey, 0, 100);
		private static readonly RandomizeParameter RandomizeUrl = new EnglishStringRandomizeParameter(RandomizeUrlKey, 1, 10);

		// Backing fields.
		private DateTime _lastUpdateTime;
		private int _count;
		private string _url;

		// Properties.
		public DateTime LastUpdateTime
		{
			get
			{
				return _lastUpdateTime;
			}
			set
			{
				_lastUpdateTime = value;
			}
		}

		public int Count
		{
			get
			{
				return _count;
			}
			set
			{
				_count = value;
			}
		}

		public string Url
		{
			get
			{
				return _url;
			}
			set
			{
				// Null becomes an empty string; the 255 limit and the randomize key are handed to
				// ConfigParameter.SetMember.
				ConfigParameter.SetMember(ref _url, value ?? string.Empty, 255, RandomizeUrlKey);
			}
		}

		public override byte CurrentVersion
		{
			get { return CurrentVersionValue; }
		}

		public object Key
		{
			// The key is the url, matching the dictionary key that the job stores each domain
			// under.
			get { return _url; }
		}

		// Lock object.
		private readonly Object _lockObject = new Object();

		/// <summary>
		/// Default constructor
		/// </summary>
		public GlimpseUnmappedDomain()
		{}

		/// <summary>
		/// Constructor that takes the url as input
		/// </summary>
		public GlimpseUnmappedDomain(string url)
		{
			// A domain built from a url starts with count 1 and the current UTC time, so a fresh
			// entry is not expired on the next hourly check.
			IncrementCounter();
			Url = url;
		}

		/// <summary>
		/// Copy Constructor
		/// </summary>
		/// <param name="copyFrom">Existing instance to copy</param>
		public GlimpseUnmappedDomain(GlimpseUnmappedDomain copyFrom)
		{
			// All fields are value types or an immutable string, so this field copy gives Clone a
			// full independent copy.
			_lastUpdateTime = copyFrom._lastUpdateTime;
			_count = copyFrom._count;
			_url = copyFrom._url;
		}

		/// <summary>
		/// Gets the randomize parameters for a list of versions
		/// </summary>
		/// <param name="version">Version</param>
		/// <param name="parameters">Parameter dictionary</param>
		/// <returns>Updated parameters</returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// Set the version parameter.
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Clone method to duplicate the domain.
		/// </summary>
		/// <returns>Deep copy of this instance</returns>
		public object Clone()
		{
			return new GlimpseUnmappedDomain(this);
		}

		/// <summary>
		/// Writes the current domain to a binary stream.
		/// </summary>
		/// <param name="writer">Stream to write the object to.</param>
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);

			// The field order here must match Read exactly: time, count, then url, followed by the
			// end-of-record marker.
			BinaryFileUtility.WriteDateTime(writer, _lastUpdateTime);
			writer.Write(_count);
			BinaryFileUtility.WriteVarString1(writer, _url);

			// End of record check.
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		/// <summary>
		/// Reads the domain from a binary stream
		/// </summary>
		/// <param name="reader">Input stream to read the object from.</param>
		public override void Read(BinaryReader reader)
		{
			base.Read(reader);

			// Reads in the same order Write used; reordering either side corrupts the cached file.
			BinaryFileUtility.ReadDateTime(reader, ref _lastUpdateTime);
			_count = reader.ReadInt32();
			BinaryFileUtility.ReadVarString1(reader, ref _url);

			// End of record check.
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		/// <summary>
		/// Gets formatted Monitor information.
		/// </summary>
		/// <param name="format">Output format of the log string.</param>
		/// <returns>Formatted string.</returns>
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			writer.TableKeyValueRecord("Version", Version);
			writer.TableKeyValueRecord("Url", _url);
			writer.TableKeyValueRecord("Count", _count);
			writer.TableKeyValueRecord("Last-Update-Time (UTC)", _lastUpdateTime);

			return writer.ToString();
		}

		public string GetMonitorHeaderPivoted(MonitorFormat format)
		{
			if (format == MonitorFormat.HTML)
			{
				HtmlWriter writer = new HtmlWriter();
				writer.Table().Tr().Th("Url").Th("Count").Th("Last-Update-Time (UTC)").TrEnd();

				return writer.ToString();
			}
			if (format == MonitorFormat.CSV)
			{
				return "Url,Count,Last-Update-Time (UTC)\r\n";
			}

			return string.Empty;
		}

		public string GetMonitorContentPivoted(MonitorFormat format)
		{
			// Pivoted HTML and CSV use this fixed text format, while JSON passes the raw DateTime
			// to JsonObject.
			string lastUpdateTimeString = DateTimeUtility.GetString(_lastUpdateTime, DateTimeUtility.Format.MMddyyyyHHmmss);
			if (format == MonitorFormat.HTML)
			{
				HtmlWriter writer = new HtmlWriter();
				writer.Tr().Td(_url).Td(_count).Td(lastUpdateTimeString).TrEnd();

				return writer.ToString();
			}
			if (format == MonitorFormat.CSV)
			{
				// The url is written without quoting, so a url holding a comma adds an extra CSV
				// column.
				return string.Format("{0},{1},{2}", _url, _count, lastUpdateTimeString);
			}
			if (format == MonitorFormat.JSON)
			{
				JsonObject obj = new JsonObject(new Dictionary<string, JsonObject>
				{
					{ "Url",  new JsonObject(_url) },
					{ "Count", new JsonObject((long)_count) },
					{ "LastUpdateTime", new JsonObject(_lastUpdateTime) }
				});

				return obj.ToString();
			}

			return string.Empty;
		}

		/// <summary>
		/// Tests another instance for equality using value-based semantics.
		/// </summary>
		/// <param name="other">Object to test equality with</param>
		/// <returns>True if other object is value based equal, False otherwise</returns>
		public bool Equals(GlimpseUnmappedDomain other)
		{
			// Equality includes the base versioned data, so two entries with the same url but
			// different count or time are not equal.
			bool match = base.Equals(other) &&
				_count.Equals(other._count) &&
				_lastUpdateTime.Equals(other._lastUpdateTime) &&
				string.Equals(_url, other._url);

			return match;
		}

		/// <summary>
		/// Randomize the object using the randomize parameters.
		/// </summary>
		/// <param name="parameters">Randomize Parameters to use.</param>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_count = RandomizeUtility.RandomInt(parameters, RandomizeCount);
			_lastUpdateTime = RandomizeUtility.RandomDateTime(parameters, RandomizeLastUpdateTime);
			_url = RandomizeUtility.RandomString(parameters, RandomizeUrl);
		}

		public int CompareTo(GlimpseUnmappedDomain other)
		{
			// Orders by count first, then last update time, then url, all ascending; the job's
			// paging sorts with this, so the lowest counts come first.
			int value = _count.CompareTo(other._count);
			if (value == 0)
			{
				value = _lastUpdateTime.CompareTo(other._lastUpdateTime);
				if (value == 0)
				{
					// Only reached on equal count and time; it needs a non-null url, which the Url
					// setter ensures.
					value = _url.CompareTo(other._url);
				}
			}

			return value;
		}

		/// <summary>
		/// Call when a domain is added.
		/// </summary>
		public void IncrementCounter()
		{
			// The time is set on every hit, so expiry measures time since the last sighting, not
			// since the first one.
			_lastUpdateTime = DateTime.UtcNow;
			++_count;
		}
	}
}
