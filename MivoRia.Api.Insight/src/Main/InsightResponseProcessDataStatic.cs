/*
 * Holds a process's descriptive data (name, version, release-build flag, user name and uptime in
 * seconds) and converts it to and from a JSON dictionary with two-letter keys. Three static
 * overrides, shared by every instance and guarded by one lock, take precedence over the instance's
 * name, version and build flag in the getters and the writers, but Equals compares only the
 * instance fields. The populating constructor records a start time, and the copy constructor can
 * turn that start time into an uptime. Read clears everything, then sets only the keys present;
 * the flag-filtered Write emits only requested members and yields JsonObject.Null when none
 * qualify.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
// ReSharper disable StringCompareToIsCultureSpecific

namespace MivoRia.Api.Insight.Main
{
	public class InsightResponseProcessDataStatic : ICloneable, IEquatable<InsightResponseProcessDataStatic>, Core.IJsonReaderWriter, Core.IRandomize
	{
		/* public */

		public static bool? IsBuildTypeReleaseOverride { get { lock (_lockObject) { return _isBuildTypeReleaseOverride; } } set { lock (_lockObject) { _isBuildTypeReleaseOverride = value; } } }
		/// <summary>
		/// An empty string is stored as null, so assigning "" removes the override and ProcessName
		/// falls back to the instance value.
		/// </summary>
		public static string ProcessNameOverride { get { lock (_lockObject) { return _processNameOverride; } } set { lock (_lockObject) { _processNameOverride = (!string.IsNullOrEmpty(value) ? value : null); } } }
		public static string ProcessVersionOverride { get { lock (_lockObject) { return _processVersionOverride; } } set { lock (_lockObject) { _processVersionOverride = (!string.IsNullOrEmpty(value) ? value : null); } } }

		/// <summary>
		/// Used both as the value of RandomizeVersion and as the current version passed to
		/// RandomizeUtility.GetVersionParameters.
		/// </summary>
		public const byte CurrentVersionValue = 1;

		/// <summary>
		/// Each key names one entry in the parameter dictionary given to Randomize; the member keys
		/// are also handed to ConfigParameter.SetMember by the setters.
		/// </summary>
		public const string RandomizeVersionKey               = "InsightResponseProcessDataStatic.Version";
		public const string RandomizeIsBuildTypeReleaseKey    = "InsightResponseProcessDataStatic.IsBuildTypeRelease";
		public const string RandomizeProcessNameKey           = "InsightResponseProcessDataStatic.ProcessName";
		public const string RandomizeProcessUptimeSecKey      = "InsightResponseProcessDataStatic.ProcessUptimeSec";
		public const string RandomizeProcessVersionKey        = "InsightResponseProcessDataStatic.ProcessVersion";
		public const string RandomizeUserNameKey              = "InsightResponseProcessDataStatic.UserName";

		/// <summary>
		/// The override wins whenever it has a value: an override of false with an instance value
		/// of true reports false.
		/// </summary>
		public bool? IsBuildTypeRelease { get { bool? result = IsBuildTypeReleaseOverride; if (!result.HasValue) return _isBuildTypeRelease; return new bool?(result.Value); } }
		/// <summary>
		/// Reads return the static override when one is set, so the stored field shows only when no
		/// override exists and in Equals.
		/// </summary>
		public string ProcessName { get { return ProcessNameOverride ?? _processName; } internal set { Core.ConfigParameter.SetMember(ref _processName, value, 32, RandomizeProcessNameKey, Core.ConfigParameter.SetMemberOptions.None); } }
		/// <summary>
		/// Negative values are clamped to zero: -5 is stored as 0, 7 stays 7, and null clears the
		/// uptime.
		/// </summary>
		public int?   ProcessUptimeSec { get { return _processUptimeSec; } internal set { if (value.HasValue) _processUptimeSec = new int?(0 < value.Value ? value.Value : 0); else _processUptimeSec = null; } }
		public string ProcessVersion { get { return ProcessVersionOverride ?? _processVersion; } internal set { Core.ConfigParameter.SetMember(ref _processVersion, value, 32, RandomizeProcessVersionKey, Core.ConfigParameter.SetMemberOptions.None); } }
		public string UserName { get { return _userName; } internal set { Core.ConfigParameter.SetMember(ref _userName, value, 32, RandomizeUserNameKey, Core.ConfigParameter.SetMemberOptions.None); } }

		/* constructors */

		public InsightResponseProcessDataStatic() : this(false)
		{
		}

		/// <summary>
		/// Without populate every member stays null and the start time stays DateTime.MinValue.
		/// With populate the start time is now, so any uptime later derived from it counts from
		/// this construction.
		/// </summary>
		public InsightResponseProcessDataStatic(bool populate)
		{
			if (populate)
			{
				_processStartTimeUtc = DateTime.UtcNow;
				ProcessName = Server.MonitorProcessData.Name;
				ProcessVersion = Server.MonitorProcessData.ApplicationVersion;
				// Assigned to the field because IsBuildTypeRelease has no setter.
				_isBuildTypeRelease = Core.ProcessUtility.IsBuildTypeRelease;
				UserName = Server.MonitorProcessData.UserName;
			}
		}

		public InsightResponseProcessDataStatic(InsightResponseProcessDataStatic copyFrom) : this(copyFrom, false)
		{
		}

		/// <summary>
		/// Copies fields rather than properties, so static overrides are not frozen into the copy.
		/// Uptime is either copied or recomputed from the source's start time; a source built
		/// without populate has MinValue there, which leaves the copy's uptime null.
		/// </summary>
		public InsightResponseProcessDataStatic(InsightResponseProcessDataStatic copyFrom, bool updateProcessUptimeSec)
		{
			this._processName = copyFrom._processName;
			this._processVersion = copyFrom._processVersion;
			this._isBuildTypeRelease = copyFrom._isBuildTypeRelease;
			this._userName = copyFrom._userName;
			if (!updateProcessUptimeSec) this._processUptimeSec = copyFrom._processUptimeSec;
			else UpdateProcessUptimeSec(copyFrom._processStartTimeUtc);
		}

		/* public methods */

		public static IDictionary<string, Core.RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, Core.RandomizeParameter> parameters)
		{
			return Core.RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		public object Clone()
		{
			// Copies the uptime as stored instead of recomputing it.
			return new InsightResponseProcessDataStatic(this);
		}

		public override string ToString()
		{
			// Uses the unfiltered writer, so every member with a value appears.
			Core.JsonObject writer; Write(out writer);
			return writer.ToString();
		}

		public void Write(out Core.JsonObject writer)
		{
			IDictionary<string, Core.JsonObject> dictionary = new Dictionary<string, Core.JsonObject>();
			Write(dictionary);
			writer = new Core.JsonObject(dictionary);
		}

		public void Read(Core.JsonObject reader)
		{
			// Clearing first makes keys missing from reader end up null instead of keeping earlier
			// values; the start time is not reset.
			Clear();
			IDictionary<string, Core.JsonObject> dictionary = reader.DictionaryObject;
			if (dictionary != null && 0 < dictionary.Count)
			{
				Core.JsonObject member;
				if (dictionary.TryGetValue(JsonKeyProcessName, out member)) ProcessName = member.StringObject;
				if (dictionary.TryGetValue(JsonKeyProcessVersion, out member)) ProcessVersion = member.StringObject;
				// The uptime setter then clamps a negative value to 0.
				if (dictionary.TryGetValue(JsonKeyProcessUptimeSec, out member)) ProcessUptimeSec = (int)member.IntegerObject;
				// Only exactly 1 reads as true; 0, 2 or -1 all become false.
				if (dictionary.TryGetValue(JsonKeyIsBuildTypeRelease, out member)) _isBuildTypeRelease = member.IntegerObject == 1;
				if (dictionary.TryGetValue(JsonKeyUserName, out member)) UserName = member.StringObject;
			}
		}

		public bool Equals(InsightResponseProcessDataStatic other)
		{
			// Compares the raw fields, ignoring the static overrides. Nullable members go through
			// GetValueOrDefault, so a null uptime equals 0 and a null build flag equals false.
			return !ReferenceEquals(other, null) &&
			       string.Equals(_processName, other._processName, StringComparison.Ordinal) &&
			       string.Equals(_processVersion, other._processVersion, StringComparison.Ordinal) &&
			       _processUptimeSec.GetValueOrDefault().Equals(other._processUptimeSec.GetValueOrDefault()) &&
			       _isBuildTypeRelease.GetValueOrDefault().Equals(other._isBuildTypeRelease.GetValueOrDefault()) &&
			       string.Equals(_userName, other._userName, StringComparison.Ordinal);
		}

		public void Randomize(IDictionary<string, Core.RandomizeParameter> parameters)
		{
			// The drawn version byte is discarded.
			Core.RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			ProcessName = Core.RandomizeUtility.RandomString(parameters, RandomizeProcessName);
			ProcessVersion = string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}", Core.RandomizeUtility.RandomByte(parameters, RandomizeProcessVersion), Core.RandomizeUtility.RandomByte(parameters, RandomizeProcessVersion), Core.RandomizeUtility.RandomByte(parameters, RandomizeProcessVersion), Core.RandomizeUtility.RandomByte(parameters, RandomizeProcessVersion));
			ProcessUptimeSec = Core.RandomizeUtility.RandomInt(parameters, RandomizeProcessUptimeSec);
			// Set through the field because the property is read-only.
			_isBuildTypeRelease = Core.RandomizeUtility.RandomBoolean(parameters, RandomizeIsBuildTypeRelease);
			UserName = Core.RandomizeUtility.RandomString(parameters, RandomizeUserName);
		}

		/// <summary>
		/// The start time is left untouched, so UpdateProcessUptimeSec still works after Clear.
		/// </summary>
		public void Clear()
		{
			_processName = null;
			_processVersion = null;
			_processUptimeSec = null;
			_isBuildTypeRelease = null;
			_userName = null;
		}

		/* internal */

		bool? _isBuildTypeRelease;
		string _processName;
		string _processVersion;
		string _userName;
		int? _processUptimeSec;
		DateTime _processStartTimeUtc;

		/// <summary>
		/// DateTime.MinValue marks a missing start time, and uptime is then left as it was.
		/// Otherwise elapsed seconds are rounded: 90.6 seconds gives 91.
		/// </summary>
		internal void UpdateProcessUptimeSec(DateTime processStartTimeUtc)
		{
			if (!processStartTimeUtc.Equals(DateTime.MinValue))
			{
				TimeSpan span = DateTime.UtcNow - processStartTimeUtc;
				_processUptimeSec = Math.Min(int.MaxValue, (int)Math.Round(span.TotalSeconds));
			}
		}

		/// <summary>
		/// Name, version and build flag go through the override-aware getters, user name through
		/// its field; null or empty strings and null values are omitted, and the flag is written as
		/// 1 or 0 to match Read.
		/// </summary>
		internal void Write(IDictionary<string, Core.JsonObject> dictionary)
		{
			string value = ProcessName; if (!string.IsNullOrEmpty(value)) dictionary[JsonKeyProcessName] = new Core.JsonObject(value);
			value = ProcessVersion; if (!string.IsNullOrEmpty(value)) dictionary[JsonKeyProcessVersion] = new Core.JsonObject(value);
			if (_processUptimeSec.HasValue) dictionary[JsonKeyProcessUptimeSec] = new Core.JsonObject((long)_processUptimeSec.Value);
			if (IsBuildTypeRelease.HasValue) dictionary[JsonKeyIsBuildTypeRelease] = new Core.JsonObject(IsBuildTypeRelease.Value ? 1L : 0L);
			if (!string.IsNullOrEmpty(_userName)) dictionary[JsonKeyUserName] = new Core.JsonObject(_userName);
		}

		/// <summary>
		/// Returning JsonObject.Null when nothing was written lets callers tell an empty result
		/// from an empty object.
		/// </summary>
		internal void Write(out Core.JsonObject writer, InsightRequestFlags requestFlags)
		{
			IDictionary<string, Core.JsonObject> dictionary = new Dictionary<string, Core.JsonObject>();
			Write(dictionary, requestFlags);
			if (0 < dictionary.Count)
				writer = new Core.JsonObject(dictionary);
			else
				writer = Core.JsonObject.Null;
		}

		/// <summary>
		/// A member is written only when its flag bit is set and it has a value: with just the
		/// ProcessName bit set and an empty name, the dictionary stays unchanged.
		/// </summary>
		internal void Write(IDictionary<string, Core.JsonObject> dictionary, InsightRequestFlags requestFlags)
		{
			string value;
			if (0 < (requestFlags &  InsightRequestFlags.ProcessDataStaticProcessName)) { value = ProcessName; if (!string.IsNullOrEmpty(value)) dictionary[JsonKeyProcessName] = new Core.JsonObject(value); }
			if (0 < (requestFlags &  InsightRequestFlags.ProcessDataStaticProcessVersion)) { value = ProcessVersion; if (!string.IsNullOrEmpty(value)) dictionary[JsonKeyProcessVersion] = new Core.JsonObject(value); }
			if ((0 < (requestFlags & InsightRequestFlags.ProcessDataStaticProcessUptimeSec)) && _processUptimeSec.HasValue) dictionary[JsonKeyProcessUptimeSec] = new Core.JsonObject((long)_processUptimeSec.Value);
			if (0 < (requestFlags & InsightRequestFlags.ProcessDataStaticIsBuildTypeRelease) && IsBuildTypeRelease.HasValue) dictionary[JsonKeyIsBuildTypeRelease] = new Core.JsonObject(IsBuildTypeRelease.Value ? 1L : 0L);
			if ((0 < (requestFlags & InsightRequestFlags.ProcessDataStaticUserName)) && !string.IsNullOrEmpty(_userName)) dictionary[JsonKeyUserName] = new Core.JsonObject(_userName);
		}

		/* private static */

		// ReSharper disable once InconsistentNaming
		const string JsonKeyProcessName    = "pn";
		// ReSharper disable once InconsistentNaming
		const string JsonKeyProcessUptimeSec   = "pu";
		// ReSharper disable once InconsistentNaming
		const string JsonKeyProcessVersion = "pv";
		// ReSharper disable once InconsistentNaming
		const string JsonKeyIsBuildTypeRelease = "br";
		// ReSharper disable once InconsistentNaming
		const string JsonKeyUserName       = "un";

		/// <summary>
		/// Backing fields for the static override properties; all three are read and written only
		/// under _lockObject.
		/// </summary>
		static string _processNameOverride;
		static string _processVersionOverride;
		static bool? _isBuildTypeReleaseOverride;

		/// <summary>
		/// Bounds used by Randomize: names of 16 to 32 English characters in any case, uptime from
		/// 1000 to 10000000, and version parts from 0 to 10.
		/// </summary>
		static readonly Core.RandomizeParameter RandomizeVersion = new Core.RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		static readonly Core.RandomizeParameter RandomizeProcessName = new Core.EnglishStringRandomizeParameter(RandomizeProcessNameKey, Core.RandomizeStringCase.Any, 16, 32);
		static readonly Core.RandomizeParameter RandomizeProcessUptimeSec = new Core.RandomizeParameter(RandomizeProcessUptimeSecKey, 1000L, 10000000L);
		static readonly Core.RandomizeParameter RandomizeProcessVersion = new Core.RandomizeParameter(RandomizeProcessVersionKey, 0L, 10L);
		static readonly Core.RandomizeParameter RandomizeIsBuildTypeRelease = new Core.BooleanRandomizeParameter(RandomizeIsBuildTypeReleaseKey);
		static readonly Core.RandomizeParameter RandomizeUserName = new Core.EnglishStringRandomizeParameter(RandomizeUserNameKey, Core.RandomizeStringCase.Any, 16, 32);

		/// <summary>
		/// One lock shared by all three overrides, so each get or set of any override is serialised
		/// against the others.
		/// </summary>
		static object _lockObject = new object();
	}
}
