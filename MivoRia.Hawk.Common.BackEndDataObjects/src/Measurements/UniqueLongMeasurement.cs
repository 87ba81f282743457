/*
 * Tracks the distinct long keys seen, using a Dictionary<long, bool> as a set, so Counter is the
 * number of distinct keys and its setters are ignored. Keys arrive one at a time through
 * Aggregate(long) or merge in from another instance through Aggregate(IMeasurement), and
 * AggregateInto can pass them to a HyperLogLogMeasurement. The binary record adds a version byte,
 * an Int32 key count and Int64 keys to the base Measurement record. Only keys are stored, so every
 * key read back maps to true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
 {
public class UniqueLongMeasurement : Measurement, IEquatable<UniqueLongMeasurement>, IRandomize
 {
public const byte CurrentVersionValueUniqueLong = 1;

public const string ClassName = "UniqueLongMeasurement";

public const string RandomizeVersionUniqueLongKey = "UniqueLongMeasurement.Version";
public const string RandomizeDictionaryCountKey = "UniqueLongMeasurement.DictionaryCount";
public const string RandomizeKeyKey = "UniqueLongMeasurement.Key";
      
private static readonly RandomizeParameter RandomizeVersionUniqueLong = new RandomizeParameter(RandomizeVersionUniqueLongKey, 1);
private static readonly RandomizeParameter RandomizeDictionaryCount = new RandomizeParameter(RandomizeDictionaryCountKey, 0, 2);
/// <summary>
/// Random keys may span the whole non-negative long range.
/// </summary>
private static readonly RandomizeParameter RandomizeKey = new RandomizeParameter(RandomizeKeyKey, 0, long.MaxValue);

public byte VersionUniqueLong
        {
            get
                {
                return _versionUniqueLong;
                }

            // Every assignment, including those from Read and Randomize, is checked by
            // ValidateVersionForReading against CurrentVersionValueUniqueLong.
            private set
                {
                _versionUniqueLong = MivoRia.Common.Core.IO.BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueUniqueLong);
                }
        }
private byte _versionUniqueLong = CurrentVersionValueUniqueLong;

public override long Counter
        {
            get
                {
                return _dictionary.Count;
                }
            set
                {
                // ignore setter
                }
        }

public override double CounterDouble
        {
            get
                {
                return Counter;
                }
            set
                {
                // ignore setter
                }
        }

/// <summary>
/// Returns null rather than 0 when no key has been recorded.
/// </summary>
public override double? CounterNullable
        {
            get
                {
                if(0 >= _dictionary.Count) return null;
                return _dictionary.Count;
                }
        }

// Counter key to value
private Dictionary<long, bool> _dictionary;

/// <summary>
/// Also the minimum capacity used by the copying constructors, max(101, 1 + 2n); for example, 30
/// keys reserve 101 and 70 keys reserve 141.
/// </summary>
private const int DefaultDictionarySize = 101;

public override MeasurementClassType MeasurementClass 
    {
    get { return MeasurementClassType.UniqueLong; }
    }

public UniqueLongMeasurement() : this(DefaultDictionarySize)
    {
    }

public UniqueLongMeasurement(int capacity)
    {
    _dictionary = new Dictionary<long, bool>(capacity);
    }

/// <summary>
/// Values are copied unchanged, so false may appear here, although every other path stores true.
/// </summary>
public UniqueLongMeasurement(IDictionary<long, bool> dictionary)
    {
    _dictionary = new Dictionary<long, bool>(Math.Max(DefaultDictionarySize, (1 + 2 * dictionary.Count)));

    foreach(KeyValuePair<long, bool> item in dictionary)
        {
        _dictionary[item.Key] = item.Value;
        }
    }

/// <summary>
/// Copies only the version and keys. The base parameterless constructor runs, so Measurement fields
/// of copyFrom are not copied.
/// </summary>
public UniqueLongMeasurement(UniqueLongMeasurement copyFrom)
    {
    _versionUniqueLong = copyFrom._versionUniqueLong;
    _dictionary = new Dictionary<long, bool>(Math.Max(DefaultDictionarySize, (1 + 2 * ((int) copyFrom.Counter))));

    foreach(KeyValuePair<long, bool> item in copyFrom._dictionary)
        {
        _dictionary[item.Key] = item.Value;
        }
    }

public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
        IDictionary<string, RandomizeParameter> versionParameters = Measurement.GetVersionParameters(version, parameters);
        return RandomizeUtility.GetVersionParameters(version, versionParameters, CurrentVersionValueUniqueLong, RandomizeVersionUniqueLongKey);
        }

/// <summary>
/// The key count is written as Int32 ahead of the keys, and each key takes 8 bytes in dictionary
/// enumeration order. Read must consume the fields in this order, and any false value comes back as
/// true.
/// </summary>
public override void WriteNoEndOfRecord(BinaryWriter writer)
   {
   base.WriteNoEndOfRecord(writer);
   writer.Write(MivoRia.Common.Core.IO.BaseVersionedData.ValidateVersionForWriting(ref _versionUniqueLong, CurrentVersionValueUniqueLong));

   int size = _dictionary.Count;
   writer.Write(size);
   if(0 < size)
      {
      foreach(KeyValuePair<long,bool> item in _dictionary)
         {
         writer.Write(item.Key);
         }
      }
   }

public override void ReadNoEndOfRecord(BinaryReader reader)
   {
   base.ReadNoEndOfRecord(reader);
   // Emptied before the record's own fields are read, so no earlier keys survive into the result.
   _dictionary.Clear();
   VersionUniqueLong = reader.ReadByte();

   int size = reader.ReadInt32();
   if(0 < size)
      {
      for(int i = 0; i < size; ++i)
         {
         _dictionary[reader.ReadInt64()] = true;
         }
      }
   }

/// <summary>
/// Adds every key of another UniqueLongMeasurement. Other types, or null, leave this set unchanged.
/// </summary>
public override void Aggregate(IMeasurement measurement)
    {
    UniqueLongMeasurement un = measurement as UniqueLongMeasurement;
    if(null != un)
      {
      foreach(KeyValuePair<long, bool> item in un._dictionary)
         {
         _dictionary[item.Key] = true;
         }
      }
    }

public override void Clear()
    {
    _dictionary.Clear();
    }

public override object Clone()
    {
    return new UniqueLongMeasurement(this);
    }

/// <summary>
/// Matching versions and counts come first. Each key of other must then be present here with an
/// equal value; with equal counts, that proves the key sets are the same. Measurement base state is
/// not compared, and a null other is not allowed.
/// </summary>
public bool Equals(UniqueLongMeasurement other)
    {
    bool equals = (_versionUniqueLong.Equals(other._versionUniqueLong) && Counter.Equals(other.Counter));
    if(equals && 0 < Counter)
        {
        foreach(KeyValuePair<long, bool> item in other._dictionary)
            {
            bool value;
            equals = (_dictionary.TryGetValue(item.Key, out value) && value.Equals(item.Value));
            if(!equals)
                {
                break;
                }
            }
        }
    return equals;
    }

/// <summary>
/// The set is cleared before base.Randomize. Each of the drawn number of keys is a random long, and
/// duplicates are absorbed, so Counter can end below the drawn size.
/// </summary>
public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
    Clear();
    base.Randomize(parameters);

    VersionUniqueLong = RandomizeUtility.RandomByte(parameters, RandomizeVersionUniqueLong);
    int size = RandomizeUtility.RandomInt(parameters, RandomizeDictionaryCount);
    for(int i = 0; i < size; ++i)
        {
        _dictionary[RandomizeUtility.RandomLong(parameters, RandomizeKey)] = true;
        }
    }

public bool Contains(long key)
    {
    bool dummy;
    bool found = _dictionary.TryGetValue(key, out dummy);
    return found;
    }

/// <summary>
/// The full 64-bit key is stored without narrowing, and repeated keys are absorbed.
/// </summary>
public override void Aggregate(long key)
    {
    _dictionary[ key ] = true;
    }

/// <summary>
/// Passes each distinct key to the estimator without changing this set.
/// </summary>
public void AggregateInto(HyperLogLogMeasurement hyperLogLogMeasurement)
    {
    foreach(long key in _dictionary.Keys)
      {
      hyperLogLogMeasurement.Aggregate(key);
      }
    }
}
}
