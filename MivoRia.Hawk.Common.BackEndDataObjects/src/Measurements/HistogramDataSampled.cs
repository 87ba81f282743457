using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	/// <summary>
	///   An optimized implementation of HistogramData with an efficient add operation.  Suitable
	///   for continuous data measurement service.
	/// </summary>
	[Serializable]
	[DataContract]
	public class HistogramDataSampled: BaseVersionedData, IMeasurementSampled, ICloneable, IComparable<HistogramDataSampled>, IEquatable<HistogramDataSampled>, IRandomize, IJsonReaderWriter, IThinMedianMeasurement, IAverageMeasurement
	{
		/// <summary>
		/// </summary>
		/// <param name="intervals"> set to 0 to automaticaly setup the histogram analytically </param>
		/// <param name="isLogarithmic"> </param>
		/// <param name="intervalSize"> interval size to use. It can be overflow if there is more data than intervalSize * intervals </param>
		/// <param name="dataMax"> max of measurement data </param>
		public HistogramDataSampled(int intervals, bool isLogarithmic, int intervalSize, double dataMax): this(intervals, isLogarithmic, intervalSize, dataMax, 0, false, false)
		{
		}

		/// <summary>
		/// </summary>
		/// <param name="intervals"> set to 0 to automaticaly setup the histogram analytically </param>
		/// <param name="isLogarithmic"> </param>
		/// <param name="intervalSize"> interval size to use. It can be overflow if there is more data than intervalSize * intervals </param>
		/// <param name="dataMax"> max of measurement data </param>
		/// <param name="dataMin"> min of measurement data </param>
		public HistogramDataSampled(int intervals, bool isLogarithmic, int intervalSize, double dataMax, double dataMin): this(intervals, isLogarithmic, intervalSize, dataMax, dataMin, 0 < intervals && 0 < intervalSize, false)
		{
		}

		/// <summary>
		/// </summary>
		/// <param name="intervals"> set to 0 to automaticaly setup the histogram analytically </param>
		/// <param name="isLogarithmic"> </param>
		/// <param name="intervalSize"> interval size to use. It can be overflow if there is more data than intervalSize * intervals </param>
		/// <param name="dataMax"> - max of measurement data </param>
		/// <param name="allowExtraIntervalBeyondMax"> - to add an extra interval beyond the dataMax </param>
		public HistogramDataSampled(int intervals, bool isLogarithmic, int intervalSize, double dataMax, bool allowExtraIntervalBeyondMax): this(intervals, isLogarithmic, intervalSize, dataMax, 0, allowExtraIntervalBeyondMax, false)
		{
		}

		/// <summary>
		/// </summary>
		/// <param name="intervals"> set to 0 to automaticaly setup the histogram analytically </param>
		/// <param name="isLogarithmic"> </param>
		/// <param name="intervalSize"> interval size to use. It can be overflow if there is more data than intervalSize * intervals </param>
		/// <param name="dataMax"> - max of measurement data </param>
		/// <param name="allowExtraIntervalBeyondMax"> - to add an extra interval beyond the dataMax </param>
		/// <param name="allowZeroInterval"> - to add an extra interval for 0 </param>
		public HistogramDataSampled(int intervals, bool isLogarithmic, int intervalSize, double dataMax, bool allowExtraIntervalBeyondMax, bool allowZeroInterval): this(intervals, isLogarithmic, intervalSize, dataMax, 0, allowExtraIntervalBeyondMax, allowZeroInterval)
		{
		}

		/// <summary>
		/// </summary>
		/// <param name="intervals"> set to 0 to automaticaly setup the histogram analytically </param>
		/// <param name="isLogarithmic"> </param>
		/// <param name="intervalSize"> interval size to use. It can be overflow if there is more data than intervalSize * intervals </param>
		/// <param name="dataMax"> max of measurement data </param>
		/// <param name="dataMin"> min of measurement data </param>
		/// <param name="allowExtraIntervalBeyondMax"> - to add an extra interval beyond the dataMax </param>
		/// <param name="allowZeroInterval"> - to add an extra interval for 0 </param>
		public HistogramDataSampled(int intervals, bool isLogarithmic, int intervalSize, double dataMax, double dataMin, bool allowExtraIntervalBeyondMax, bool allowZeroInterval)
		{
			// The flag setters run before Initialize so the bucket layout it builds sees the zero
			// and overflow buckets; passing _bitFlags back in keeps those flags.
			AllowExtraIntervalBeyondMax = allowExtraIntervalBeyondMax;
			AllowZeroInterval = allowZeroInterval;
			IsLogarithmic = isLogarithmic;
			// Casting to ushort wraps large or negative counts; Initialize later clamps the result
			// to between 1 and MaxIntervals.
			Initialize((ushort)intervals, intervalSize, dataMax, dataMin, _bitFlags);
		}

		/// <summary>
		///   Clone a session
		/// </summary>
		/// <param name="copyFrom"> - the value to copy from </param>
		public HistogramDataSampled(HistogramDataSampled copyFrom): base(copyFrom)
		{
			// The layout is rebuilt from the source settings, so the bucket boundaries are
			// recomputed here and the source array is not shared.
			Initialize(copyFrom._intervals, copyFrom._intervalSize, copyFrom._dataMax, copyFrom._dataMin, copyFrom._bitFlags);
			// Taking the smaller length means a source with a different bucket count cannot index
			// past either array.
			int countData = Math.Min(CountData, copyFrom.CountData);
			for (int i = 0; i < countData; i++) _listIntervalCount[i] = copyFrom._listIntervalCount[i];
			_counter = copyFrom._counter;
			_max = copyFrom._max;
			_min = copyFrom._min;
			_total = copyFrom._total;
		}

		/// <summary>
		///   Constructor use for De-serialization process only
		/// </summary>
		public HistogramDataSampled()
		{
		}

		/// <summary>
		/// </summary>
		/// <param name="version"> </param>
		/// <param name="parameters"> </param>
		/// <returns> </returns>
		public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) => RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);

		/// <summary>
		/// </summary>
		/// <returns> </returns>
		public object Clone() => new HistogramDataSampled(this);

		/// <summary>
		/// </summary>
		/// <param name="obj"> </param>
		/// <returns> </returns>
		public int CompareTo(object obj) => obj is HistogramDataSampled value ? CompareTo(value) : -1;

		/// <summary>
		/// </summary>
		/// <param name="other"> </param>
		/// <returns> </returns>
		public int CompareTo(HistogramDataSampled other) => Average.CompareTo(other.Average);

		/// <summary>
		/// </summary>
		/// <param name="format"> </param>
		/// <returns> </returns>
		public override string GetMonitorHeader(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			int countData = CountData;
			writer.Table();
			if (0 < countData)
			{
				writer.Tr().Th("Details");
				for (int i = 0; i < countData; i++) writer.Append(HtmlUtility.Th(i));
				writer.TrEnd();
			}
			return writer.ToString();
		}

		/// <summary>
		/// </summary>
		/// <param name="format"> </param>
		/// <returns> </returns>
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			int countData = CountData;
			if (0 < countData)
			{
				writer.Tr().Td().Table();
				writer.Tr().Td(HtmlUtility.Bold(HtmlUtility.Nobr("Data-Max"))).Td(_dataMax.ToString("n3", CultureInfo.InvariantCulture)).TrEnd();
				writer.Tr().Td(HtmlUtility.Bold(HtmlUtility.Nobr("Data-Min"))).Td(_dataMin.ToString("n3", CultureInfo.InvariantCulture)).TrEnd();
				if (_bitFlags != Flags.None) writer.Tr().Td(HtmlUtility.Bold("Flags")).Td(EnumerationUtility.GetBitFlagsString<Flags>((long)_bitFlags, false, true)).TrEnd();
				if (0 < _counter)
				{
					writer.Tr().Td(HtmlUtility.Bold("Counter")).Td(_counter.ToString("n3", CultureInfo.InvariantCulture)).TrEnd();
					writer.Tr().Td(HtmlUtility.Bold("Average")).Td(Average.ToString("n3", CultureInfo.InvariantCulture)).TrEnd();
					writer.Tr().Td(HtmlUtility.Bold("Max")).Td(_max.ToString("n3", CultureInfo.InvariantCulture)).TrEnd();
					writer.Tr().Td(HtmlUtility.Bold("Min")).Td(_min.ToString("n3", CultureInfo.InvariantCulture)).TrEnd();
				}
				writer.TableEnd().TdEnd();
				for (int i = 0; i < countData; i++)
					writer
						.Td()
						.Table()
						.Tr()
						.Th("Count")
						.Th("Max")
						.TrEnd()
						.Tr()
						.Td(_listIntervalCount[i].ToString("n0", CultureInfo.InvariantCulture), "right")
						.Td(_listIntervalMax[i].ToString("n1", CultureInfo.InvariantCulture), "right")
						.TrEnd()
						.TableEnd()
						.TdEnd();
				writer.TrEnd();
			}
			return writer.ToString();
		}

		/// <summary>
		/// </summary>
		/// <param name="other"> </param>
		/// <returns> </returns>
		public bool Equals(HistogramDataSampled other) => base.Equals(other)
			&& _bitFlags.Equals(other._bitFlags)
			&& _dataMax.Equals(other._dataMax)
			&& _dataMin.Equals(other._dataMin)
			&& _counter.Equals(other._counter)
			&& _total.Equals(other._total)
			&& _max.Equals(other._max)
			&& _min.Equals(other._min)
			&& _intervals.Equals(other._intervals)
			&& _intervalSize.Equals(other._intervalSize)
			&& ObjectUtility.Equals(_listIntervalCount, other._listIntervalCount);

		/// <summary>
		/// </summary>
		/// <param name="writer"> </param>
		public override void Write(System.IO.BinaryWriter writer)
		{
			base.Write(writer);
			byte version = Version;

			// Only the low byte of the flags is written, which holds all three defined flags.
			writer.Write((byte)_bitFlags);
			writer.Write(_dataMax);
			writer.Write(_dataMin);
			writer.Write(_counter);
			writer.Write(_total);
			writer.Write(_max);
			writer.Write(_min);
			writer.Write(_intervals);
			// Logarithmic histograms leave out the interval size, so Read must see the flags first
			// to know whether to read it.
			if (!_isLogarithmic) writer.Write(_intervalSize);
			int countData = CountData;
			// The bucket maxima are not written; Read rebuilds them from the header fields, so the
			// count array must line up with that rebuilt layout.
			for (int i = 0; i < countData; i++) writer.Write(_listIntervalCount[i]);
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		/// <summary>
		///   Write to an JsonObject
		/// </summary>
		/// <param name="writer"> </param>
		public void Write(out JsonObject writer)
		{
			List<JsonObject> jsonObjects = new List<JsonObject>(JsonSize);
			byte version = Version;
			jsonObjects.Add(new JsonObject((long)version));
			jsonObjects.Add(new JsonObject((long)(byte)_bitFlags));
			jsonObjects.Add(new JsonObject(_dataMax));
			jsonObjects.Add(new JsonObject(_dataMin));
			jsonObjects.Add(new JsonObject(_counter));
			jsonObjects.Add(new JsonObject(_total));
			jsonObjects.Add(new JsonObject(_max));
			jsonObjects.Add(new JsonObject(_min));
			jsonObjects.Add(new JsonObject((long)_intervals));
			jsonObjects.Add(new JsonObject((long)_intervalSize));
			jsonObjects.Add(JsonObject.ConvertArrayToJsonObject(_listIntervalCount));
			writer = new JsonObject(jsonObjects);
		}

		public override void Read(System.IO.BinaryReader reader)
		{
			base.Read(reader);
			byte version = Version;

			// Going through the BitFlags setter refreshes the cached booleans that Initialize and
			// the size read below depend on.
			BitFlags = (Flags)reader.ReadByte();
			_dataMax = reader.ReadDouble();
			_dataMin = reader.ReadDouble();
			_counter = reader.ReadDouble();
			_total = reader.ReadDouble();
			_max = reader.ReadDouble();
			_min = reader.ReadDouble();
			_intervals = reader.ReadUInt16();
			// This must mirror Write: the size is present only for non-logarithmic data, and it
			// becomes 0 otherwise.
			if (!_isLogarithmic) _intervalSize = reader.ReadInt32(); else _intervalSize = 0;
			// Rebuilds the bucket arrays from the fields just read; the counts are read after this
			// because Initialize replaces the arrays.
			Initialize();
			int countData = CountData;
			for (int i = 0; i < countData; i++) _listIntervalCount[i] = reader.ReadDouble();
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		/// <summary>
		///   Read from an JsonObject
		/// </summary>
		/// <param name="reader"> </param>
		public void Read(JsonObject reader)
		{
			// The first check only guarantees enough elements to read the version; the second
			// check, against JsonSize, runs once Version is set.
			reader.ValidateArray(JsonSizeV1);
			IList<JsonObject> data = reader.ArrayObject;
			int index = 0;
			Version = (byte)data[index++].IntegerObject;
			reader.ValidateArray(JsonSize);
			byte version = Version;
			BitFlags = (Flags)data[index++].IntegerObject;
			_dataMax = data[index++].FloatObject;
			_dataMin = data[index++].FloatObject;
			_counter = data[index++].FloatObject;
			_total = data[index++].FloatObject;
			_max = data[index++].FloatObject;
			_min = data[index++].FloatObject;
			_intervals = (ushort)data[index++].IntegerObject;
			// Unlike the binary form, JSON always carries the interval size, including for
			// logarithmic data.
			_intervalSize = (int)data[index++].IntegerObject;
			Initialize();
			IList<JsonObject> listIntervalCount = data[index++].ArrayObject;
			// The copy is capped by both lengths, so a short, long or null array is accepted;
			// extra buckets stay zero.
			int countData = Math.Min(listIntervalCount?.Count ?? 0, CountData);
			for (int i = 0; i < countData; i++) _listIntervalCount[i] = listIntervalCount[i].FloatObject;
		}

		/// <summary>
		/// </summary>
		/// <param name="parameters"> </param>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Version = parameters.RandomByte(RandomizeVersion);
			byte version = Version;

			// Zeroing these makes Initialize derive the bucket count from the random span and
			// size.
			_intervals = 0; // this is so it will be recalculated
			_intervalSize = 0; // this is so it will be recalculated
			_isLogarithmic = false; // to make sure it is not being impacted by current setting
			_counter = 0;
			_total = 0;
			BitFlags = (Flags)parameters.RandomByte(RandomizeBitFlags);
			// Initialize calls VerifyRange after this, so a drawn min above the max is put in
			// order there.
			_dataMax = Math.Round(parameters.RandomDouble(RandomizeDataMax));
			_dataMin = Math.Round(parameters.RandomDouble(RandomizeDataMin));
			// _isLogarithmic is read after BitFlags set it, so a random flag value chooses between
			// a random size and a random interval count.
			if (!_isLogarithmic) _intervalSize = parameters.RandomInt(RandomizeIntervalSize);
			else _intervals = parameters.RandomUShort(RandomizeIntervals);
			Initialize(_intervals, _intervalSize, _dataMax, _dataMin, _bitFlags);
			int countData = CountData;
			for (int i = 0; i < countData; i++)
			{
				// The count range includes very large values, so _counter and _total can reach
				// huge magnitudes in test data.
				double count = Math.Abs(parameters.RandomDouble(RandomizeCount)); // to avoid all negative numbers
				_listIntervalCount[i] = count;
				_counter += count;
				// The total is estimated from each bucket's upper bound, because individual values
				// are not kept.
				_total += count * _listIntervalMax[i];
			}
			// Max and min are drawn separately from the counts, so they need not match the bucket
			// contents.
			_max = parameters.RandomDouble(RandomizeMax);
			_min = parameters.RandomDouble(RandomizeMin);
		}

		/// <summary>
		///   Get the percentile adjusted for hitting the boundary of the intervals
		///   Example, if percentile is 99%, returns the global max, when max used in the
		///   histogram is exact.
		///   This is different from the standard getPercentile, that HAS added to the data, then return the data max, in the case,
		///   global max.
		/// </summary>
		/// <param name="percentile"> </param>
		/// <returns> </returns>
		public double? GetPercentileNullable(double percentile)
		{
			double? percentileData = null;
			if (0 < _counter)
			{
				// passState is the rank of the target sample. For example, 90 percent of 200
				// samples gives rank 180, and the first bucket whose running sum reaches 180 is
				// returned.
				double sum = 0, passState = percentile / 100 * _counter;
				int countData = _listIntervalCount?.Length ?? 0;
				for (int i = 0; i < countData; i++)
				{
					sum += _listIntervalCount[i];
					if (sum >= passState)
					{
						// When the rank falls in the overflow bucket, the last regular bucket's
						// max is reported, because the overflow bucket has no real upper bound.
						if (!AllowExtraIntervalBeyondMax || i < countData - 1)
						{
							percentileData = _listIntervalMax[i];
						}
						else
						{
							// if on the overLimit (aka, out of dataMax, take the last interval
							percentileData = _listIntervalMax[countData - 2];
						}
						break;
					}
				}
			}
			// This stays null when there are no samples or when the counts never reach the rank.
			return percentileData;
		}

		/// <summary>
		///   GetValue based on an index
		/// </summary>
		/// <param name="index"> </param>
		/// <returns> </returns>
		public double GetValue(int index)
		{
			double value = 0;
			int countData = _listIntervalCount?.Length ?? 0;
			double counter = 0;
			for (int i = 0; i < countData; i++)
			{
				counter += _listIntervalCount[i];
				// The index is compared with a running count, so index 0 matches the first bucket
				// even when that bucket is empty.
				if (counter >= index)
				{
					value = _listIntervalMax[i];
					break;
				}
			}
			// This returns 0 when no bucket reaches the index.
			return value;
		}

		/// <summary>
		///   Sorts the current list
		/// </summary>
		public void Sort()
		{
		}

		/// <summary>
		/// </summary>
		/// <param name="updateGeometricStandardDeviation"> </param>
		public void Update(bool updateGeometricStandardDeviation)
		{
			// The median is computed separately; the call below covers both the standard deviation
			// and the geometric mean.
			UpdateMedian();
			UpdateStandardDeviationAndGeometricMean(updateGeometricStandardDeviation);
		}

		/// <summary>
		/// </summary>
		public void UpdateMedian()
		{
			_median = null;
			int countData = CountData;
			double sum = 0;
			if (0 < _counter)
			{
				long medianStart, medianEnd;
				// The integer part of the counter decides odd or even. For example, 10 samples
				// average ranks 5 and 6, while 9 samples use rank 5 only.
				if ((long)_counter % 2 == 0)
				{
					medianStart = (long)(_counter / 2);
					medianEnd = medianStart + 1;
				}
				else
				{
					medianStart = medianEnd = ((long)_counter - 1) / 2 + 1;
				}
				for (int i = 0; i < countData; i++)
				{
					sum += _listIntervalCount[i];
					// The first bucket to reach medianStart supplies the lower value; if the same
					// bucket also reaches medianEnd, the next check averages that value with
					// itself.
					if (sum >= medianStart && !_median.HasValue)
					{
						_median = _listIntervalMax[i];
						if (medianStart == medianEnd) break;
					}
					if (sum >= medianEnd && _median.HasValue)
					{
						_median = (_median.Value + _listIntervalMax[i]) / 2;
						break;
					}
				}
			}
		}

		/// <summary>
		/// </summary>
		public void UpdateStandardDeviation()
		{
			_standardDeviation = null;
			if (0 < _counter)
			{
				int countData = CountData;
				double average = Average;
				double standardDeviation = 0;
				if (1 < countData)
				{
					for (int i = 0; i < countData; i++)
					{
						double count = _listIntervalCount[i];
						// Each bucket counts as if all its samples sat at its upper bound, so the
						// result approximates the real standard deviation.
						if (0 < count) standardDeviation += count * Math.Pow(_listIntervalMax[i] - average, 2);
					}
					// This divides by the full count, giving the population form rather than the
					// sample form.
					standardDeviation /= _counter;
					_standardDeviation = Math.Sqrt(standardDeviation);
				}
				else _standardDeviation = 0;
			}
		}

		/// <summary>
		/// </summary>
		/// <param name="updateGeometricStandardDeviation"> </param>
		public void UpdateStandardDeviationAndGeometricMean(bool updateGeometricStandardDeviation)
		{
			_geometricStandardDeviation = null;
			if (0 < _counter)
			{
				int countData = CountData;
				double counter = 0;
				double average = Average;
				double standardDeviation = 0;
				double logSum = 0;
				if (1 < countData)
				{
					for (int i = 0; i < countData; i++)
					{
						double count = _listIntervalCount[i];
						if (0 < count)
						{
							double intervalMax = _listIntervalMax[i];
							standardDeviation += count * Math.Pow(intervalMax - average, 2);
							// Logarithms need positive values, so zero and negative buckets are
							// left out, and they are also left out of the geometric count.
							if (intervalMax > 0)
							{
								logSum += count * Math.Log(intervalMax);
								counter += count;
							}
						}
					}
					standardDeviation /= _counter;
					_standardDeviation = Math.Sqrt(standardDeviation);
					if (0 < counter)
					{
						// average2 is the mean of the logarithms; its exponential is the
						// count-weighted geometric mean.
						double average2 = logSum / counter;
						_geometricMean = Math.Exp(average2);
						if (updateGeometricStandardDeviation)
						{
							logSum = 0;
							for (int i = 0; i < countData; i++)
							{
								double count = _listIntervalCount[i];
								if (0 < count)
								{
									double intervalMax = _listIntervalMax[i];
									if (intervalMax > 0) logSum += count * Math.Pow(Math.Log(intervalMax) - average2, 2);
								}
							}
							// The geometric standard deviation is the exponential of the standard
							// deviation of the logarithms, so it is always at least 1.
							_geometricStandardDeviation = Math.Exp(Math.Sqrt(logSum / counter));
						}
					}
				}
				else
				{
					// With one bucket the arithmetic average is used as the geometric mean.
					// _geometricStandardDeviation stays null, because it was cleared above.
					_geometricMean = Average;
					_standardDeviation = 0;
				}
			}
			else
			{
				_standardDeviation = null;
				_geometricMean = null;
			}
		}

		/// <summary>
		/// </summary>
		/// <param name="updateGeometricStandardDeviation"> </param>
		public void UpdateGeometricMean(bool updateGeometricStandardDeviation)
		{
			_geometricStandardDeviation = null;
			if (0 < _counter)
			{
				int countData = CountData;
				double counter = 0;
				double logSum = 0;
				if (1 < countData)
				{
					for (int i = 0; i < countData; i++)
					{
						double count = _listIntervalCount[i];
						if (0 < count)
						{
							double intervalMax = _listIntervalMax[i];
							if (intervalMax > 0)
							{
								logSum += count * Math.Log(intervalMax);
								counter += count;
							}
						}
					}
					if (0 < counter)
					{
						double average2 = logSum / counter;
						_geometricMean = Math.Exp(average2);
						if (updateGeometricStandardDeviation)
						{
							logSum = 0;
							for (int i = 0; i < countData; i++)
							{
								double count = _listIntervalCount[i];
								if (0 < count)
								{
									double intervalMax = _listIntervalMax[i];
									if (intervalMax > 0) logSum += count * Math.Pow(Math.Log(intervalMax) - average2, 2);
								}
							}
							_geometricStandardDeviation = Math.Exp(Math.Sqrt(logSum / counter));
						}
					}
				}
				else _geometricMean = Average;
			}
			else
			{
				_geometricMean = null;
			}
		}

		/// <summary>
		///   Creates a histogram from the optimized histogram, using the current one as a reference.
		/// </summary>
		/// <param name="intervals"> </param>
		/// <param name="isLogarithmic"> </param>
		/// <param name="intervalSize"> </param>
		/// <param name="dataMax"> </param>
		/// <param name="dataMin"> </param>
		/// <param name="useMinOfZero"> </param>
		/// <param name="useIntervalsForPercentiles"> </param>
		/// <param name="isStutteredLogarithmic"> </param>
		/// <param name="stutteredHistogramBase10Multiple"> </param>
		/// <returns> </returns>
		public HistogramData GenerateHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool useIntervalsForPercentiles, bool
			isStutteredLogarithmic = false, byte stutteredHistogramBase10Multiple = 1)
			=> GenerateHistogram(intervals, isLogarithmic, intervalSize, dataMax, dataMin, useMinOfZero, _allowExtraIntervalBeyondMax, useIntervalsForPercentiles, isStutteredLogarithmic, stutteredHistogramBase10Multiple);

		/// <summary>
		///   Creates a histogram from the optimized histogram, using the current one as a reference.
		/// </summary>
		/// <param name="intervals"> </param>
		/// <param name="isLogarithmic"> </param>
		/// <param name="intervalSize"> </param>
		/// <param name="dataMax"> </param>
		/// <param name="dataMin"> </param>
		/// <param name="useMinOfZero"> </param>
		/// <param name="allowExtraIntervalBeyondMax"> </param>
		/// <param name="useIntervalsForPercentiles"> </param>
		/// <param name="isStutteredLogarithmic"> </param>
		/// <param name="stutteredHistogramBase10Multiple"> </param>
		/// <returns> </returns>
		public HistogramData GenerateHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, bool useIntervalsForPercentiles, bool isStutteredLogarithmic = false, byte stutteredHistogramBase10Multiple = 1)
		{
			if (_listIntervalCount == null || _listIntervalMax == null) return null;
			// countDataMinusOne indexes the last regular bucket; when an overflow bucket exists,
			// that is the second-to-last slot.
			int countData = CountData, countDataMinusOne = _allowExtraIntervalBeyondMax ? countData - 2 : countData - 1;
			double dataMaxOptimized = _listIntervalMax[countDataMinusOne];
			// A non-positive max, or one beyond the regular range when overflow exists, is dropped
			// in favour of this histogram's own top boundary.
			if (dataMax != null && (dataMax.Value <= 0 || _allowExtraIntervalBeyondMax && dataMax.Value > dataMaxOptimized)) dataMax = null;
			double newDataMax = dataMax ?? dataMaxOptimized, newDataMin = dataMin ?? (useMinOfZero ? 0 : _min);
			// Overflow is forced on when the source has samples above the new max, so those counts
			// still have a bucket to land in.
			if (_allowExtraIntervalBeyondMax && !allowExtraIntervalBeyondMax && _max > newDataMax) allowExtraIntervalBeyondMax = true;
			if (dataMin == null && newDataMin > newDataMax) newDataMin = 0;
			if (0 >= intervals && 0 < _intervals) intervals = _intervals;
			// The new histogram can never get finer buckets than this one, since the counts cannot
			// be split further.
			if (intervalSize < _intervalSize) intervalSize = _intervalSize;
			if (0 < intervalSize)
			{
				// The bounds snap to multiples of intervalSize. For example, with a max of 1234
				// and a size of 100 the remainder is 34, so the max becomes 1300.
				int remainder = (int)Math.Round(newDataMax, 0) % intervalSize;
				if (0 < remainder) newDataMax = newDataMax - remainder + intervalSize;
				remainder = (int)Math.Round(newDataMin, 0) % intervalSize;
				if (0 < remainder) newDataMin = newDataMin - remainder; // no need to add intervalSize, the data_min will get underneath point too
			}
			if (!allowExtraIntervalBeyondMax && dataMax != null && dataMax.Value < _max) allowExtraIntervalBeyondMax = true;
			HistogramData histogram = new HistogramData(intervals, isLogarithmic, intervalSize, newDataMax, newDataMin, allowExtraIntervalBeyondMax, useMinOfZero, isStutteredLogarithmic, null, stutteredHistogramBase10Multiple);
			for (int i = 0; i <= countDataMinusOne; i++)
			{
				double count = _listIntervalCount[i];
				// Counts are rounded to whole numbers and placed at each bucket's upper bound.
				if (0 < count) histogram.AddOptimizedCounterOnly(_listIntervalMax[i], (long)Math.Round(count));
			}
			if (_allowExtraIntervalBeyondMax)
			{
				// Overflow counts go straight into the target's last slot, bypassing range lookup,
				// because their real values are unknown.
				histogram.Index = histogram.ListIntervalCount.Length - 1;
				histogram.IncrementCounterOnly((long)Math.Round(_listIntervalCount[countData - 1]));
			}
			// This restores the exact min, max and total, which the counter-only adds did not
			// track.
			histogram.SetMinMaxTotal(_min, _max, _total);
			return histogram;
		}

		/// <summary>
		///   Generate an Apdex from the data
		/// </summary>
		/// <param name="threshold"> </param>
		/// <param name="frustrationRatio"> </param>
		/// <returns> </returns>
		public ApdexData GenerateApdex(float threshold, float frustrationRatio)
		{
			ApdexData apdex = new ApdexData(threshold, frustrationRatio);
			int countData = CountData;
			for (int i = 0; i < countData; i++)
			{
				// The count is capped at int.MaxValue to fit the Apdex call; fractional counts
				// below 1 become 0 and are skipped.
				int countInt = (int)Math.Min(int.MaxValue, _listIntervalCount[i]);
				if (0 < countInt)
				{
					double value = _listIntervalMax[i];
					apdex.CheckTolerance(value, countInt);
				}
			}
			apdex.GenerateScore();
			return apdex;
		}

		/// <summary>
		///   Aggregate value (used by line chart aggregation).  take the max of each.
		/// </summary>
		/// <param name="value"> </param>
		/// <param name="sampleMultiplier"> </param>
		public void Aggregate(double value, double sampleMultiplier) => Add(value, sampleMultiplier);

		/// <summary>
		///   Decrement the counter - update the value based on counter increment.
		/// </summary>
		/// <param name="sampleMultipler"> - sample adjustment to use </param>
		public void DecrementCounter(double sampleMultipler)
		{
		}

		/// <summary>
		///   Increment the counter - update the value based on counter increment.
		/// </summary>
		/// <param name="sampleMultipler"> </param>
		/// <param name="incr"> - The amount of counter increment </param>
		public void IncrementCounter(double sampleMultipler, long incr)
		{
		}

		/// <summary>
		///   Get the Average as SampledData
		/// </summary>
		/// <param name="roundToInteger"> </param>
		/// <returns> </returns>
		public SampledData GetAverageMetric(bool roundToInteger)
		{
			return null;
		}

		/// <summary>
		///   Get the Counter as SampledData
		/// </summary>
		/// <param name="roundToInteger"> </param>
		/// <returns> </returns>
		public SampledData GetCounterMetric(bool roundToInteger)
		{
			return null;
		}

		/// <summary>
		///   Get the Total as SampledData
		/// </summary>
		/// <param name="roundToInteger"> </param>
		/// <returns> </returns>
		public SampledData GetTotalMetric(bool roundToInteger)
		{
			return null;
		}

		/// <summary>
		///   Clears the histogram
		/// </summary>
		public void Clear()
		{
			int countData = CountData;
			_counter = 0;
			_total = 0;
			_index = 0;
			while (_index < countData)
			{
				_listIntervalCount[_index] = 0;
				_index++;
			}
			_index = 0;
		}

		/// <summary>
		///   Add a value to the intervals.
		/// </summary>
		/// <param name="value"> -- the value to be added to this histogram </param>
		/// <param name="counter"> -- </param>
		public void Add(double value, double counter = 1)
		{
			int countData = CountData;
			int countDataMinus = countData;
			if (_allowExtraIntervalBeyondMax) countDataMinus--;
			_index = 0;
			// This is a linear scan, used for logarithmic buckets where the slot cannot be
			// computed directly.
			while (_index < countDataMinus)
			{
				if (value <= _listIntervalMax[_index])
				{
					IncrementCount(value, counter);
					break;
				}
				else _index++;
			}
			// If no regular bucket matched, _index has run off the end and the value goes to the
			// overflow slot. Without overflow, the value is dropped.
			if (_index == countDataMinus && _allowExtraIntervalBeyondMax) IncrementCount(value, counter);
		}

		internal void AddCounterOnly(double value, double counter = 1)
		{
			int countData = CountData;
			int countDataMinus = countData;
			if (_allowExtraIntervalBeyondMax) countDataMinus--;
			_index = 0;
			while (_index < countDataMinus)
			{
				if (value <= _listIntervalMax[_index])
				{
					IncrementCounterOnly(counter);
					break;
				}
				else _index++;
			}
			if (_index == countDataMinus && _allowExtraIntervalBeyondMax) IncrementCounterOnly(counter);
		}

		/// <summary>
		///   Optimal add method -- it is likely you should use this.
		/// </summary>
		/// <param name="value"> </param>
		/// <param name="counter"> </param>
		public void AddOptimized(double value, double counter = 1)
		{
			if (!_isLogarithmic && 0 < _intervalSize && _dataMax - _dataMin <= (double)_intervalSize * MaxIntervals)
			{
				if (value <= _dataMax)
				{
					// Linear buckets allow a direct index. For example, with a min of 0 and a size
					// of 100, the value 250 gives ceil(2.5) - 1 = 2, shifted by one when a zero
					// bucket exists.
					if (value > _dataMin) _index = (int)(Math.Ceiling((value - _dataMin) / _intervalSize) - 1) + (_allowZeroInterval ? 1 : 0);
					else if (_allowZeroInterval && 0 < value) _index = 1;
					else _index = 0;
					IncrementCount(value, counter);
				}
				else if (_allowExtraIntervalBeyondMax)
				{
					// Values above the max are counted in the last slot only when overflow is
					// allowed; otherwise they are not counted at all.
					_index = CountData - 1;
					IncrementCount(value, counter);
				}
			}
			else Add(value, counter);
		}

		/// <summary>
		///   Optimal add method -- it is likely you should use this.
		/// </summary>
		/// <param name="value"> </param>
		/// <param name="counter"> </param>
		public void AddOptimizedCounterOnly(double value, double counter = 1)
		{
			if (!_isLogarithmic && 0 < _intervalSize && _dataMax - _dataMin <= (double)_intervalSize * MaxIntervals)
			{
				if (value <= _dataMax)
				{
					if (value > _dataMin) _index = (int)(Math.Ceiling((value - _dataMin) / _intervalSize) - 1) + (_allowZeroInterval ? 1 : 0);
					else if (_allowZeroInterval && 0 < value) _index = 1;
					else _index = 0;
					IncrementCounterOnly(counter);
				}
				else if (_allowExtraIntervalBeyondMax)
				{
					_index = CountData - 1;
					IncrementCounterOnly(counter);
				}
			}
			else AddCounterOnly(value, counter);
		}

		/// <summary>
		///   Add a value to the intervals.
		/// </summary>
		/// <param name="value"> -- the value to be added to this histogram </param>
		/// <param name="index"> -- the last index of the interval </param>
		/// <param name="countRemaining"> -- </param>
		public bool Add(double value, ref int index, int countRemaining)
		{
			bool continueFlag = true;
			int countData = CountData;
			int countDataMinus = countData;
			if (_allowExtraIntervalBeyondMax) countDataMinus--;
			// index is kept by the caller, so a series of ascending values can resume the scan
			// where the last one stopped.
			while (index < countDataMinus)
			{
				if (value <= _listIntervalMax[index])
				{
					_index = index;
					IncrementCounterOnly(1);
					// Reaching the last bucket without overflow means every remaining value must
					// land there, so they are added at once and the caller is told to stop.
					if (!_allowExtraIntervalBeyondMax && _index == countDataMinus - 1)
					{
						if (0 < countRemaining) IncrementCounterOnly(countRemaining);
						continueFlag = false;
					}
					break;
				}
				else index++;
			}
			if (_allowExtraIntervalBeyondMax && index == countDataMinus)
			{
				_index = index;
				// The pre-increment also counts the current value, alongside the remaining ones,
				// in the overflow slot.
				IncrementCounterOnly(++countRemaining);
				continueFlag = false;
			}
			return continueFlag;
		}

		/// <summary>
		///   Increment the count of an interval. Also updates counter, total, max and min.
		/// </summary>
		private void IncrementCount(double value, double counter = 1)
		{
			// The first sample seeds max and min, because their starting values are not meaningful
			// until _counter is positive.
			_listIntervalCount[_index] += counter;
			if (0 < _counter)
			{
				_counter += counter;
				if (value > _max) _max = value;
				if (value < _min) _min = value;
			}
			else
			{
				_counter = counter;
				_max = value;
				_min = value;
			}
			// The value is added to the total once per unit of counter, so the average is
			// weighted the same way as the counter.
			_total += value * counter;
		}

		private void IncrementCounterOnly(double counter)
		{
			_listIntervalCount[_index] += counter;
			_counter += counter;
		}

		public void IncrementCounter(long incr = 1)
		{
		}

		public void DecrementCounter()
		{
		}

		/// <summary>
		/// </summary>
		/// <param name="measurement"> </param>
		public void Aggregate(IMeasurement measurement)
		{
			if (measurement is HistogramDataSampled value) Merge(value);
		}

		/// <summary>
		/// </summary>
		/// <param name="measurement"> </param>
		public void AggregateLight(IMeasurement measurement) => Aggregate(measurement);

		/// <summary>
		/// </summary>
		/// <param name="value"> </param>
		public void Aggregate(double value) => Add(value);

		/// <summary>
		/// </summary>
		/// <param name="value"> </param>
		public void Aggregate(long value) => Add(value);

		/// <summary>
		///   Merges the values and Counter of another histogram into this one by adding them together.
		/// </summary>
		/// <param name="data"> -- another histogram </param>
		/// <returns> true if the data were successfully merged.  false if the hidtogram bounds are inconsistent. </returns>
		public bool Merge(HistogramDataSampled data)
		{
			int countData = CountData;
			// A merge happens only when the bucket counts match; boundaries are not compared.
			bool retValue = countData == data.CountData;
			if (retValue && 0 < data._counter)
			{
				_total += data._total;
				_max = 0 < _counter ? Math.Max(_max, data._max) : data._max;
				_min = 0 < _counter ? Math.Min(_min, data._min) : data._min;
				_counter += data._counter;
				for (int i = 0; i < countData; i++) _listIntervalCount[i] += data._listIntervalCount[i];
			}
			return retValue;
		}

		/// <summary>
		///   Converts this histogram to an equivalent Cumulative Distribution Function (CDF).
		/// </summary>
		public void ConvertToCDF()
		{
			int countData = CountData;
			double last = 0;
			for (int i = 0; i < countData; i++)
			{
				// After this, each slot holds a running total, so Add and the statistics no longer
				// see per-bucket counts.
				_listIntervalCount[i] += last;
				last = _listIntervalCount[i];
			}
		}

		private bool HasFlag(Flags flag) => (_bitFlags & flag) > 0;

		private void Initialize(ushort intervals, int intervalSize, double dataMax, double dataMin, Flags bitFlags)
		{
			BitFlags = bitFlags;
			_dataMax = dataMax;
			_dataMin = dataMin;
			// This puts min and max in order before the span is computed.
			MathUtility.VerifyRange(ref _dataMin, ref _dataMax);
			_intervals = intervals;
			_intervalSize = intervalSize;
			Initialize();
		}

		private void Initialize()
		{
			double dataMax = _dataMax;
			int intervals = _intervals;
			if (0 < _intervalSize)
			{
				BitFlags &= ~Flags.IsLogarithmic;
				// Version 6 and above may pin the range to whole multiples of the size; otherwise
				// the interval count is derived from the span. For example, a span of 950 with a
				// size of 100 gives 10 intervals.
				if (!_allowExtraIntervalBeyondMax || intervals == 0 || Version < 6)
				{
					double span = _dataMax - _dataMin;
					if (_intervalSize < span) intervals = (ushort)Math.Ceiling(span / _intervalSize);
					else intervals = 1;
				}
				else
				{
					// The min is floored to a multiple of the size, and the max becomes min + size
					// * intervals.
					_dataMin = Math.Floor(_dataMin / _intervalSize) * _intervalSize;
					_dataMax = _dataMin + _intervalSize * intervals;
					// If the aligned max goes beyond the requested max, overflow is turned off,
					// because the regular range already covers it.
					if (dataMax < _dataMax) BitFlags &= ~Flags.AllowExtraIntervalBeyondMax;
				}
			}
			intervals = (ushort)Math.Max(1, Math.Min(MaxIntervals, intervals));
			int index = 0, indexBoundaries = _allowZeroInterval ? 1 : 0;
			// Slot order is: an optional zero bucket, then the regular intervals, then an optional
			// overflow slot.
			int intervalsArray = intervals + indexBoundaries + (_allowExtraIntervalBeyondMax ? 1 : 0);
			_listIntervalCount = new double[intervalsArray];
			_listIntervalMax = new double[intervalsArray];
			double dataMaxValue, dataMaxValueLog, dataMinValueLog;
			if (!_isLogarithmic)
			{
				dataMaxValue = _dataMax;
				dataMaxValueLog = dataMaxValue;
				dataMinValueLog = _dataMin;
			}
			else
			{
				// The log range starts at 10^0, so the first boundary is never below 1.
				dataMaxValue = Math.Max(1, _dataMax); // 1 avoid an infinite amount of intervals at start
				dataMaxValueLog = Math.Log10(dataMaxValue);
				dataMinValueLog = Math.Log10(Math.Max(1, _dataMin));
			}
			double interval = _intervalSize == 0 ? (dataMaxValueLog - dataMinValueLog) / intervals : _intervalSize;
			if (!_isLogarithmic && _intervalSize == 0) interval = Math.Round(interval, 3); // this ends up producing a more beautiful histogram and makes view better if support Row
			if (1 < intervals && 0 < interval && 0 < dataMaxValue)
			{
				if (!_isLogarithmic)
				{
					// Only intervals - 1 boundaries are set here; the last regular boundary is set
					// to exactly the data max below, so rounding cannot leave the max outside.
					while (index < intervals - 1) // this sets up the limits so that only one extra dataForward to look at
					{
						double newKey = interval * (index + 1) + dataMinValueLog;
						_listIntervalMax[indexBoundaries++] = newKey;
						index++;
					}
				}
				else
				{
					while (index < intervals - 1) // this sets up the limits so that only one extra dataForward to look at
					{
						double newKey = interval * (index + 1) + dataMinValueLog;
						_listIntervalMax[indexBoundaries++] = Math.Pow(10, newKey);
						index++;
					}
				}
			}
			// With a zero bucket, slot 0 keeps a max of 0. The overflow slot is never set, so it
			// also keeps 0.
			_listIntervalMax[indexBoundaries] = dataMaxValue; // so that the dataMax value is part of the histogram.
		}

		private void SetFlag(Flags flag, bool doAdd)
		{
			if (doAdd) _bitFlags |= flag;
			else _bitFlags &= ~flag;
		}

		internal void SetMinMaxTotal(double min, double max, double total)
		{
			_min = min;
			_max = max;
			_total = total;
		}

		public const byte CurrentVersionValue = 1;
		public const string ClassName = nameof(HistogramDataSampled);

		public const string RandomizeVersionKey = ClassName + "." + nameof(Version);
		public const string RandomizeBitFlagsKey = ClassName + "." + nameof(BitFlags);
		public const string RandomizeCountDataKey = ClassName + "." + nameof(CountData);
		public const string RandomizeCountKey = ClassName + ".Count";
		public const string RandomizeDataMaxKey = ClassName + "." + nameof(DataMax);
		public const string RandomizeDataMinKey = ClassName + "." + nameof(DataMin);
		public const string RandomizeIntervalsKey = ClassName + "." + nameof(Intervals);
		public const string RandomizeIntervalSizeKey = ClassName + "." + nameof(IntervalSize);
		public const string RandomizeMaxKey = ClassName + "." + nameof(Max);
		public const string RandomizeMinKey = ClassName + "." + nameof(Min);

		public static readonly ConfigParameterIntegerLimits IntervalLimits = new ConfigParameterIntegerLimits(10, 2, 1000);
		public static readonly ConfigParameterIntegerLimits IntervalSizeLimits = new ConfigParameterIntegerLimits(0, 0, 1000000000);

		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1);
		private static readonly RandomizeParameter RandomizeBitFlags = new RandomizeParameter(RandomizeBitFlagsKey, (long)Flags.None, (long)(Flags.IsLogarithmic | Flags.AllowExtraIntervalBeyondMax | Flags.AllowZeroInterval));
		private static readonly RandomizeParameter RandomizeCountData = new RandomizeParameter(RandomizeCountDataKey, 2, 20);
		/// <summary>
		/// The count range reaches long.MaxValue, so the tests cover very large doubles.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 0, (long)sbyte.MaxValue, (long)byte.MaxValue, short.MaxValue, (long)ushort.MaxValue, int.MaxValue, uint.MaxValue, long.MaxValue);
		private static readonly RandomizeParameter RandomizeDataMax = new RandomizeParameter(RandomizeDataMaxKey, 10000, 100000);
		private static readonly RandomizeParameter RandomizeDataMin = new RandomizeParameter(RandomizeDataMinKey, 0, 10000);
		private static readonly RandomizeParameter RandomizeIntervals = new RandomizeParameter(RandomizeIntervalsKey, 10, 100);
		private static readonly RandomizeParameter RandomizeIntervalSize = new RandomizeParameter(RandomizeIntervalSizeKey, 100, 1000);
		private static readonly RandomizeParameter RandomizeMax = new RandomizeParameter(RandomizeMaxKey, 50000, 100000);
		private static readonly RandomizeParameter RandomizeMin = new RandomizeParameter(RandomizeMinKey, 0, 10);

		private const int JsonSizeV1 = 11;

		internal const ushort MinIntervals = 2;
		internal const ushort MaxIntervals = 1000;

		#region ENUM

		[Flags]
		public enum Flags: int
		{
			None = 0x00,
			IsLogarithmic = 0x01,
			AllowExtraIntervalBeyondMax = 0x02,
			AllowZeroInterval = 0x04,
		}

		#endregion

		#region HELPER PROPERTIES

		/// <summary>
		/// </summary>
		[DataMember]
		public bool AllowExtraIntervalBeyondMax
		{
			// The getter reads the flag; the cached field is what the add and initialize paths
			// use.
			get => HasFlag(Flags.AllowExtraIntervalBeyondMax);
			set
			{
				SetFlag(Flags.AllowExtraIntervalBeyondMax, value);
				_allowExtraIntervalBeyondMax = value;
			}
		}

		/// <summary>
		/// </summary>
		[DataMember]
		public bool AllowZeroInterval
		{
			get => HasFlag(Flags.AllowZeroInterval);
			set
			{
				SetFlag(Flags.AllowZeroInterval, value);
				_allowZeroInterval = value;
			}
		}

		public double Average => 0 < _counter ? _total / _counter : 0;

		public int CountData => _listIntervalCount?.Length ?? 0;

		[DataMember]
		public long Counter
		{
			get => (long)_counter;
			// The empty setters exist for data contract serialization; assigned values are
			// ignored.
			set { }
		}

		public double CounterDouble
		{
			get => _counter;
			set { }
		}

		[DataMember]
		public double DataMax
		{
			get => _dataMax;
			set { }
		}

		[DataMember]
		public double DataMin
		{
			get => _dataMin;
			set { }
		}

		public Flags BitFlags
		{
			get => _bitFlags;
			private set
			{
				// The cached booleans must follow the flags, because Initialize and the add paths
				// read the fields and not the flags.
				_bitFlags = value;
				if (_bitFlags != Flags.None)
				{
					_allowExtraIntervalBeyondMax = AllowExtraIntervalBeyondMax;
					_allowZeroInterval = AllowZeroInterval;
					_isLogarithmic = IsLogarithmic;
				}
				else
				{
					_allowExtraIntervalBeyondMax = false;
					_allowZeroInterval = false;
					_isLogarithmic = false;
				}
			}
		}

		[DataMember]
		public ushort Intervals
		{
			get => _intervals;
			set { }
		}

		[DataMember]
		public int IntervalSize
		{
			get => _intervalSize;
			set { }
		}

		/// <summary>
		/// </summary>
		[DataMember]
		public bool IsLogarithmic
		{
			get => HasFlag(Flags.IsLogarithmic);
			set
			{
				SetFlag(Flags.IsLogarithmic, value);
				_isLogarithmic = value;
			}
		}

		/// <summary>
		/// </summary>
		public double[] ListIntervalCount => _listIntervalCount;

		/// <summary>
		///   Gets the last value of each interval.
		/// </summary>
		public double[] ListIntervalMax
		{
			get => _listIntervalMax;
			internal set
			{
				// A replacement array is accepted only if it has the same length, which keeps it
				// aligned with the count array.
				if (value != null && _listIntervalMax.Length == value.Length)
					_listIntervalMax = value;
			}
		}

		[DataMember]
		public double Max
		{
			get => _max;
			set { }
		}

		[DataMember]
		public double Min
		{
			get => _min;
			set { }
		}

		[DataMember]
		public double Total
		{
			get => _total;
			set { }
		}

		public double? AverageNullable
		{
			get => 0 < _counter ? _total / _counter : (double?)null;
		}

		public int CounterMedian => (int)_counter;

		public double? CounterNullable
		{
			// Unlike the other nullable getters, this returns 0 instead of null when the histogram
			// is empty.
			get => _counter;
		}

		/// <summary>
		///   Returns the current version of the object
		/// </summary>
		public override byte CurrentVersion => CurrentVersionValue;

		public double? GeometricMeanNullable => _geometricMean;

		public double? GeometricStandardDeviationNullable => _geometricStandardDeviation;

		/// <summary>
		///   Returns the Json size of the object
		/// </summary>
		public virtual int JsonSize => JsonSizeV1;

		public double? MaxNullable
		{
			get => 0 < _counter ? _max : (double?)null;
		}

		public MeasurementClassType MeasurementClass => MeasurementClassType.HistogramSampled;

		public double? MedianNullable
		{
			get => _median;
		}

		public double? MinNullable
		{
			get => 0 < _counter ? _min : (double?)null;
		}

		public double? StandardDeviationNullable
		{
			get => _standardDeviation;
		}

		public double TotalDouble => _total;

		public double? TotalDoubleNullable
		{
			get => 0 < _counter ? _total : (double?)null;
		}

		/// <summary>
		/// </summary>
		public long TotalLong => (long)_total;

		public double? WeightedAverageNullable => AverageNullable;

		public double? WeightedCounterNullable => CounterNullable;

		#endregion

		#region HELPER VARS

		/// <summary>
		///   Values for the histogram
		/// </summary>
		private double _dataMax, _dataMin;

		private double _max, _min, _total;

		/// <summary>
		///   Stats
		/// </summary>
		private Flags _bitFlags;

		/// <summary>
		/// </summary>
		private int _intervalSize;

		/// <summary>
		/// </summary>
		private double[] _listIntervalCount;

		/// <summary>
		///   an internal counter
		/// </summary>
		private double _counter;

		/// <summary>
		/// </summary>
		private ushort _intervals;

		private bool _allowExtraIntervalBeyondMax, _allowZeroInterval, _isLogarithmic;
		private double? _geometricMean;
		private double? _geometricStandardDeviation;
		private double? _median;
		private double? _standardDeviation;

		private int _index;

		#endregion

		private double[] _listIntervalMax;
	}
}
