/*
 * Keeps a running count, weighted total, minimum and maximum of observed values, and derives an
 * average from them on demand. Values enter through Add or Aggregate(double), whole instances
 * merge through Aggregate(AverageData), and Clear resets everything. When Counter is zero or
 * below, Total, Min and Max carry no meaning: the constructors skip copying them, Read and
 * Randomize force them to zero, and both writers leave them out. The binary and JSON layouts both
 * put the counter first, so each reader uses it to decide whether three more numbers follow.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
 {
[Serializable]
[DataContract]
public class AverageData : BaseVersionedData, ICloneable, IEquatable<AverageData>, IJsonReaderWriter, IRandomize
 {
public const byte CurrentVersionValue = 1;

public const string ClassName = "AverageData";

public const string RandomizeVersionKey = "AverageData.Version";
public const string RandomizeCounterKey = "AverageData.Counter";
public const string RandomizeMaxKey = "AverageData.Max";
public const string RandomizeMinKey = "AverageData.Min";
public const string RandomizeTotalKey = "AverageData.Total";

private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
private static readonly RandomizeParameter RandomizeCounter = new RandomizeParameter(RandomizeCounterKey, 100, 999);
private static readonly RandomizeParameter RandomizeMax = new RandomizeParameter(RandomizeMaxKey, 10000, 99999);
private static readonly RandomizeParameter RandomizeMin = new RandomizeParameter(RandomizeMinKey, 0, 100);
private static readonly RandomizeParameter RandomizeTotal = new RandomizeParameter(RandomizeTotalKey, 100000, 999999);

private double _max;
private double _min;
private double _total;
private long _counter;
/// <summary>
/// The JSON array holds at most five items: version, counter, total, min and max. With a counter of
/// zero or below, only the first two are written.
/// </summary>
private const int JsonSizeV1 = 5;

[DataMember]
public long Counter
        {
            get
                {
                return _counter;
                }
            set
                {
                _counter = value;
                }
        }

[DataMember]
public double Max
        {
            get
                {
                return _max;
                }
            set
                {
                _max = value;
                }
        }

[DataMember]
public double Min
        {
            get
                {
                return _min;
                }
            set
                {
                _min = value;
                }
        }

[DataMember]
public double Total
        {
            get
                {
                return _total;
                }
            set
                {
                _total = value;
                }
        }

/// <summary>
/// Unlike Total, this returns null rather than 0 when nothing has been counted.
/// </summary>
public double? TotalNullable
        {
        get
            {
            if(0 >= _counter) return null;
            return _total;
            }
        }

/// <summary>
/// The average is Total / Counter; for example, a total of 13 over a counter of 3 gives about 4.33.
/// It is null when Counter is zero or below, which also keeps the division away from zero. The
/// setter discards its value, so the average is always computed from the stored fields.
/// </summary>
[DataMember]
public double? AverageNullable
        {
        get
            {
            double? average = null;
            if(0 < _counter)
                {
                average = _total / _counter;
                }
            return average;
            }
        set
            {
            // ignore setter
            }
        }

public override byte CurrentVersion
   {
   get { return AverageData.CurrentVersionValue; }
   }

public AverageData()
    {
    }

/// <summary>
/// With a counter of zero or below, total, min and max are dropped and stay 0, so an empty instance
/// built here has all three at zero.
/// </summary>
public AverageData(long counter, double total, double min, double max)
   {
   _counter = counter;
   if(0 < _counter)
      {
      _min = min;
      _max = max;
      _total = total;
      }
   }

/// <summary>
/// Only a positive counter carries total, min and max across, as in the value constructor.
/// Base-class state is copied through base(copyFrom).
/// </summary>
public AverageData(AverageData copyFrom) : base(copyFrom)
   {
   _counter = copyFrom._counter;
   if(0 < _counter)
      {
      _min = copyFrom._min;
      _max = copyFrom._max;
      _total = copyFrom._total;
      }
   }

public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
    return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

public object Clone()
    {
    AverageData data = new AverageData(this);
    return data;
    }

/// <summary>
/// After the base record, the layout is the counter, then total, min and max as doubles only when
/// the counter is positive, then an end-of-record marker. Read must consume the fields in exactly
/// this order.
/// </summary>
public override void Write(BinaryWriter writer)
   {
   base.Write(writer);
   BinaryFileUtility.WriteCounter(writer, _counter);
   if(0 < _counter)
      {
      writer.Write(_total);
      writer.Write(_min);
      writer.Write(_max);
      }
   BinaryFileUtility.WriteEndOfRecord(writer);
   }

/// <summary>
/// Produces [version, counter] or [version, counter, total, min, max]. Read(JsonObject) indexes
/// this array by position, so the order must match.
/// </summary>
public void Write(out JsonObject writer)
   {
   List<JsonObject> list = new List<JsonObject>(JsonSizeV1);
   byte version = Version;
   list.Add(new JsonObject((long) version));

   list.Add(new JsonObject(_counter));
   if(0 < _counter)
      {
      list.Add(new JsonObject(_total));
      list.Add(new JsonObject(_min));
      list.Add(new JsonObject(_max));
      }

   writer = new JsonObject(list);
   }

public override void Read(BinaryReader reader)
   {
   base.Read(reader);
   byte version = Version;
   // Read counter
   _counter = BinaryFileUtility.ReadCounter(reader);

   // Zeroing the three fields on the empty path keeps stale values from an earlier state out of a
   // reused instance.
   if(0 < _counter)
      {
      _total = reader.ReadDouble();

      _min = reader.ReadDouble();

      _max = reader.ReadDouble();
      }
   else
      {
      _total = 0;
      _min = 0;
      _max = 0;
      }

   BinaryFileUtility.ReadEndOfRecord(reader);
   }

public void Read(JsonObject reader)
   {
   reader.ValidateArray(JsonSizeV1);
   IList<JsonObject> jsonObjects = reader.ArrayObject;

   int index = 0;
   // Fields are taken by position, so the array must begin with the version, as Write(out
   // JsonObject) emits it.
   Version = (byte) jsonObjects[index++].IntegerObject;

   _counter = jsonObjects[index++].IntegerObject;
   if(0 < _counter)
      {
      _total = jsonObjects[index++].FloatObject;
      _min = jsonObjects[index++].FloatObject;
      _max = jsonObjects[index++].FloatObject;
      }
   else
      {
      _total = 0;
      _min = 0;
      _max = 0;
      }
   }

/// <summary>
/// All four fields must match exactly, with no tolerance on the doubles. double.Equals treats NaN
/// as equal to NaN.
/// </summary>
public bool Equals(AverageData other)
   {
   bool equals = (base.Equals(other) &&
                  _counter.Equals(other._counter) &&
                  _total.Equals(other._total) &&
                  _min.Equals(other._min) &&
                  _max.Equals(other._max)
                 );
   return equals;
   }

/// <summary>
/// The counter is drawn first because it decides whether total, min and max are drawn or zeroed.
/// This follows the same empty-state rule as the constructors and readers.
/// </summary>
public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
    Version = RandomizeUtility.RandomByte(parameters, AverageData.RandomizeVersion);
    _counter = RandomizeUtility.RandomLong(parameters, AverageData.RandomizeCounter);
    if(0 < _counter)
      {
      _total = RandomizeUtility.RandomDouble(parameters, AverageData.RandomizeTotal);
      _min = RandomizeUtility.RandomDouble(parameters, AverageData.RandomizeMin);
      _max = RandomizeUtility.RandomDouble(parameters, AverageData.RandomizeMax);
      }
   else
      {
      _total = 0;
      _min = 0;
      _max = 0;
      }
    }

/// <summary>
/// Rows are written only for a non-empty instance, so AverageNullable.Value is never read while it
/// is null. Numbers use "n2" with the invariant culture, so 1234.5 becomes "1,234.50".
/// </summary>
public override string GetMonitorContent(MonitorFormat format)
    {
    HtmlWriter html = new HtmlWriter();
    if(0 < _counter)
      {
      html.TableKeyValueRecord("Average", AverageNullable.Value.ToString("n2", CultureInfo.InvariantCulture));
      html.TableKeyValueRecord("Counter", _counter);
      html.TableKeyValueRecord("Total", _total.ToString("n2", CultureInfo.InvariantCulture));
      html.TableKeyValueRecord("Min", _min.ToString("n2", CultureInfo.InvariantCulture));
      html.TableKeyValueRecord("Max", _max.ToString("n2", CultureInfo.InvariantCulture));
      }
    return html.ToString();
    }

/// <summary>
/// Records amount as if it were seen incr times: Total grows by amount * incr, and Counter grows by
/// incr cut to a whole number. The first call on a counter of exactly zero sets both Min and Max to
/// amount, since the zeroed fields would otherwise win the comparisons. Example: an empty instance
/// after Add(5, 2) has total 10, min 5, max 5 and counter 2; a following Add(3, 1) gives total 13,
/// min 3 and counter 3.
/// </summary>
public void Add(double amount, double incr)
    {
    bool firstTime = (_counter == 0);
    Total += amount * incr;
    if(amount < Min || firstTime)
        {
        Min = amount;
        }
    if(amount > Max || firstTime)
        {
        Max = amount;
        }
    Increment(incr);
    }

public void Clear()
    {
    _counter = 0;
    _total = 0;
    _min = 0;
    _max = 0;
    }

/// <summary>
/// If this instance is empty (counter zero or below), all four fields are taken from data as they
/// are. Otherwise the counters and totals add, and Min and Max move only when data is non-empty, so
/// an empty data's zero min can't pull the minimum down. Example: {counter 2, total 10, min 5, max
/// 5} merged with {1, 3, 3, 3} gives {3, 13, 3, 5}.
/// </summary>
public void Aggregate(AverageData data)
    {
    if(0 < _counter)
        {
        if(0 < data._counter && data._max > _max)
            {
            _max = data._max;
            }
        if(0 < data._counter && data._min < _min)
            {
            _min = data._min;
            }
        _counter += data._counter;
        _total += data._total;
        }
    else
        {
        _max = data._max;
        _min = data._min;
        _counter = data._counter;
        _total = data._total;
        }
    }

/// <summary>
/// Counts a single observation of value with weight 1.
/// </summary>
public void Aggregate(double value)
    {
    Add(value, 1);
    }

/// <summary>
/// The cast truncates toward zero, so 2.7 adds 2 and -1.5 subtracts 1.
/// </summary>
public void Increment(double incr)
    {
    _counter += (long) incr;
    }

}
}
