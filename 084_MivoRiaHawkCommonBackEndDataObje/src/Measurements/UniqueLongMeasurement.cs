/*
 * Counts distinct 64-bit integers by storing each one as a dictionary key, so Counter is the
 * number of different values seen, not the number of observations. Values reach the set through
 * Aggregate(long), unions with other instances of this type, binary reads or randomization. After
 * the base record, the binary form holds a version byte, a 32-bit key count and each key as eight
 * bytes. The bool values are not written and come back as true on reading. AggregateInto passes
 * the distinct keys on to a HyperLogLogMeasurement.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements;

public class UniqueLongMeasurement : Measurement, IEquatable<UniqueLongMeasurement>, IRandomize
   {
   #region Constants

   public const byte CurrentVersionValueUniqueLong = 1;

   public const string ClassName = "UniqueLongMeasurement";

   public const string RandomizeVersionUniqueLongKey = "UniqueLongMeasurement.Version";
   public const string RandomizeDictionaryCountKey = "UniqueLongMeasurement.DictionaryCount";
   public const string RandomizeKeyKey = "UniqueLongMeasurement.Key";

   private const int DefaultDictionarySize = 101;

   #endregion

   #region Instance Fields

   /// <summary>
   /// Keys are the distinct values; Aggregate, ReadNoEndOfRecord and Randomize store true as the
   /// value, while the copy constructors carry values over unchanged.
   /// </summary>
   private readonly Dictionary<long, bool> _dictionary;

   #endregion

   #region Static Fields

   private static readonly RandomizeParameter RandomizeVersionUniqueLong = new(RandomizeVersionUniqueLongKey, (long) CurrentVersionValueUniqueLong);
   private static readonly RandomizeParameter RandomizeDictionaryCount = new(RandomizeDictionaryCountKey, 0, 2);
   private static readonly RandomizeParameter RandomizeKey = new(RandomizeKeyKey, 0, long.MaxValue);

   #endregion

   #region Properties

   public byte VersionUniqueLong
      {
      get => _versionUniqueLong;
      private set => _versionUniqueLong = ValidateVersionForReading(value, CurrentVersionValueUniqueLong);
      }

   private byte _versionUniqueLong = CurrentVersionValueUniqueLong;

   public override long Counter
      {
      // Derived from the key count; the setter discards assignments so the count cannot drift from
      // the set.
      get => _dictionary.Count;
      set { }
      }

   public override double CounterDouble
      {
      get => Counter;
      set { }
      }

   public override double? CounterNullable
      {
      // Null rather than 0 when no value has been recorded.
      get => 0 < _dictionary.Count ? _dictionary.Count : (double?) null;
      }

   public override MeasurementClassType MeasurementClass => MeasurementClassType.UniqueLong;

   #endregion

   #region Constructor

   public UniqueLongMeasurement()
      : this(DefaultDictionarySize)
      {
      }

   public UniqueLongMeasurement(int capacity)
      {
      _dictionary = new Dictionary<long, bool>(capacity);
      }

   public UniqueLongMeasurement(IDictionary<long, bool> dictionary)
      {
      // Capacity is twice the source size plus one but never below 101: 200 entries give 401,
      // while 30 entries give 101.
      _dictionary = new Dictionary<long, bool>(Math.Max(DefaultDictionarySize, 1 + (2 * dictionary.Count)));

      foreach (KeyValuePair<long, bool> kvp in dictionary)
         _dictionary[kvp.Key] = kvp.Value;
      }

   public UniqueLongMeasurement(UniqueLongMeasurement copyFrom)
      {
      _versionUniqueLong = copyFrom._versionUniqueLong;
      // Counter is the source's key count, cast to int for the capacity calculation.
      _dictionary = new Dictionary<long, bool>(Math.Max(DefaultDictionarySize, 1 + (2 * (int) copyFrom.Counter)));

      foreach (KeyValuePair<long, bool> kvp in copyFrom._dictionary)
         _dictionary[kvp.Key] = kvp.Value;
      }

   #endregion

   #region Static Methods

   public static IDictionary<string, RandomizeParameter> GetVersionParameters(
      byte version,
      IDictionary<string, RandomizeParameter> parameters)
      {
      IDictionary<string, RandomizeParameter> withMeasurement = Measurement.GetVersionParameters(version, parameters);
      // Applies Measurement's version handling first, then this class's own version key to the
      // result.
      return RandomizeUtility.GetVersionParameters(version, withMeasurement, CurrentVersionValueUniqueLong, RandomizeVersionUniqueLongKey);
      }

   #endregion

   #region Public Methods

   //! [Write]
   public override void WriteNoEndOfRecord(BinaryWriter writer)
      {
      base.WriteNoEndOfRecord(writer);

      // The own version byte follows the base fields, then the count and each key as eight bytes;
      // the bool values are not stored.
      writer.Write(ValidateVersionForWriting(ref _versionUniqueLong, CurrentVersionValueUniqueLong));
      int count = _dictionary.Count;
      writer.Write(count);
      if (0 < count)
         foreach (KeyValuePair<long, bool> kvp in _dictionary)
            writer.Write(kvp.Key);
      }

   //! [Read]

   public override void ReadNoEndOfRecord(BinaryReader reader)
      {
      base.ReadNoEndOfRecord(reader);

      // Existing keys are discarded before loading, so reading replaces the set rather than
      // merging into it.
      _dictionary.Clear();
      VersionUniqueLong = reader.ReadByte();

      int count = reader.ReadInt32();
      // The count is a 32-bit integer even though the keys are 64-bit, matching
      // WriteNoEndOfRecord.
      if (0 < count)
         for (int i = 0; i < count; ++i)
            _dictionary[reader.ReadInt64()] = true;
      }

   //! [Aggregate]

   public override void Aggregate(IMeasurement measurement)
      {
      // Aggregating two unique object lists is the union of the two lists removing duplicate objects.
      if (measurement is UniqueLongMeasurement uniqueLong)
         foreach (KeyValuePair<long, bool> kvp in uniqueLong._dictionary)
            _dictionary[kvp.Key] = true;
      }

   public override void Clear()
      {
      _dictionary.Clear();
      }

   public override object Clone()
      {
      return new UniqueLongMeasurement(this);
      }

   /// <inheritdoc />
   public bool Equals(UniqueLongMeasurement other)
      {
      // Versions and distinct counts must match, then every key of other must exist here with the
      // same value; with equal counts that means identical key sets. Fields of the base
      // Measurement are not compared.
      bool result =
         _versionUniqueLong.Equals(other._versionUniqueLong) &&
         Counter.Equals(other.Counter);

      if (result && 0 < Counter)
         {
         bool counter;
         foreach (KeyValuePair<long, bool> kvp in other._dictionary)
            {
            result = _dictionary.TryGetValue(kvp.Key, out counter) && counter.Equals(kvp.Value);
            if (false == result)
               break;
            }
         }

      return result;
      }

   public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
      {
      Clear();

      base.Randomize(parameters);

      VersionUniqueLong = RandomizeUtility.RandomByte(parameters, RandomizeVersionUniqueLong);

      // Random keys may repeat, and repeats collapse into one key, so the final Counter can be
      // lower than count.
      int count = RandomizeUtility.RandomInt(parameters, RandomizeDictionaryCount);
      for (int i = 0; i < count; ++i)
         _dictionary[RandomizeUtility.RandomLong(parameters, RandomizeKey)] = true;
      }

   public bool Contains(long key)
       {
       return _dictionary.TryGetValue(key, out _);
       }

   public override void Aggregate(long key)
       {
       // Stored without conversion; adding 9 three times leaves Counter at 1.
       _dictionary[key] = true;
       }

   public void AggregateInto(HyperLogLogMeasurement hyperLogLogMeasurement)
       {
       // Each distinct key is fed once, so values observed repeatedly before this call count only
       // once in the HyperLogLog measurement.
       foreach (long key in _dictionary.Keys)
           hyperLogLogMeasurement.Aggregate(key);
       }

   #endregion
   } //! [UniqueLongMeasurement]
