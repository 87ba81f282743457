/*
 * Counts distinct integers by storing each one as a dictionary key, so Counter is the number of
 * different values seen rather than the number of observations. Values reach the set through
 * Aggregate(long), unions with other instances of this type, binary reads or randomization. After
 * the base record, the binary form holds a version byte, the key count and the keys themselves.
 * The bool values are not written and come back as true on reading. Version checks for reading run
 * through the private VersionUniqueInt setter, which both ReadNoEndOfRecord and Randomize use.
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

public class UniqueIntMeasurement : Measurement, IEquatable<UniqueIntMeasurement>, IRandomize
   {
   #region Constants

   public const byte CurrentVersionValueUniqueInt = 1;

   public const string ClassName = "UniqueIntMeasurement";

   public const string RandomizeVersionUniqueIntKey = "UniqueIntMeasurement.Version";
   public const string RandomizeDictionaryCountKey = "UniqueIntMeasurement.DictionaryCount";
   public const string RandomizeKeyKey = "UniqueIntMeasurement.Key";

   private const int DefaultDictionarySize = 101;

   #endregion

   #region Instance Fields

   /// <summary>
   /// Keys are the distinct values; Aggregate, ReadNoEndOfRecord and Randomize store true as the
   /// value, while the copy constructors carry values over unchanged.
   /// </summary>
   private readonly Dictionary<int, bool> _dictionary;

   #endregion

   #region Static Fields

   private static readonly RandomizeParameter RandomizeVersionUniqueInt = new(RandomizeVersionUniqueIntKey, (long) CurrentVersionValueUniqueInt);
   private static readonly RandomizeParameter RandomizeDictionaryCount = new(RandomizeDictionaryCountKey, 0, 2);
   private static readonly RandomizeParameter RandomizeKey = new(RandomizeKeyKey, 0, int.MaxValue);

   #endregion

   #region Properties

   public byte VersionUniqueInt
      {
      get => _versionUniqueInt;
      private set => _versionUniqueInt = ValidateVersionForReading(value, CurrentVersionValueUniqueInt);
      }

   private byte _versionUniqueInt = CurrentVersionValueUniqueInt;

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
      // Null rather than 0 when the set is empty.
      get => 0 < _dictionary.Count ? _dictionary.Count : (double?) null;
      }

   public override MeasurementClassType MeasurementClass => MeasurementClassType.UniqueInt;

   #endregion

   #region Constructor

   public UniqueIntMeasurement()
      : this(DefaultDictionarySize)
      {
      }

   public UniqueIntMeasurement(int capacity)
      {
      _dictionary = new Dictionary<int, bool>(capacity);
      }

   public UniqueIntMeasurement(IDictionary<int, bool> dictionary)
      {
      // Capacity is twice the source size plus one but never below 101: 80 entries give 161, while
      // 10 entries give 101.
      _dictionary = new Dictionary<int, bool>(Math.Max(DefaultDictionarySize, 1 + (2 * dictionary.Count)));

      foreach (KeyValuePair<int, bool> kvp in dictionary)
         _dictionary[kvp.Key] = kvp.Value;
      }

   public UniqueIntMeasurement(UniqueIntMeasurement copyFrom)
      {
      _versionUniqueInt = copyFrom._versionUniqueInt;
      _dictionary = new Dictionary<int, bool>(Math.Max(DefaultDictionarySize, 1 + (2 * (int) copyFrom.Counter)));

      foreach (KeyValuePair<int, bool> kvp in copyFrom._dictionary)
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
      return RandomizeUtility.GetVersionParameters(version, withMeasurement, CurrentVersionValueUniqueInt, RandomizeVersionUniqueIntKey);
      }

   #endregion

   #region Public Methods

   //! [Write]
   public override void WriteNoEndOfRecord(BinaryWriter writer)
      {
      base.WriteNoEndOfRecord(writer);

      // The own version byte follows the base fields, then the count and each key as four bytes;
      // the bool values are not stored.
      writer.Write(ValidateVersionForWriting(ref _versionUniqueInt, CurrentVersionValueUniqueInt));
      int count = _dictionary.Count;
      writer.Write(count);
      if (0 < count)
         foreach (KeyValuePair<int, bool> kvp in _dictionary)
            writer.Write(kvp.Key);
      }

   //! [Read]

   public override void ReadNoEndOfRecord(BinaryReader reader)
      {
      base.ReadNoEndOfRecord(reader);

      // Existing keys are discarded before loading, so reading replaces the set rather than
      // merging into it.
      _dictionary.Clear();
      VersionUniqueInt = reader.ReadByte();

      int count = reader.ReadInt32();
      if (0 < count)
         for (int i = 0; i < count; ++i)
            _dictionary[reader.ReadInt32()] = true;
      }

   //! [Aggregate]

   public override void Aggregate(IMeasurement measurement)
      {
      // Aggregating two unique object lists is the union of the two lists removing duplicate objects.
      if (measurement is UniqueIntMeasurement uniqueInt)
         foreach (KeyValuePair<int, bool> kvp in uniqueInt._dictionary)
            _dictionary[kvp.Key] = true;
      }

   public override void Clear()
      {
      _dictionary.Clear();
      }

   public override object Clone()
      {
      return new UniqueIntMeasurement(this);
      }

   /// <inheritdoc />
   public bool Equals(UniqueIntMeasurement other)
      {
      // Versions and distinct counts must match, then every key of other must exist here with the
      // same value; with equal counts that means identical key sets. Fields of the base
      // Measurement are not compared.
      bool result =
         _versionUniqueInt.Equals(other._versionUniqueInt) &&
         Counter.Equals(other.Counter);

      if (result && 0 < Counter)
         {
         bool counter;
         foreach (KeyValuePair<int, bool> kvp in other._dictionary)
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

      VersionUniqueInt = RandomizeUtility.RandomByte(parameters, RandomizeVersionUniqueInt);

      // Random keys may repeat, and repeats collapse into one key, so the final Counter can be
      // lower than count.
      int count = RandomizeUtility.RandomInt(parameters, RandomizeDictionaryCount);
      for (int i = 0; i < count; ++i)
         _dictionary[RandomizeUtility.RandomInt(parameters, RandomizeKey)] = true;
      }

    public bool Contains(int key)
        {
        return _dictionary.TryGetValue(key, out _);
        }

    public override void Aggregate(long key)
        {
        // The long is cast to int before being stored; adding 5 twice leaves Counter at 1.
        _dictionary[(int) key] = true;
        }

    public void AggregateInto(HyperLogLogMeasurement hyperLogLogMeasurement)
        {
        // Each distinct key is fed once, so values observed repeatedly before this call count only
        // once in the HyperLogLog measurement.
        foreach (int key in _dictionary.Keys)
            hyperLogLogMeasurement.Aggregate(key);
        }

   #endregion
    } //! [UniqueIntMeasurement]
