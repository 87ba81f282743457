/*
 * Accumulates synthetic node monitor stats for one date key and monitor type into running
 * measurements, then writes the totals back onto the inherited stats fields. Callers build an
 * instance with a date key, call Aggregate once per source record, then call
 * UpdateMembersFromMeasurements. Instances sort by date key descending, then by monitor type.
 */
using System;

using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
  public class SyntheticNodeMachineMonitorStatsDataAggregation : SyntheticNodeMachineMonitorStatsData, IComparable<SyntheticNodeMachineMonitorStatsDataAggregation>
  {
    public const string JsonKeyTimestampUtc = "t";

    private DateTime _timestampUtc;
    private string _dateKey;
    private LongAverageMeasurement _measurementTotalTestTime;
    private Measurement _measurementTestRuns;
    private PercentageMeasurement _measurementContentAvailability;
    private PercentageMeasurement _measurementPageAvailability;



    public string DateKey => _dateKey;
    public PercentageMeasurement MeasurementContentAvailability => _measurementContentAvailability;
    public PercentageMeasurement MeasurementPageAvailability => _measurementPageAvailability;
    public Measurement MeasurementTestRuns => _measurementTestRuns;
    public LongAverageMeasurement MeasurementTotalTestTime => _measurementTotalTestTime;
    public DateTime TimestampUtc => _timestampUtc;



    public SyntheticNodeMachineMonitorStatsDataAggregation()
    {
    }

    /// <summary>
    /// Only this constructor creates the four measurements that Aggregate and
    /// UpdateMembersFromMeasurements use, and it derives the timestamp by parsing dateKey.
    /// </summary>
    public SyntheticNodeMachineMonitorStatsDataAggregation(string dateKey, AvailableMonitorType monitorType)
    {      
      _dateKey = dateKey;
      _timestampUtc = DateTimeUtility.ConvertStringToDateTimeUtc(dateKey, false);

      MonitorType = monitorType;

      _measurementTotalTestTime = new LongAverageMeasurement();
      _measurementTestRuns = new Measurement();
      _measurementContentAvailability = new PercentageMeasurement();
      _measurementPageAvailability = new PercentageMeasurement();
    }

    public int CompareTo(SyntheticNodeMachineMonitorStatsDataAggregation other)
    {
      // The operands are swapped so that date keys which sort later come first. Ties fall back to
      // ascending monitor type.
      int compare = string.Compare(other._dateKey, _dateKey);
      if (0 == compare)
      {
        compare = MonitorType.CompareTo(other.MonitorType);
      }

      return compare;
    }

    public override void Read(JsonObject reader)
    {
      base.Read(reader);

      var dictionaryObject = reader.DictionaryObject;
      // The timestamp is replaced only when the "t" key is present; otherwise the existing value
      // stays.
      if (dictionaryObject.TryGetValue(JsonKeyTimestampUtc, out JsonObject jsonObject))
      {
        _timestampUtc = jsonObject.DateTimeObject;
      }
    }

    public override void Clear()
    {
      base.Clear();

      _timestampUtc = DateTime.MinValue;
    }

    public void Aggregate(SyntheticNodeMachineMonitorStatsData data)
    {
      _measurementTestRuns.Counter += data.TestRuns;
      // Each record adds its failure-free runs to the numerator and its total runs to the
      // denominator. For example, 10 runs with 8 free of page failures adds 8 of 10.
      _measurementPageAvailability.Aggregate(data.TestRunsWithoutPageFailures, (long)data.TestRuns);
      _measurementContentAvailability.Aggregate(data.TestRunsWithoutAnyFailures, (long)data.TestRuns);
      _measurementTotalTestTime.Total += data.TotalTestTimeMSec;
      // The counter grows by runs, not by records, so the average is per test run.
      _measurementTotalTestTime.Counter += data.TestRuns;
    }

    public void UpdateMembersFromMeasurements()
    {
      var testRuns = (uint)_measurementTestRuns.Counter;

      TestRuns = testRuns;
      // Failures are recovered as total runs minus failure-free runs. For example, 10 runs with a
      // numerator of 8 gives 2.
      TestRunsWithPageFailures = (uint)(testRuns - _measurementPageAvailability.Numerator);
      TestRunsWithAnyFailures = (uint)(testRuns - _measurementContentAvailability.Numerator);

      // Rounds the average test time to the nearest whole millisecond.
      TotalTestTimeMSec = (long)Math.Round(_measurementTotalTestTime.Average);
    }
  }
}
