#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
  //
  // An ApplicationCheckObservation is an aggregated bunch of observations counting the number
  // of times a value was observed in a 1 minute period, together with the sum of those values.
  // The time is the start time of that interval.
  //
  public class ApplicationCheckObservation : BaseVersionedData, ICloneable, IComparable<ApplicationCheckObservation>, IEquatable<ApplicationCheckObservation>,
                      IMonitorHeaderContentFooterPivoted, IRandomize
  {
    /// <summary>
    /// Written by the base serialization and returned by CurrentVersion; raise it when the binary
    /// layout of Write and Read changes.
    /// </summary>
    public const byte CurrentVersionValue = 1;

    public const string ClassName = "ApplicationCheckObservation";

    public const string RandomizeVersionKey = ClassName + ".Version";
    public const string RandomizeCounterKey = ClassName + ".Counter";
    public const string RandomizeTimestampKey = ClassName + ".Timestamp";
    public const string RandomizeValueKey = ClassName + ".Value";

    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
    /// <summary>
    /// Default ranges used by Randomize when the parameter dictionary does not override the
    /// matching key.
    /// </summary>
    private static readonly RandomizeParameter RandomizeCounter = new RandomizeParameter(RandomizeCounterKey, 1, 10);
    private static readonly RandomizeParameter RandomizeValue = new RandomizeParameter(RandomizeValueKey, 0, 1000);
    private static readonly RandomizeParameter RandomizeTimestamp = new RandomizeParameter(RandomizeTimestampKey, 1, 100);

    private double _value;
    private int _counter;
    private DateTime _timestamp;

    public DateTime Timestamp
    {
      get
      {
        return _timestamp;
      }
    }

    public double Value
    {
      get
      {
        return _value;
      }
    }

    public int Counter
    {
      get
      {
        return _counter;
      }
    }

    public override byte CurrentVersion
    {
      get
      {
        return CurrentVersionValue;
      }
    }

    // -------------------------------------------------------------------------
    //                              C O N S T R U C T O R
    // -------------------------------------------------------------------------
    public ApplicationCheckObservation()
    {
    }

    // -------------------------------------------------------------------------
    //                              C O N S T R U C T O R
    // -------------------------------------------------------------------------
    public ApplicationCheckObservation(DateTime timestamp, double value)
    {
      // A single observation starts an interval, so the counter is 1 and the sum is that one
      // value.
      _counter = 1;
      _timestamp = timestamp;
      _value = value;
    }

    // -------------------------------------------------------------------------
    //                              C O N S T R U C T O R
    // -------------------------------------------------------------------------
    public ApplicationCheckObservation(ApplicationCheckObservation other)
      : base(other)
    {
      _counter = other._counter;
      _timestamp = other._timestamp;
      _value = other._value;
    }

    // -------------------------------------------------------------------------
    //                         G E T  V E R S I O N  P A R A M E T E R S
    // -------------------------------------------------------------------------
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      // Returns the randomize parameters for the requested format version, keyed by
      // RandomizeVersionKey.
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    // -------------------------------------------------------------------------
    //                              C L O N E
    // -------------------------------------------------------------------------
    public object Clone()
    {
      // Uses the copy constructor, so base data and all three fields are copied into a new
      // instance.
      return new ApplicationCheckObservation(this);
    }

    // -------------------------------------------------------------------------
    //                              W R I T E
    // -------------------------------------------------------------------------
    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      // The stream layout is base data, then Int32 counter, then timestamp, then a double value;
      // Read depends on this order.
      writer.Write(_counter);
      BinaryFileUtility.WriteDateTime(writer, _timestamp);
      writer.Write(_value);
    }

    // -------------------------------------------------------------------------
    //                              R E A D
    // -------------------------------------------------------------------------
    public override void Read(BinaryReader reader)
    {
      base.Read(reader);
      // Fields must be read in exactly the order Write emits them (counter, timestamp, value)
      // after the base data; any change to one method needs the same change in the other and a new
      // CurrentVersionValue.
      _counter = reader.ReadInt32();
      BinaryFileUtility.ReadDateTime(reader, ref _timestamp);
      _value = reader.ReadDouble();
    }

    // -------------------------------------------------------------------------
    //                              E Q U A L S
    // -------------------------------------------------------------------------
    public bool Equals(ApplicationCheckObservation other)
    {
      // Comparing _value with double.Equals treats NaN as equal to NaN, unlike ==.
      bool result = base.Equals(other)
        && _counter.Equals(other._counter)
        && _timestamp.Equals(other._timestamp)
        && _value.Equals(other._value);

      return result;
    }

    // -------------------------------------------------------------------------
    //                              C O M P A R E  T O
    // -------------------------------------------------------------------------
    public int CompareTo(ApplicationCheckObservation other)
    {
      // Ordering uses the timestamp alone, while Equals also compares counter, value and base
      // data, so two observations can compare as 0 without being equal. Sorting a list puts the
      // intervals in time order.
      return _timestamp.CompareTo(other._timestamp);
    }

    // -------------------------------------------------------------------------
    //                              R A N D O M I Z E
    // -------------------------------------------------------------------------
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      // The version is randomized too, so generated test data can cover versions other than the
      // current one.
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      _counter = RandomizeUtility.RandomInt(parameters, RandomizeCounter);
      _timestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp);
      _value = RandomizeUtility.RandomDouble(parameters, RandomizeValue);
    }

    // -------------------------------------------------------------------------
    //                  G E T  M O N I T O R  H E A D E R  P I V O T E D
    // -------------------------------------------------------------------------
    public string GetMonitorHeaderPivoted(MonitorFormat format)
    {
      HtmlWriter htmlTable = new HtmlWriter();
      // Opens the table but does not close it; GetMonitorFooterPivoted closes it after one content
      // row per observation has been appended.
      htmlTable.Table().Tr().Th("Value").Th("Counter").Th("Timestamp (UTC)").TrEnd();
      return htmlTable.ToString();
    }

    // -------------------------------------------------------------------------
    //                  G E T  M O N I T O R  C O N T E N T  P I V O T E D 
    // -------------------------------------------------------------------------
    public string GetMonitorContentPivoted(MonitorFormat format)
    {
      HtmlWriter htmlTable = new HtmlWriter();
      htmlTable.Tr().Td(_value).Td(_counter).Td(DateTimeUtility.GetString(_timestamp)).TrEnd();
      return htmlTable.ToString();
    }

    // -------------------------------------------------------------------------
    //                  G E T  M O N I T O R  F O O T E R  P I V O T E D
    // -------------------------------------------------------------------------
    public string GetMonitorFooterPivoted(MonitorFormat format)
    {
      return HtmlUtility.TableEnd();
    }

    // -------------------------------------------------------------------------
    //                          G E T  M O N I T O R  C O N T E N T
    // -------------------------------------------------------------------------
    public override string GetMonitorContent(MonitorFormat format)
    {
      HtmlWriter htmlTable = new HtmlWriter();
      // Non-pivoted form: one key/value row per field for a single observation, the pivoted form
      // being one row per observation.
      htmlTable.TableKeyValueRecord("Value", _value);
      htmlTable.TableKeyValueRecord("Counter", _counter);
      htmlTable.TableKeyValueRecord("Timestamp (UTC)", DateTimeUtility.GetString(_timestamp));
      return htmlTable.ToString();
    }

    // -------------------------------------------------------------------------
    //                          I S  S A M E  M I N U T E
    // -------------------------------------------------------------------------
    public bool IsSameMinute(DateTime timestamp)
    {
      // Compares calendar fields only, so seconds and sub-second parts are ignored: 10:15:02 and
      // 10:15:59 on the same day match, 10:15:59 and 10:16:00 do not. DateTime.Kind is not
      // compared, so a local and a UTC time with equal fields count as the same minute.
      return _timestamp.Year == timestamp.Year
        && _timestamp.Month == timestamp.Month
        && _timestamp.Day == timestamp.Day
        && _timestamp.Hour == timestamp.Hour
        && _timestamp.Minute == timestamp.Minute;
    }

    // -------------------------------------------------------------------------
    //                          A G G R E G A T E
    // -------------------------------------------------------------------------
    public void Aggregate(double value)
    {
      // Value holds the sum of all observations in the interval, not the latest one; the average
      // is Value / Counter. Starting from (t, 4.0) and aggregating 6.0 gives Value 10.0 and
      // Counter 2, an average of 5.0. The timestamp is left unchanged, so it stays the time of the
      // first observation.
      _value += value;
      _counter += 1 ;
    }
  }
}
