/*
 * Holds machine-wide CPU and memory usage percentages and converts them to and from a flat JSON
 * object with "cu" and "mu" keys. Values arrive through the constructors, the internal setters,
 * Randomize or Read. Each setter stores a value above 100 as 0. One internal Write emits every
 * field that has a value. The other takes InsightRequestFlags and emits only the requested fields,
 * into a new object or into a dictionary the caller is already building.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Server.Monitor;

namespace MivoRia.Common.Server.Insight
{
		public class InsightResponseMachineData : ICloneable, IEquatable<InsightResponseMachineData>,
		                                          IJsonReaderWriter, IRandomize
		{
				public const string ClassName = "InsightResponseMachineData";

				public const byte CurrentVersionValue = 1;

				public const string RandomizeVersionKey = ClassName + ".Version";

				public const string RandomizeCpuUsagePercentageKey =
						ClassName + ".CpuUsagePercentage";

				public const string RandomizeMemoryUsagePercentageKey =
						ClassName + ".MemoryUsagePercentage";

				private static readonly RandomizeParameter RandomizeVersion =
						new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

				private static readonly RandomizeParameter RandomizeCpuUsagePercentage =
						new RandomizeParameter(RandomizeCpuUsagePercentageKey, 0L, 100L);

				private static readonly RandomizeParameter RandomizeMemoryUsagePercentage =
						new RandomizeParameter(RandomizeMemoryUsagePercentageKey, 0L, 100L);

				private const string JsonKeyCpuUsagePercentage = "cu";

				private const string JsonKeyMemoryUsagePercentage = "mu";

				/// <summary>
				/// Null means no value, and every Write overload skips the key in that case.
				/// </summary>
				private byte? _cpuUsagePercentage;

				private byte? _memoryUsagePercentage;

				public byte? CpuUsagePercentage
				{
						get { return _cpuUsagePercentage; }

						// The setter is internal, so outside code can only set values through the
						// constructors, Read or Randomize. A value above 100 is stored as 0.
						internal set {
								_cpuUsagePercentage = value.HasValue
										                      ? (byte?)(100 >= value.Value ? value.Value : (byte)0)
										                      : null;
						}
				}

				public byte? MemoryUsagePercentage
				{
						get { return _memoryUsagePercentage; }

						internal set {
								_memoryUsagePercentage = value.HasValue
										                         ? (byte?)(100 >= value.Value ? value.Value : (byte)0)
										                         : null;
						}
				}

				public InsightResponseMachineData()
				{
				}

				public InsightResponseMachineData(byte cpuUsagePercentage, byte memoryUsagePercentage)
				{
						CpuUsagePercentage = cpuUsagePercentage;
						MemoryUsagePercentage = memoryUsagePercentage;
				}

				/// <summary>
				/// Percentages are rounded to the nearest whole number before the byte cast. For
				/// example, 42.6 becomes 43, and Math.Round's default midpoint rule turns 42.5 into
				/// 42. The setters then turn any result above 100 into 0.
				/// </summary>
				public InsightResponseMachineData(MonitorMachineData monitorMachineData)
				{
						CpuUsagePercentage = (byte)Math.Round((double)monitorMachineData.CpuPercentage);
						MemoryUsagePercentage = (byte)Math.Round((double)monitorMachineData.MemoryBytesPercentage);
				}

				public InsightResponseMachineData(InsightResponseMachineData copyFrom)
				{
						_cpuUsagePercentage = copyFrom._cpuUsagePercentage;
						_memoryUsagePercentage = copyFrom._memoryUsagePercentage;
				}

				public static IDictionary<string, RandomizeParameter> GetVersionParameters(
						byte version, IDictionary<string, RandomizeParameter> parameters)
				{
						return RandomizeUtility.GetVersionParameters(
								version, parameters, CurrentVersionValue, RandomizeVersionKey);
				}

#region ICloneable

				public object Clone() => new InsightResponseMachineData(this);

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
				/// Both keys are optional, and a missing key leaves its field null after Clear.
				/// Values are cast directly into the fields, so the setters' above-100 rule is not
				/// applied.
				/// </summary>
				public void Read(JsonObject reader)
				{
						Clear();

						var jsonObjects = reader.DictionaryObject;
						// A null dictionary makes the lifted comparison false, so nothing is read.
						if (0 < jsonObjects?.Count) {
								if (jsonObjects.TryGetValue(JsonKeyCpuUsagePercentage, out var child))
										_cpuUsagePercentage = (byte)child.IntegerObject;
								if (jsonObjects.TryGetValue(JsonKeyMemoryUsagePercentage, out child))
										_memoryUsagePercentage = (byte)child.IntegerObject;
						}
				}

#endregion

#region IEquatable

				/// <summary>
				/// Nullable equality treats null and 0 as different values. This differs from the
				/// drive comparison, which maps null to 0.
				/// </summary>
				public bool Equals(InsightResponseMachineData other)
				{
						bool equality = _cpuUsagePercentage.Equals(other._cpuUsagePercentage)
						                && _memoryUsagePercentage.Equals(other._memoryUsagePercentage);

						return equality;
				}

#endregion

#region IRandomize

				/// <summary>
				/// Both values are drawn through the setters from the 0 to 100 parameters.
				/// </summary>
				public void Randomize(IDictionary<string, RandomizeParameter> parameters)
				{
						CpuUsagePercentage = RandomizeUtility.RandomByte(parameters, RandomizeCpuUsagePercentage);
						MemoryUsagePercentage = RandomizeUtility.RandomByte(parameters, RandomizeMemoryUsagePercentage);
				}

#endregion

				public void Clear()
				{
						_cpuUsagePercentage = null;
						_memoryUsagePercentage = null;
				}

				/// <summary>
				/// Writes flat keys into the caller's dictionary, so machine values can sit beside
				/// other entries. Existing "cu" and "mu" entries are overwritten.
				/// </summary>
				internal void Write(IDictionary<string, JsonObject> dictionary)
				{
						if (_cpuUsagePercentage.HasValue)
								dictionary[JsonKeyCpuUsagePercentage] = new JsonObject((long)_cpuUsagePercentage.Value);
						if (_memoryUsagePercentage.HasValue)
								dictionary[JsonKeyMemoryUsagePercentage] = new JsonObject((long)_memoryUsagePercentage.Value);
				}

				internal void Write(out JsonObject writer, InsightRequestFlags requestFlags)
				{
						IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
						Write(dictionary, requestFlags);
						writer = new JsonObject(dictionary);
				}

				/// <summary>
				/// A field is written only when its flag bit is set and it has a value. For
				/// example, with only the CpuUsagePercentage flag set and both values present, the
				/// output is {"cu": value}. With no flags set, nothing is added.
				/// </summary>
				internal void Write(IDictionary<string, JsonObject> dictionary, InsightRequestFlags requestFlags)
				{
						if (0 < (requestFlags & InsightRequestFlags.CpuUsagePercentage) && _cpuUsagePercentage.HasValue)
								dictionary[JsonKeyCpuUsagePercentage] = new JsonObject((long)_cpuUsagePercentage.Value);
						if (0 < (requestFlags & InsightRequestFlags.MemoryUsagePercentage) &&
						    _memoryUsagePercentage.HasValue)
								dictionary[JsonKeyMemoryUsagePercentage] = new JsonObject((long)_memoryUsagePercentage.Value);
				}
		}
}
