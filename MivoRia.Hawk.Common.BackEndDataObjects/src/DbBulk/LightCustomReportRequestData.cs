/*
 * Adds binary serialization, equality and test-data randomization to a light custom report request
 * record, and defines the bulk-insert file that loads such records into the
 * light_custom_report_request table. Write emits the ten record values in a fixed order with an
 * end-of-record marker, and Read consumes them in that same order, so the two methods must change
 * together. Nullable values are written as their defaults, and Equals compares them the same way,
 * so a record that is written and read back compares equal to the original.
 * LightCustomReportRequestFile declares the matching columns in Prepare and tags each output file
 * with the machine id.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DbBulk
{
  using DbBulk = MivoRia.Common.Data.DbBulk;

  /// <summary>
  /// One bulk-load record. Randomize, Write and Equals each cover the same ten values.
  /// </summary>
  public class LightCustomReportRequestData : LightCustomReportRequest, IBinaryReaderWriter, IEquatable<LightCustomReportRequestData>, IRandomize
  {
    public const string ClassName = "LightCustomReportRequestData";
    public const char KeySeperator = '-';

    public const string RandomizeDivisionIdKey = "LightCustomReportRequestData.DivisionId";
    /// <summary>
    /// Each key constant names the RandomizeParameter declared beside it. Randomize hands that
    /// parameter to RandomizeUtility together with the caller's dictionary. Here division ids fall
    /// in 1..Int32.MaxValue, which keeps zero out of randomized data.
    /// </summary>
    private static readonly RandomizeParameter RandomizeDivisionId =
        new RandomizeParameter(
            RandomizeDivisionIdKey,
            1,
            Int32.MaxValue);

    public const string RandomizeTemplateIdKey = "LightCustomReportRequestData.TemplateId";
    private static readonly RandomizeParameter RandomizeTemplateId =
        new RandomizeParameter(
            RandomizeTemplateIdKey,
            1,
            100);

    public const string RandomizeNameKey = "LightCustomReportRequestData.Name";
    private static readonly RandomizeParameter RandomizeName =
      new EnglishStringRandomizeParameter(
        RandomizeNameKey,
        4,
        10);

    public const string RandomizeStatusTypeIdKey = "LightCustomReportRequestDataIsUninstalled";
    private static readonly RandomizeParameter RandomizeStatusTypeId =
        new RandomizeParameter(
            RandomizeStatusTypeIdKey,
            0,
            1);

    public const string RandomizeDenormalizedTestIdsKey = "LightCustomReportRequestData.DenormalizedTestIds";
    private static readonly RandomizeParameter RandomizeDenormalizedTestsId =
      new EnglishStringRandomizeParameter(
        RandomizeDenormalizedTestIdsKey,
        4,
        10);

    public const string RandomizeObjectTypeIdKey = "LightCustomReportRequestData.ObjectTypeId";
    /// <summary>
    /// Unlike the range-based parameters, this one lists three allowed values. RandomByte in
    /// Randomize draws the object type from that list.
    /// </summary>
    private static readonly RandomizeParameter RandomizeObjectTypeId =
        new RandomizeParameter(
            RandomizeObjectTypeIdKey,
            new long[] { 32L,
                                     148L,
                                     18L });
                                     
    public const string RandomizeDateAggregationTypeIdKey = "LightCustomReportRequestData.DateAggregationTypeId";
    private static readonly RandomizeParameter RandomizeDateAggregationTypeId =
            new RandomizeParameter(
                RandomizeDateAggregationTypeIdKey,
                0,
                24);

    public const string RandomizeCheckpointDateKey = "LightCustomReportRequestData.CheckpointDate";
    private static readonly RandomizeParameter RandomizeCheckpointDate =
      new RandomizeParameter(
        RandomizeCheckpointDateKey,
        1,
        100);

    public const string RandomizeParentReportRequestIdKey = "LightCustomReportRequestData.ParentReportRequestId";
    private static readonly RandomizeParameter RandomizeParentReportRequestId =
      new RandomizeParameter(
        RandomizeParentReportRequestIdKey,
        1,
        Int64.MaxValue);

    public const string RandomizeDataViewDisplayTypeIdKey = "LightCustomReportRequestData.DataViewDisplayTypeId";
    private static readonly RandomizeParameter RandomizeDataViewDisplayTypeId =
      new RandomizeParameter(
        RandomizeDataViewDisplayTypeIdKey,
        1,
        100);

    #region C'tor

    public LightCustomReportRequestData()
    {
    }

    /// <summary>
    /// Sets the same ten values that Write serializes, so a record built here can be written
    /// without calling Randomize.
    /// </summary>
    public LightCustomReportRequestData(int divisionId,
                                        string name,
                                        byte statusTypeId,
                                        string denormalizedTestIds,
                                        byte objectTypeId,
                                        byte dateAggregationTypeId,
                                        DateTime checkpointDate,
                                        long parentReportRequestId,
                                        long templateId,
                                        byte dataviewDisplayTypeId) : base()
    {
      DivisionId = divisionId;
      Name = name;
      StatusTypeId = statusTypeId;
      DenormalizedTestIds = denormalizedTestIds;
      ObjectTypeId = objectTypeId;
      DateAggregationTypeId = dateAggregationTypeId;
      CheckpointDate = checkpointDate;
      ParentReportRequestId = parentReportRequestId;
      TemplateId = templateId;
      DataViewDisplayTypeId = dataviewDisplayTypeId;

    }

    #endregion
    #region Read write

    /// <summary>
    /// Fields are read in exactly the order Write emits them. One swapped or added field shifts
    /// every later read and corrupts the record.
    /// </summary>
    public void Read(BinaryReader reader)
    {
      string name = null;
      var checkpointDate = DateTime.MinValue;
      DivisionId = reader.ReadInt32();
      TemplateId = reader.ReadInt64();
      BinaryFileUtility.ReadVarString1(reader, ref name);
      Name = name;
      StatusTypeId = reader.ReadByte();

      // The local is reset before reuse, so the second string read starts from null, as the first
      // did.
      name = null;
      BinaryFileUtility.ReadVarString1(reader, ref name);
      DenormalizedTestIds = name;
      ObjectTypeId = reader.ReadByte();
      DateAggregationTypeId = reader.ReadByte();

      // DateTime.MinValue is only the starting value. The reader fills checkpointDate from the
      // stream.
      BinaryFileUtility.ReadDateTime(reader, ref checkpointDate);
      CheckpointDate = checkpointDate;
      DataViewDisplayTypeId = reader.ReadByte();
      ParentReportRequestId = reader.ReadInt64();
      // Pairs with the WriteEndOfRecord call that closes each record in Write.
      BinaryFileUtility.ReadEndOfRecord(reader);
    }

    public void Write(BinaryWriter writer)
    {
      // Null nullable values are written as their defaults. After a round trip, a null DivisionId
      // comes back as 0 and a null CheckpointDate as DateTime.MinValue.
      writer.Write(DivisionId.GetValueOrDefault());
      writer.Write(TemplateId);
      BinaryFileUtility.WriteVarString1(writer, Name);
      writer.Write(StatusTypeId);
      BinaryFileUtility.WriteVarString1(writer, DenormalizedTestIds);
      writer.Write(ObjectTypeId);
      writer.Write(DateAggregationTypeId);
      BinaryFileUtility.WriteDateTime(writer, CheckpointDate.GetValueOrDefault());
      writer.Write(DataViewDisplayTypeId.GetValueOrDefault());
      // ParentReportRequestId is written after DataViewDisplayTypeId, in the same order Read
      // expects.
      writer.Write(ParentReportRequestId.GetValueOrDefault());
      BinaryFileUtility.WriteEndOfRecord(writer);
    }
    #endregion

    #region Equals, hash, override
    /// <summary>
    /// Gives every serialized field a value, so a randomized record can go straight through Write
    /// and Read in round-trip checks.
    /// </summary>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      DivisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
      TemplateId = RandomizeUtility.RandomLong(parameters, RandomizeTemplateId);
      Name = RandomizeUtility.RandomString(parameters, RandomizeName);
      StatusTypeId = RandomizeUtility.RandomByte(parameters, RandomizeStatusTypeId);
      DenormalizedTestIds = RandomizeUtility.RandomString(parameters, RandomizeDenormalizedTestsId);
      ObjectTypeId = RandomizeUtility.RandomByte(parameters, RandomizeObjectTypeId);
      DateAggregationTypeId = RandomizeUtility.RandomByte(parameters, RandomizeDateAggregationTypeId);
      CheckpointDate = RandomizeUtility.RandomDateTime(parameters, RandomizeCheckpointDate);
      ParentReportRequestId = RandomizeUtility.RandomLong(parameters, RandomizeParentReportRequestId);
      DataViewDisplayTypeId = RandomizeUtility.RandomByte(parameters, RandomizeDataViewDisplayTypeId);
    }

    /// <summary>
    /// Nullable members are compared through GetValueOrDefault, so null and the default count as
    /// equal. This matches how Write flattens nulls: a record with a null ParentReportRequestId
    /// equals its read-back copy, which holds 0. Names compare ordinally, and two null names are
    /// equal.
    /// </summary>
    public bool Equals(LightCustomReportRequestData other)
    {
      return DivisionId.GetValueOrDefault().Equals(other.DivisionId.GetValueOrDefault())
                && TemplateId.Equals(other.TemplateId)
                && string.Equals(Name, other.Name)
                && StatusTypeId.Equals(other.StatusTypeId)
                && string.Equals(DenormalizedTestIds, other.DenormalizedTestIds)
                && ObjectTypeId.Equals(other.ObjectTypeId)
                && DateAggregationTypeId.Equals(other.DateAggregationTypeId)
                && CheckpointDate.GetValueOrDefault().Equals(other.CheckpointDate.GetValueOrDefault())
                && ParentReportRequestId.GetValueOrDefault().Equals(other.ParentReportRequestId.GetValueOrDefault())
                && DataViewDisplayTypeId.GetValueOrDefault().Equals(other.DataViewDisplayTypeId.GetValueOrDefault());
    }
    #endregion
  }

  #region DbBulk

  /// <summary>
  /// Bulk-insert file for LightCustomReportRequestData records. Each record is appended as a new
  /// row, since Operation is BulkInsert.
  /// </summary>
  public class LightCustomReportRequestFile : BinaryDbBulkFile<LightCustomReportRequestData>
  {
    #region Constants
    public const string FilePrefix = "light_custom_report_request";
    #endregion

    #region Properties
    public override DbBulk.OperationType Operation
    {
      get { return DbBulk.OperationType.BulkInsert; }
    }

    public override string Suffix
    {
      // Tags the file name with the machine id. For example, MachineId 7 gives the suffix "_m7".
      get { return "_m" + Feeder.MachineJobUtility.MachineId; }
    }

    public override string TableName
    {
      get { return FilePrefix; }
    }

    protected override string DirectoryOutput
    {
      get { return Common.DbBulkUtility.DbBulkDirectoryMain; }
    }
    #endregion

    #region Initialization
    public LightCustomReportRequestFile()
    {
    }

    /// <summary>
    /// Columns are declared in the same order Write emits values. Name is capped at 200 characters
    /// and denormalized_test_ids at 30.
    /// </summary>
    protected override void Prepare(DbBulk dbBulk)
    {
      dbBulk.AddField(new DataField("division_id", DataType.Int, DataField.ModifyFlags.Keep, DataField.UpdateType.None, false, true));
      dbBulk.AddField(new DataField("template_id", DataType.UInt, DataField.ModifyFlags.Keep, DataField.UpdateType.None, false, false));
      dbBulk.AddField(new DataField("name", DataType.String, DataField.ModifyFlags.Keep, DataField.UpdateType.None, false, false, 200));
      dbBulk.AddField(new DataField("status_type_id", DataType.Byte, DataField.ModifyFlags.Keep, DataField.UpdateType.None, false, false));
      dbBulk.AddField(new DataField("denormalized_test_ids", DataType.String, DataField.ModifyFlags.Keep, DataField.UpdateType.None, false, false, 30));
      dbBulk.AddField(new DataField("object_type_id", DataType.Byte, DataField.ModifyFlags.Keep, DataField.UpdateType.None, false, false));
      dbBulk.AddField(new DataField("date_aggregation_type_id", DataType.Byte, DataField.ModifyFlags.Keep, DataField.UpdateType.None, false, false));
      dbBulk.AddField(new DataField("checkpoint_date", DataType.SmallDateTime, DataField.ModifyFlags.Keep, DataField.UpdateType.None, false, true));
      dbBulk.AddField(new DataField("data_view_display_type_id", DataType.Byte, DataField.ModifyFlags.Keep, DataField.UpdateType.None, false, true));
      dbBulk.AddField(new DataField("parent_report_request_id", DataType.UInt, DataField.ModifyFlags.Keep, DataField.UpdateType.None, false, true));

      // Turns off the select check and lets a run that modifies no rows finish without an
      // exception.
      dbBulk.SkipSelectCheck = true;
      dbBulk.ThrowExceptionIfNoRecordsModified = false;
    }
    #endregion
  }
  #endregion
}
