/*
 * Holds one name server's most recent DNS lookup duration in milliseconds and the UTC time it was
 * recorded, keyed by the name server string. Instances are duplicated through the copy constructor
 * and Clone, and compared field by field. They are written to and read from a binary stream in a
 * fixed field order and filled with random values from the Randomize parameters. They also render
 * as an HTML table header and row for monitoring. Update overwrites both measurement fields while
 * the name server stays as set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
	/// <summary>
	///     DNS experience cache data.
	///     This class is thread-safe.
	///     This class provides a default constructor for serialization reasons.
	///     This class is immutable except for Update.
	///     Update is thread-safe.
	/// </summary>
	internal class DnsExperienceNameServerCacheData :
		BaseVersionedData,
		IBinaryReaderWriter,
		ICloneable,
		IEquatable<DnsExperienceNameServerCacheData>,
		IKey,
		IRandomize
	{
		#region Members

		/// <summary>
		/// Returned by CurrentVersion, and passed as the current version to RandomizeUtility in
		/// GetVersionParameters and through RandomizeVersion.
		/// </summary>
		public const byte CurrentVersionValue = 1;

		public const string RandomizeVersionKey = "DnsExperienceCacheData.Version";
		public const string RandomizeMostRecentLookupTimeMSecKey = "DnsExperienceCacheData.MostRecentLookupTimeMSecK";
		public const string RandomizeNameServerKey = "DnsExperienceCacheData.NameServer";
		public const string RandomizeUtcTimestampKey = "DnsExperienceCacheData.UtcTimestamp";

		private static readonly RandomizeParameter RandomizeVersion = new(RandomizeVersionKey, CurrentVersionValue);
		/// <summary>
		/// Constructed with 10 and 999 as the range handed to RandomizeUtility.RandomInt for the
		/// lookup time.
		/// </summary>
		private static readonly RandomizeParameter RandomizeMostRecentLookupTimeMSec = new(RandomizeMostRecentLookupTimeMSecKey, 10, 999);
		private static readonly RandomizeParameter RandomizeNameServer = new EnglishStringRandomizeParameter(
			RandomizeNameServerKey,
			Common.Core.Randomize.RandomizeStringCase.TitleCase,
			12,
			18);
		private static readonly RandomizeParameter RandomizeUtcTimestamp = new(RandomizeUtcTimestampKey, 0, 100);

		private DateTime _utcTimestamp;
		private int _mostRecentLookupTimeMSec;
		private string _nameServer;

		#endregion Members

		#region Properties

		/// <summary>
		///     Getter and setter thread-safe.
		/// </summary>
		public int MostRecentLookupTimeMSec
		{
			// Interlocked.Add with 0 returns the current value as an atomic read without changing
			// it; the setter uses Exchange for the matching atomic write.
			get { return Interlocked.Add(ref _mostRecentLookupTimeMSec, 0); }
			set { Interlocked.Exchange(ref _mostRecentLookupTimeMSec, value); }
		}

		/// <summary>
		///     Name server that is the key to the properties of this class. Immutable once set. Must be set in a thread-safe manner.
		/// </summary>
		public string NameServer
		{
			get { return _nameServer; }
			// Hands the value to ConfigParameter.SetMember together with 255 and a label. Read and
			// the copy constructor assign _nameServer directly instead of going through here.
			set { ConfigParameter.SetMember(ref _nameServer, value, 255, "DnsExperienceNameServerCacheData.NameServer"); }
		}

		/// <summary>
		///     UTC timestamp of the most recent lookup. Must be set in a thread-safe manner.
		/// </summary>
		public DateTime UtcTimestamp
		{
			get { return _utcTimestamp; }
			set { _utcTimestamp = value; }
		}

		// Overrides

		public override byte CurrentVersion
		{
			get { return CurrentVersionValue; }
		}

		/// <summary>
		///     Key for the dictionary.
		/// </summary>
		public object Key
		{
			// Returns the same string as NameServer, so it is null for an instance built with the
			// parameterless constructor until NameServer is set or Read runs.
			get { return _nameServer; }
		}

		#endregion Properties

		#region Init & Singleton Support

		/// <summary>
		/// Leaves every field at its default, for callers that fill the object through Read or
		/// Randomize.
		/// </summary>
		public DnsExperienceNameServerCacheData()
		{
		}

		public DnsExperienceNameServerCacheData(string nameServer)
		{
			NameServer = nameServer;
		}

		/// <summary>
		/// Passes copyFrom to the base constructor, then copies the three fields directly,
		/// bypassing the NameServer setter; Clone relies on this constructor.
		/// </summary>
		public DnsExperienceNameServerCacheData(DnsExperienceNameServerCacheData copyFrom)
			: base(copyFrom)
		{
			_mostRecentLookupTimeMSec = copyFrom._mostRecentLookupTimeMSec;
			_nameServer = copyFrom._nameServer;
			_utcTimestamp = copyFrom._utcTimestamp;
		}

		#endregion Init & Singleton Support

		#region Static

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(
			byte version,
			IDictionary<string, RandomizeParameter> parameters)
		{
			// Delegates to RandomizeUtility with this type's current version and version key.
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		#endregion Static

		#region Object Overrides

		public override string ToString()
		{
			// Formats the timestamp with microsecond precision, while GetMonitorContent shows
			// milliseconds.
			return string.Format(
				CultureInfo.InvariantCulture,
				"{0} - lookup={1}, timestamp={2}",
				_nameServer,
				_mostRecentLookupTimeMSec,
				DateTimeUtility.GetString(_utcTimestamp, DateTimeUtility.Format.DateTimeMicro));
		}

		#endregion Object Overrides

		#region ICloneable Support

		public object Clone()
		{
			return new DnsExperienceNameServerCacheData(this);
		}

		#endregion ICloneable Support

		#region IBinaryReaderWriter Support

		/// <summary>
		/// The field order must match Read exactly: base data, timestamp, name server, the lookup
		/// time as a 4-byte Int32, then the end-of-record marker. Reordering or inserting a field
		/// makes existing data misread.
		/// </summary>
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			BinaryFileUtility.WriteDateTime(writer, _utcTimestamp);
			BinaryFileUtility.WriteVarString1(writer, _nameServer);
			writer.Write(_mostRecentLookupTimeMSec);
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			// Fills the fields by ref, bypassing the property setters.
			BinaryFileUtility.ReadDateTime(reader, ref _utcTimestamp);
			BinaryFileUtility.ReadVarString1(reader, ref _nameServer);
			_mostRecentLookupTimeMSec = reader.ReadInt32();
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		#endregion IBinaryReaderWriter Support

		#region IKeyBinaryReaderWriter Support

		public override string GetMonitorHeader(MonitorFormat format)
		{
			var writer = new HtmlWriter();
			// Opens the table and writes only the header row; each GetMonitorContent call supplies
			// one data row for it.
			writer.Table()
					.Tr()
					.Th("Name-Server")
					.Th("Lookup-Time<br/>(msec)")
					.Th("Timestamp (UTC)")
					.TrEnd();

			return writer.ToString();
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			var writer = new HtmlWriter();
			writer.Tr()
					.Td(_nameServer)
					.Td(_mostRecentLookupTimeMSec)
					.Td(DateTimeUtility.GetString(_utcTimestamp, DateTimeUtility.Format.DateTimeMilli))
					.TrEnd();

			return writer.ToString();
		}

		#endregion IKeyBinaryReaderWriter Support

		#region IEquatable<T> Support

		public bool Equals(DnsExperienceNameServerCacheData other)
		{
			// Base state is compared first. The static object.Equals treats two null name servers
			// as equal and compares strings by value, case-sensitively.
			var equals = base.Equals(other) &&
			             _utcTimestamp.Equals(other._utcTimestamp) &&
			             _mostRecentLookupTimeMSec.Equals(other._mostRecentLookupTimeMSec) &&
			             Equals(_nameServer, other._nameServer);
			return equals;
		}

		#endregion IEquatable<T> Support

		#region IRandomize Support

		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Each field is drawn through RandomizeUtility with the caller's parameters and the
			// matching static parameter, the name being 12 to 18 characters in title case.
			// NameServer is assigned through its setter here, unlike the other fields.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_utcTimestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeUtcTimestamp);
			_mostRecentLookupTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeMostRecentLookupTimeMSec);
			NameServer = RandomizeUtility.RandomString(parameters, RandomizeNameServer);
		}

		#endregion IRandomize Support

		#region Update - thread-safe

		/// <summary>
		///     Update the most recent lookup time and UTC timestamp.
		/// </summary>
		public void Update(DateTime utcTimestamp, int lookupTimeMSec)
		{
			// Writes both values as two plain field assignments with no validation; NameServer is
			// left unchanged.
			_utcTimestamp = utcTimestamp;
			_mostRecentLookupTimeMSec = lookupTimeMSec;
		}

		#endregion Update - thread-safe
	}
}
