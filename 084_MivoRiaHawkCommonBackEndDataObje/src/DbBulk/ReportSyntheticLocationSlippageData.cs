/*
 * Holds one slippage report row, keyed by report interval, synthetic location and monitor group,
 * with three optional counts. The row can be built from a job stats item, written to and read from
 * a fixed binary record, or filled with random test values. Absent counts are kept as null rather
 * than zero: the constructor assigns only positive counts, Write stores null as 0, and Read and
 * Randomize turn 0 back into null. As a result, a record that is written and read back compares
 * equal under Equals.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DbBulk;

public class ReportSyntheticLocationSlippageData : ReportSyntheticLocationSlippage, IBinaryReaderWriter, IEquatable<ReportSyntheticLocationSlippageData>, IRandomize
{
    private const string ClassName = "ReportSyntheticLocationSlippageData";
    /// <summary>
    /// Each key is the class name plus a field name, for example
    /// "ReportSyntheticLocationSlippageData.ReportInterval", so entries for different classes in
    /// one parameters dictionary do not collide.
    /// </summary>
    public const string RandomizeReportIntervalKey = ClassName + "." + nameof(ReportInterval);
    public const string RandomizeSyntheticLocationIdKey = ClassName + "." + nameof(SyntheticLocationId);
    public const string RandomizeMonitorGroupNumberKey = ClassName + "." + nameof(MonitorGroupNumber);
    public const string RandomizeCountOkKey = ClassName + ".CountOk";
    public const string RandomizeCountSlippageRequestKey = ClassName + "." + nameof(CountSlippageRequest);
    public const string RandomizeCountSlippageResponseKey = ClassName + "." + nameof(CountSlippageResponse);

    public ReportSyntheticLocationSlippageData()
    {
    }

    /// <summary>
    /// Copies the key fields from the stats item, and passes byHour to the base type.
    /// </summary>
    public ReportSyntheticLocationSlippageData(DateTime reportInterval, TestQueueSlippageNotificationJobStatsItem statsItem, bool byHour = true) : base(byHour)
    {
        ReportInterval = reportInterval;

        SyntheticLocationId = statsItem.SyntheticLocationId;
        MonitorGroupNumber = statsItem.GroupNumber;
        // The OK count stored here is the item's OK total plus its recovered slippages.
        int countOk = statsItem.CountOKPlusSlippageRecovered;
        int countRequest = statsItem.CountSlippageRequest;
        int countResponse = statsItem.CountSlippageResponse;
        // Only positive counts are assigned, so a zero count leaves the property unset, which
        // matches the null-for-zero rule in Read.
        if (0 < countOk) CountOK = countOk;
        if (0 < countRequest) CountSlippageRequest = countRequest;
        if (0 < countResponse) CountSlippageResponse = countResponse;
    }

    /// <summary>
    /// Read consumes the fields in exactly this order, so both methods must change together: date,
    /// location id, group byte, three 32-bit counts, then the end-of-record marker.
    /// </summary>
    public void Write(System.IO.BinaryWriter writer)
    {
        BinaryFileUtility.WriteDateTime(writer, ReportInterval);
        writer.Write(SyntheticLocationId);
        writer.Write(MonitorGroupNumber);
        // A null count is written as 0, so null and 0 cannot be told apart on disk.
        writer.Write(CountOK.GetValueOrDefault());
        writer.Write(CountSlippageRequest.GetValueOrDefault());
        writer.Write(CountSlippageResponse.GetValueOrDefault());
        BinaryFileUtility.WriteEndOfRecord(writer);
    }

    public void Read(System.IO.BinaryReader reader)
    {
        DateTime dt = DateTime.MinValue;
        // Read fills dt through ref, and it stays DateTime.MinValue only if nothing is assigned.
        BinaryFileUtility.ReadDateTime(reader, ref dt);
        ReportInterval = dt;
        // The widths here must mirror Write: 16 bits for the location id and one byte for the
        // group number.
        SyntheticLocationId = reader.ReadInt16();


        MonitorGroupNumber = reader.ReadByte();

        CountOK = reader.ReadInt32();
        // Zero maps back to null. For example, a CountOK of null is written as 0 and read back as
        // null again.
        if (0 == CountOK.GetValueOrDefault()) CountOK = null;

        CountSlippageRequest = reader.ReadInt32();
        if (0 == CountSlippageRequest.Value) CountSlippageRequest = null;

        CountSlippageResponse = reader.ReadInt32();
        if (0 == CountSlippageResponse.Value) CountSlippageResponse = null;

        // Consuming the end marker leaves the reader positioned at the start of the next record.
        BinaryFileUtility.ReadEndOfRecord(reader);
    }

    /// <summary>
    /// All six fields must match. The counts are compared as nullable values, so null equals only
    /// null.
    /// </summary>
    public bool Equals(ReportSyntheticLocationSlippageData other)
    {
        bool result = ReportInterval.Equals(other.ReportInterval)
                      && SyntheticLocationId.Equals(other.SyntheticLocationId)
            && Equals(MonitorGroupNumber, other.MonitorGroupNumber)
            && ObjectUtility.Equals(CountOK, other.CountOK)
            && ObjectUtility.Equals(CountSlippageRequest, other.CountSlippageRequest)
            && ObjectUtility.Equals(CountSlippageResponse, other.CountSlippageResponse);
        return result;
    }

    /// <summary>
    /// Each value is drawn using the range of its static parameter below. Zero counts become null,
    /// as in Read, so a randomized record still equals its own binary round trip.
    /// </summary>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
        ReportInterval = RandomizeUtility.RandomDateTime(parameters, RandomizeReportInterval);

        SyntheticLocationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId);
        MonitorGroupNumber = RandomizeUtility.RandomByte(parameters, RandomizeMonitorGroupNumber);
        CountOK = RandomizeUtility.RandomByte(parameters, RandomizeCountOk);
        if (0 == CountOK.GetValueOrDefault()) CountOK = null;

        CountSlippageRequest = RandomizeUtility.RandomInt(parameters, RandomizeCountSlippageRequest);
        if (0 == CountSlippageRequest.GetValueOrDefault()) CountSlippageRequest = null;

        CountSlippageResponse = RandomizeUtility.RandomInt(parameters, RandomizeCountSlippageResponse);
        if (0 == CountSlippageResponse.GetValueOrDefault()) CountSlippageResponse = null;
    }

    /// <summary>
    /// These static ranges are what Randomize passes to RandomizeUtility, one for each public key
    /// above.
    /// </summary>
    private static readonly RandomizeParameter RandomizeReportInterval = new RandomizeParameter(RandomizeReportIntervalKey, 1, 100);
    private static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 1, 100);
    private static readonly RandomizeParameter RandomizeMonitorGroupNumber = new EnglishStringRandomizeParameter(RandomizeMonitorGroupNumberKey, RandomizeStringCase.KeepInitialCase, 8, 16);
    private static readonly RandomizeParameter RandomizeCountOk = new RandomizeParameter(RandomizeCountOkKey, 0, 200);
    private static readonly RandomizeParameter RandomizeCountSlippageRequest = new RandomizeParameter(RandomizeCountSlippageRequestKey, 0, 20);
    private static readonly RandomizeParameter RandomizeCountSlippageResponse = new RandomizeParameter(RandomizeCountSlippageResponseKey, 0, 20);
}
