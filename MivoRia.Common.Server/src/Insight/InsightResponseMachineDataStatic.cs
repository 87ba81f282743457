/*
 * Holds four machine facts (name, uptime in seconds, OS name and processor count) as nullable
 * values that start empty and are set by filling from the local machine, by copying, by
 * randomizing or by reading JSON. Writing emits only the values that are set, and the flag-driven
 * overloads further limit output to the requested fields. The boot time is kept only in memory, so
 * a copy that asks for a refresh can recompute uptime from it. Instances that were read or
 * randomized have no boot time, so a refresh leaves their uptime as it is. The property setters
 * cap out-of-range values, but some paths assign the fields directly and skip those caps.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Server.Monitor;

namespace MivoRia.Common.Server.Insight
{
		/// <summary>
		/// Machine facts that rarely change, under "mn", "mu", "os" and "pc". The uptime key "mu"
		/// is the same string as the memory key in the load record, so the two must not share one
		/// dictionary.
		/// </summary>
		public class InsightResponseMachineDataStatic : ICloneable, IEquatable<InsightResponseMachineDataStatic>,
		                                                IJsonReaderWriter, IRandomize
		{
				public const string ClassName = "InsightResponseMachineDataStatic";

				public const byte CurrentVersionValue = 1;

				public const string RandomizeVersionKey = ClassName + ".Version";

				public const string RandomizeMachineNameKey = ClassName + ".MachineName";

				public const string RandomizeMachineUptimeSecKey =
						ClassName + ".MachineUptimeSec";

				public const string RandomizeOSNameKey = ClassName + ".OSName";

				public const string RandomizeProcessorCountKey = ClassName + ".ProcessorCount";

				private static readonly RandomizeParameter RandomizeVersion =
						new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

				private static readonly RandomizeParameter RandomizeMachineName =
						new EnglishStringRandomizeParameter(
								RandomizeMachineNameKey, RandomizeStringCase.Lower, 8, 16);

				private static readonly RandomizeParameter RandomizeMachineUptimeSec =
						new RandomizeParameter(
								RandomizeMachineUptimeSecKey, 1000L, 10000000L);

				private static readonly RandomizeParameter RandomizeOSName =
						new EnglishStringRandomizeParameter(
								RandomizeOSNameKey, RandomizeStringCase.Mix, 32, 64);

				private static readonly RandomizeParameter RandomizeProcessorCount =
						new RandomizeParameter(RandomizeProcessorCountKey, 1L, 2L, 4L, 8L);

				private const string JsonKeyMachineName = "mn";

				private const string JsonKeyMachineUptimeSec = "mu";

				private const string JsonKeyOSName = "os";

				private const string JsonKeyProcessorCount = "pc";

				/// <summary>
				/// Only the ProcessorCount setter enforces this limit; the populating constructor
				/// and Read assign the field directly.
				/// </summary>
				private const byte MaxProcessorCount = 128;

				private byte? _processorCount;

				private int? _machineUptimeSec;

				private string _machineName;

				private string _osName;

				/// <summary>
				/// Remembered so a copy can recompute uptime later; it is not serialized, so read
				/// or randomized instances keep DateTime.MinValue.
				/// </summary>
				private DateTime _machineLastBootupTimeUtc;

				public string MachineName
				{
						get { return _machineName; }

						internal set { ConfigParameter.SetMember(ref _machineName, value, 32, RandomizeMachineNameKey); }
				}

				public int? MachineUptimeSec
				{
						get { return _machineUptimeSec; }

						internal set {
								// Negative uptimes become 0, while null stays null.
								_machineUptimeSec = value.HasValue
										                    ? (int?)(0 < value.Value ? value.Value : 0)
										                    : null;
						}
				}

				public string OSName
				{
						get { return _osName; }

						internal set { ConfigParameter.SetMember(ref _osName, value, 255, RandomizeOSNameKey); }
				}

				public byte? ProcessorCount
				{
						get { return _processorCount; }

						internal set {
								// Counts above 128 are stored as 0.
								_processorCount = value.HasValue
										                  ? (byte?)(MaxProcessorCount >= value.Value ? value.Value : (byte)0)
										                  : null;
						}
				}

				/// <summary>
				/// Leaves every value null and the boot time at DateTime.MinValue.
				/// </summary>
				public InsightResponseMachineDataStatic() : this(false)
				{
				}

				/// <summary>
				/// With populate false this builds the same empty instance as the default
				/// constructor.
				/// </summary>
				public InsightResponseMachineDataStatic(bool populate)
				{
						if (populate) {
								// Stored first because the uptime calculation below is given this
								// field, and later refreshing copies reuse it.
								_machineLastBootupTimeUtc = MonitorMachineData.LastBootupTimeUtc;
								MachineName = MonitorMachineData.MachineName;
								// Capped at 255 for the byte cast and assigned to the field, so
								// the setter's 128 limit does not apply to the local machine.
								_processorCount = (byte)Math.Min(byte.MaxValue, MonitorMachineData.ProcessorCount);
								OSName = MonitorMachineData.OSName;
								// Uptime is derived from the boot time rather than read, so it is
								// current when the object is built.
								UpdateMachineUptimeSec(_machineLastBootupTimeUtc);
						}
				}

				/// <summary>
				/// Goes through the setters, so a negative uptime becomes 0 and a count above 128
				/// becomes 0; the boot time stays MinValue, so a refreshing copy of this instance
				/// does not recompute uptime.
				/// </summary>
				public InsightResponseMachineDataStatic(
						string machineName, int machineUptimeSec, string osName, byte processorCount)
				{
						MachineName = machineName;
						MachineUptimeSec = machineUptimeSec;
						OSName = osName;
						ProcessorCount = processorCount;
				}

				public InsightResponseMachineDataStatic(
						InsightResponseMachineDataStatic copyFrom) : this(copyFrom, false)
				{
				}

				/// <summary>
				/// With updateMachineUptimeSec true, uptime is recomputed from the copied boot time
				/// instead of copied. If that boot time is MinValue, nothing is recomputed and the
				/// new instance's uptime stays null, not the source's value.
				/// </summary>
				public InsightResponseMachineDataStatic(
						InsightResponseMachineDataStatic copyFrom, bool updateMachineUptimeSec)
				{
						_machineName = copyFrom._machineName;
						_osName = copyFrom._osName;
						_processorCount = copyFrom._processorCount;
						_machineLastBootupTimeUtc = copyFrom._machineLastBootupTimeUtc;

						if (!updateMachineUptimeSec)
								_machineUptimeSec = copyFrom._machineUptimeSec;
						else
								UpdateMachineUptimeSec(copyFrom._machineLastBootupTimeUtc);
				}

				public static IDictionary<string, RandomizeParameter> GetVersionParameters(
						byte version, IDictionary<string, RandomizeParameter> parameters)
				{
						return RandomizeUtility.GetVersionParameters(
								version, parameters, CurrentVersionValue, RandomizeVersionKey);
				}

#region ICloneable

				/// <summary>
				/// Uses the non-refreshing copy, so the clone's uptime is the stored value, not a
				/// recomputed one.
				/// </summary>
				public object Clone()
				{
						return new InsightResponseMachineDataStatic(this);
				}

#endregion

#region Override

				/// <summary>
				/// Writes every set field without request-flag filtering; an instance with nothing
				/// set gives the text of a JsonObject built from an empty dictionary.
				/// </summary>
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
				/// Clear runs first so keys absent from the input read back as null. The boot time
				/// is not reset, so any value held from before survives a read.
				/// </summary>
				public void Read(JsonObject reader)
				{
						Clear();

						var jsonObjects = reader.DictionaryObject;
						if (0 < jsonObjects?.Count) {
								if (jsonObjects.TryGetValue(JsonKeyMachineName, out var child))
										MachineName = child.StringObject;
								// Goes through the setter, so a negative value in the input is
								// stored as 0.
								if (jsonObjects.TryGetValue(JsonKeyMachineUptimeSec, out child))
										MachineUptimeSec = (int)child.IntegerObject;
								if (jsonObjects.TryGetValue(JsonKeyOSName, out child))
										OSName = child.StringObject;
								// Assigned to the field rather than the property, so the setter's
								// 128 cap is not applied to read values.
								if (jsonObjects.TryGetValue(JsonKeyProcessorCount, out child))
										_processorCount = (byte)child.IntegerObject;
						}
				}

#endregion

#region IEquatable

				/// <summary>
				/// All four values are compared with nullable equality, so null matches only null.
				/// The boot time is not compared, so a populated instance equals its
				/// written-and-read copy when the four values match.
				/// </summary>
				public bool Equals(InsightResponseMachineDataStatic other)
				{
						bool equality = string.Equals(_machineName, other._machineName, StringComparison.Ordinal)
						                && _machineUptimeSec.Equals(other._machineUptimeSec)
						                && string.Equals(_osName, other._osName, StringComparison.Ordinal)
						                && _processorCount.Equals(other._processorCount);

						return equality;
				}

#endregion

#region IRandomize

				/// <summary>
				/// Every value passes through its setter and gets the same caps as caller input;
				/// the boot time is left unchanged.
				/// </summary>
				public void Randomize(IDictionary<string, RandomizeParameter> parameters)
				{
						MachineName = RandomizeUtility.RandomString(parameters, RandomizeMachineName);
						MachineUptimeSec = RandomizeUtility.RandomInt(parameters, RandomizeMachineUptimeSec);
						OSName = RandomizeUtility.RandomString(parameters, RandomizeOSName);
						ProcessorCount = RandomizeUtility.RandomByte(parameters, RandomizeProcessorCount);
				}

#endregion

				/// <summary>
				/// Only the four serialized values are reset; the boot time remains, so a later
				/// refreshing copy can still recompute uptime.
				/// </summary>
				public void Clear()
				{
						_machineName = null;
						_machineUptimeSec = null;
						_osName = null;
						_processorCount = null;
				}

				internal void UpdateMachineUptimeSec(DateTime machineLastBootupTimeUtc)
				{
						// MinValue means no boot time is known, and the previous uptime is left
						// unchanged.
						if (!machineLastBootupTimeUtc.Equals(DateTime.MinValue)) {
								// A boot time later than the current time gives a negative span,
								// and because the field is assigned directly, the negative result
								// is stored without the setter's floor of 0.
								var uptimeSec = DateTime.UtcNow - machineLastBootupTimeUtc;
								// The cast comes before Math.Min, so spans past int.MaxValue
								// seconds are not capped by it. For example, 90061.4 seconds,
								// which is one day plus 1:01:01.4, rounds to 90061.
								_machineUptimeSec = Math.Min(int.MaxValue, (int)Math.Round(uptimeSec.TotalSeconds));
						}
				}

				internal void Write(IDictionary<string, JsonObject> dictionary)
				{
						// Empty strings are skipped as well as null, so they read back as missing.
						if (!string.IsNullOrEmpty(_machineName))
								dictionary[JsonKeyMachineName] = new JsonObject(_machineName);
						if (_machineUptimeSec.HasValue)
								dictionary[JsonKeyMachineUptimeSec] = new JsonObject((long)_machineUptimeSec.Value);
						if (!string.IsNullOrEmpty(_osName))
								dictionary[JsonKeyOSName] = new JsonObject(_osName);
						if (_processorCount.HasValue)
								dictionary[JsonKeyProcessorCount] = new JsonObject((long)_processorCount.Value);
				}

				/// <summary>
				/// The flag-filtered form of the public Write, for callers that ask for only some
				/// fields.
				/// </summary>
				internal void Write(out JsonObject writer, InsightRequestFlags requestFlags)
				{
						IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
						Write(dictionary, requestFlags);
						// When no requested field has a value, the result is JsonObject.Null
						// rather than an empty object.
						writer = 0 < dictionary.Count ? new JsonObject(dictionary) : JsonObject.Null;
				}

				/// <summary>
				/// Each field is written only when its flag bit is set and the value is present.
				/// For example, MachineName and OSName requested on an instance that has only a
				/// name writes just "mn", and the overload above then returns an object rather than
				/// JsonObject.Null.
				/// </summary>
				internal void Write(IDictionary<string, JsonObject> dictionary, InsightRequestFlags requestFlags)
				{
						if (0 < (requestFlags & InsightRequestFlags.MachineName) && !string.IsNullOrEmpty(_machineName))
								dictionary[JsonKeyMachineName] = new JsonObject(_machineName);
						if (0 < (requestFlags & InsightRequestFlags.MachineUptimeSec) && _machineUptimeSec.HasValue)
								dictionary[JsonKeyMachineUptimeSec] = new JsonObject((long)_machineUptimeSec.Value);
						if (0 < (requestFlags & InsightRequestFlags.OSName) && !string.IsNullOrEmpty(_osName))
								dictionary[JsonKeyOSName] = new JsonObject(_osName);
						if (0 < (requestFlags & InsightRequestFlags.ProcessorCount) && _processorCount.HasValue)
								dictionary[JsonKeyProcessorCount] = new JsonObject((long)_processorCount.Value);
				}
		}
}
