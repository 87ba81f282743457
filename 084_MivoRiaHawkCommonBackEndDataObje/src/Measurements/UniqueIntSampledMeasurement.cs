/*
 * Extends the distinct-integer set with two running totals: the inherited raw observation counter
 * and the sum of sampling multipliers. The sampled Aggregate overloads pass the value to the base,
 * add its multiplier and count one observation. EstimatedTotal hands the raw count, distinct
 * count, multiplier sum and an optional cap to UniqueStringSampledMeasurement.GetEstimatedTotal.
 * The binary form appends a version byte and the multiplier sum after the base record, and the
 * counter metrics are built from that estimate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements;

public class UniqueIntSampledMeasurement : UniqueIntMeasurement, IEquatable<UniqueIntSampledMeasurement>, IMeasurementSampled
   {
   #region Constants

   public const byte CurrentVersionValueUniqueIntSampled = 1;

   public new const string ClassName = "UniqueIntSampledMeasurement";

   public const string RandomizeVersionUniqueIntSampledKey = "UniqueIntSampledMeasurement.Version";
   public const string RandomizeSamplingMultiplierKey = "UniqueIntSampledMeasurement.SamplingMultiplier";

   #endregion

   #region Instance Fields

   /// <summary>
   /// Sum of the sampling multipliers of all recorded observations.
   /// </summary>
   private double _sampledCounter;
   /// <summary>
   /// Cap passed to the estimate; it is not part of the binary form.
   /// </summary>
   private long _maxEstimatedTotal;

   #endregion

   #region Static Fields

   private static readonly RandomizeParameter RandomizeVersionUniqueIntSampled = new(RandomizeVersionUniqueIntSampledKey, (long) CurrentVersionValueUniqueIntSampled);
   private static readonly RandomizeParameter RandomizeSamplingMultiplier = new(RandomizeSamplingMultiplierKey, 1, 10);

   #endregion

   #region Properties

   public double EstimatedTotal => UniqueStringSampledMeasurement.GetEstimatedTotal(false, _counter, Counter, _sampledCounter, _maxEstimatedTotal);
   public long MaxEstimatedTotal { get => _maxEstimatedTotal; set => _maxEstimatedTotal = value; }

   internal double SampledCounter => _sampledCounter;

   public byte VersionUniqueIntSampled
      {
      get => _versionUniqueIntSampled;
      private set => _versionUniqueIntSampled = ValidateVersionForReading(value, CurrentVersionValueUniqueIntSampled);
      }

   public override MeasurementClassType MeasurementClass => MeasurementClassType.UniqueIntSampled;

   private byte _versionUniqueIntSampled = CurrentVersionValueUniqueIntSampled;

   #endregion

   #region Constructor

   public UniqueIntSampledMeasurement()
      {
      }

   public UniqueIntSampledMeasurement(int capacity)
      : base(capacity)
      {
      }

   public UniqueIntSampledMeasurement(UniqueIntSampledMeasurement copyFrom)
      : base(copyFrom)
      {
      _versionUniqueIntSampled = copyFrom._versionUniqueIntSampled;
      _sampledCounter = copyFrom._sampledCounter;
      // _counter belongs to the base measurement and is copied here, so the raw observation count
      // survives cloning.
      _counter = copyFrom._counter;
      }

   #endregion

   #region Static Methods

   public static new IDictionary<string, RandomizeParameter> GetVersionParameters(
      byte version,
      IDictionary<string, RandomizeParameter> parameters)
      {
      IDictionary<string, RandomizeParameter> withMeasurement = UniqueIntMeasurement.GetVersionParameters(version, parameters);
      // Chains UniqueIntMeasurement's parameter handling, which already includes Measurement's,
      // before adding this class's own version key.
      return RandomizeUtility.GetVersionParameters(version, withMeasurement, CurrentVersionValueUniqueIntSampled, RandomizeVersionUniqueIntSampledKey);
      }

   #endregion

   #region Public Methods

   public override void WriteNoEndOfRecord(BinaryWriter writer)
      {
      base.WriteNoEndOfRecord(writer);

      // Written after all base fields, the version byte and then the multiplier sum as a double;
      // ReadNoEndOfRecord reads them in this order.
      writer.Write(ValidateVersionForWriting(ref _versionUniqueIntSampled, CurrentVersionValueUniqueIntSampled));
      writer.Write(_sampledCounter);
      }

   public override void ReadNoEndOfRecord(BinaryReader reader)
      {
      base.ReadNoEndOfRecord(reader);

      _versionUniqueIntSampled = reader.ReadByte();
      _sampledCounter = reader.ReadDouble();
      }

   public override void Aggregate(IMeasurement measurement)
      {
      base.Aggregate(measurement);

      // Only a sampled peer contributes totals; a plain UniqueIntMeasurement still adds its keys
      // through the base union but leaves both counters unchanged.
      if (measurement is UniqueIntSampledMeasurement uniqueIntSampled)
         {
         _counter += uniqueIntSampled._counter;
         _sampledCounter += uniqueIntSampled._sampledCounter;
         }
      }

   public override void Clear()
      {
      base.Clear();

      // _counter is reset here, since the base Clear empties only the key set.
      _counter = 0;
      _sampledCounter = 0.0;
      }

   public override object Clone()
      {
      return new UniqueIntSampledMeasurement(this);
      }

   /// <inheritdoc />
   public bool Equals(UniqueIntSampledMeasurement other)
      {
      // _counter is not compared, so instances with the same keys and multiplier sum are equal
      // even when their raw counts differ.
      bool result =
         base.Equals(other) &&
         _versionUniqueIntSampled.Equals(other._versionUniqueIntSampled) &&
         _sampledCounter.Equals(other._sampledCounter);

      return result;
      }

   public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
      {
      Clear();

      base.Randomize(parameters);

      VersionUniqueIntSampled = RandomizeUtility.RandomByte(parameters, RandomizeVersionUniqueIntSampled);
      _sampledCounter = RandomizeUtility.RandomDouble(parameters, RandomizeSamplingMultiplier);
      }

   public SampledData GetAverageMetric(bool roundToInteger = true)
      {
      return null;
      }

   public SampledData GetCounterMetric(bool roundToInteger = true)
      {
      long counter = Counter;
      // With no distinct values this gives null instead of a zero metric; otherwise the estimate
      // is paired with the distinct count.
      return 0 < counter
         ? new SampledData(EstimatedTotal, counter, 0.0, roundToInteger)
         : null;
      }

   public SampledData GetTotalMetric(bool roundToInteger = true)
      {
      // A count's total is the count itself, so this reuses the counter metric.
      return GetCounterMetric(roundToInteger);
      }

   public void DecrementCounter(double samplingMultiplier)
      {
      DecrementCounter();
      // Removes one multiplier, matching the single decrement of the raw counter.
      _sampledCounter -= samplingMultiplier;
      }

   public void IncrementCounter(double samplingMultiplier, long incr = 1)
      {
      base.IncrementCounter(incr);
      // The multiplier is scaled by incr: multiplier 2.5 with incr 4 adds 10 to the sampled
      // counter.
      _sampledCounter += samplingMultiplier * incr;
      }

   public void Aggregate(double value, double samplingMultiplier)
      {
      // Passes the value to the base overload, then counts one observation weighted by the
      // multiplier.
      base.Aggregate(value);
      _sampledCounter += samplingMultiplier;
      ++_counter;
      }

   public void Aggregate(int value, double samplingMultiplier)
      {
      // Two calls with multiplier 10 raise the raw count by 2 and the sampled counter by 20.
      base.Aggregate(value);
      _sampledCounter += samplingMultiplier;
      ++_counter;
      }

   #endregion
   } //! [UniqueIntSampledMeasurement]
