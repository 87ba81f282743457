/*
 * Holds one drive's name and disk-usage percentage and converts it to and from a JSON object keyed
 * by the drive name, shaped like {"C": {"du": 42}}. The Name and DiskUsagePercentage setters
 * normalize input, and the constructors and Randomize assign through them. Read clears the
 * instance and then hands the first JSON entry to ReadKeyValues. The internal Write fills a
 * caller-supplied dictionary, so several drives can share one JSON object. Randomize fills both
 * fields from the supplied parameters.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Server.Insight
{
		public class InsightResponseDriveDeviceData : ICloneable, IEquatable<InsightResponseDriveDeviceData>,
		                                              IJsonReaderWriter, IKey, IRandomize
		{
				public const string ClassName = "InsightResponseDriveDeviceData";

				public const byte CurrentVersionValue = 1;

				public const string RandomizeVersionKey = ClassName + ".Version";

				public const string RandomizeNameKey = ClassName + ".Name";

				public const string RandomizeDiskUsagePercentageKey = ClassName + ".DiskUsagePercentage";

				private static readonly RandomizeParameter RandomizeVersion =
						new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

				private static readonly RandomizeParameter RandomizeName =
						new RandomizeParameter(RandomizeNameKey, 'c', 'z', 1);

				/// <summary>
				/// Random disk usage is drawn from 0 to 100, the same range the DiskUsagePercentage
				/// setter keeps.
				/// </summary>
				private static readonly RandomizeParameter RandomizeDiskUsagePercentage =
						new RandomizeParameter(
								RandomizeDiskUsagePercentageKey, 0L, 100L);

				private string _name;

				/// <summary>
				/// Null means no value; in that case Write emits an empty object for the drive with
				/// no "du" entry.
				/// </summary>
				private byte? _diskUsagePercentage;

				private const string JsonKeyDiskUsagePercentage = "du";

				public string Name
				{
						get { return _name; }

						// The name is cut at the first colon and upper-cased, so "c:" or "c:\\"
						// becomes "C". A colon at index 0 is kept, so ":x" becomes ":X". A null
						// value is treated as an empty string.
						set {
								string tokens = value ?? string.Empty;
								int index = tokens.IndexOf(':');
								if (0 < index)
										tokens = tokens.Substring(0, index);
								ConfigParameter.SetMember(
										ref _name, tokens.ToUpperInvariant(), 8, RandomizeNameKey);
						}
				}

				public byte? DiskUsagePercentage
				{
						get { return _diskUsagePercentage; }

						// A value above 100 is stored as 0, not capped at 100. For example, 150
						// becomes 0, 100 stays 100, and null stays null.
						set {
								_diskUsagePercentage = value.HasValue
										                       ? (byte?)(100 >= value.Value ? value.Value : (byte)0)
										                       : null;
						}
				}

				/// <summary>
				/// Returns the normalized name, which is the same string Write uses as the JSON
				/// key.
				/// </summary>
				public object Key
				{
						get { return _name; }
				}

				public InsightResponseDriveDeviceData()
				{
				}

				public InsightResponseDriveDeviceData(string name, byte diskUsagePercentage)
				{
						Name = name;
						DiskUsagePercentage = diskUsagePercentage;
				}

				/// <summary>
				/// Copies the fields directly without passing them through the setters.
				/// </summary>
				public InsightResponseDriveDeviceData(
						InsightResponseDriveDeviceData copyFrom)
				{
						_name = copyFrom._name;
						_diskUsagePercentage = copyFrom._diskUsagePercentage;
				}

				public static IDictionary<string, RandomizeParameter> GetVersionParameters(
						byte version, IDictionary<string, RandomizeParameter> parameters)
				{
						return RandomizeUtility.GetVersionParameters(
								version, parameters, CurrentVersionValue, RandomizeVersionKey);
				}

#region ICloneable

				public object Clone()
				{
						return new InsightResponseDriveDeviceData(this);
				}

#endregion

#region Override

				public override string ToString()
				{
						Write(out var jsonWriter);
						return jsonWriter.ToString();
				}

#endregion

#region IJsonWriter

				public void Write(out JsonObject writer)
				{
						IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
						Write(dictionary);
						writer = new JsonObject(dictionary);
				}

#endregion

#region IJsonReader

				/// <summary>
				/// Only the first entry of the object is read; any further drive entries are
				/// ignored. A null or empty object leaves the instance cleared.
				/// </summary>
				public void Read(JsonObject reader)
				{
						Clear();

						var jsonObjects = reader.DictionaryObject;
						if (null != jsonObjects && 0 < jsonObjects.Count) {
								foreach (var kvp in jsonObjects) {
										ReadKeyValues(kvp.Key, kvp.Value);
										break;
								}
						}
				}

#endregion

#region IEquatable

				/// <summary>
				/// GetValueOrDefault makes a null disk usage equal to 0. Names are compared
				/// ordinally and case-sensitively, but the Name setter has already upper-cased both
				/// sides.
				/// </summary>
				public bool Equals(InsightResponseDriveDeviceData other)
				{
						bool equality = string.Equals(_name, other._name, StringComparison.Ordinal)
						                && _diskUsagePercentage.GetValueOrDefault().Equals(
								                other._diskUsagePercentage.GetValueOrDefault());

						return equality;
				}

#endregion

#region IRandomize

				public void Randomize(IDictionary<string, RandomizeParameter> parameters)
				{
						byte version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

						Name = RandomizeUtility.RandomString(parameters, RandomizeName);
						DiskUsagePercentage = RandomizeUtility.RandomByte(parameters, RandomizeDiskUsagePercentage);
				}

#endregion

				public void Clear()
				{
						_name = null;
						_diskUsagePercentage = null;
				}

				/// <summary>
				/// _name becomes the dictionary key, so a drive without a name cannot be written,
				/// and an existing entry with the same name is replaced.
				/// </summary>
				internal void Write(IDictionary<string, JsonObject> dictionary)
				{
						var driveValues = new Dictionary<string, JsonObject>();

						if (_diskUsagePercentage.HasValue)
								driveValues[JsonKeyDiskUsagePercentage] = new JsonObject((long)_diskUsagePercentage.Value);

						dictionary[_name] = new JsonObject(driveValues);
				}

				/// <summary>
				/// The name goes through the Name setter, so "d:" is stored as "D". The "du" value
				/// is cast straight into the field, so the setter's above-100 rule does not apply
				/// here.
				/// </summary>
				internal void ReadKeyValues(string name, JsonObject reader)
				{
						Name = name;
						_diskUsagePercentage = null;

						var jsonObjects = reader.DictionaryObject;
						// With a null dictionary the lifted comparison 0 < null is false, so the
						// percentage stays null.
						if (0 < jsonObjects?.Count) {
								if (jsonObjects.TryGetValue(JsonKeyDiskUsagePercentage, out var child))
										_diskUsagePercentage = (byte)child.IntegerObject;
						}
				}
		}
}
