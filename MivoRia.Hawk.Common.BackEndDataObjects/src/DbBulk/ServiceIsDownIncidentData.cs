/*
 * Adds binary serialization, cloning, member-wise equality and randomization to a service-is-down
 * incident record, plus the bulk file that upserts such records into the service_isdown_incident
 * table. Write and Read each call the base class first and then handle the incident fields in one
 * fixed order, ending with an end-of-record marker. A missing ResolvedAt travels as
 * DateTime.MinValue and is turned back into null on read. ServiceIsDownIncidentFile declares the
 * table columns in Prepare, starting with a version column whose modify flag is Skip.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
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
  /// Cloning, and copying in general, go through the copy constructor. Equality goes through
  /// ObjectUtility.AutoMemberEquals rather than an explicit field list.
  /// </summary>
  public class ServiceIsDownIncidentData : ServiceIsDownIncident, IEquatable<ServiceIsDownIncidentData>, IBinaryReaderWriter
  {
    #region Properties

    public const string ClassName = "ServiceIsDownIncidentData";

    #endregion

    #region C'tor and Cloning
    public ServiceIsDownIncidentData()
    {
    }

    // copy constructor
    public ServiceIsDownIncidentData(ServiceIsDownIncidentData other)
    {
      // Copies members from other through ObjectUtility.AutoMemberClone. Clone below builds on
      // this constructor.
      ObjectUtility.AutoMemberClone(this, other, false);
    }

    // clone
    public override object Clone()
    {
      return new ServiceIsDownIncidentData(this);
    }
    #endregion

    #region Write Read

    /// <summary>
    /// Base members are written first, then the incident fields. Read must consume them in the same
    /// sequence.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      // Write everything
      writer.Write(this.IncidentId);
      writer.Write(this.IncidentTypeId);
      BinaryFileUtility.WriteVarString2(writer, this.ComponentsAffected);
      BinaryFileUtility.WriteDateTime(writer, this.CreatedAt);
      // A null ResolvedAt is stored as DateTime.MinValue, because the date writer takes a plain
      // DateTime.
      BinaryFileUtility.WriteDateTime(writer, (this.ResolvedAt != null) ? (this.ResolvedAt).Value : DateTime.MinValue);
      BinaryFileUtility.WriteDateTime(writer, this.UpdatedAt);
      BinaryFileUtility.WriteVarString2(writer, this.ServiceName);
      writer.Write(this.IncidentStatusId);
      writer.Write(this.IsUserGenerated);
      writer.Write(this.IsResolved);
      BinaryFileUtility.WriteVarString2(writer, this.Description);
      BinaryFileUtility.WriteVarString2(writer, this.Title);
      BinaryFileUtility.WriteVarString2(writer, this.Url);
      BinaryFileUtility.WriteVarString2(writer, this.IsDownUrl);
      BinaryFileUtility.WriteVarString2(writer, this.ServiceStatusUrl);
      BinaryFileUtility.WriteEndOfRecord(writer);
    }

    /// <summary>
    /// Mirrors Write field for field. The base class reads its part first, so the stream position
    /// lines up with the incident fields.
    /// </summary>
    public override void Read(BinaryReader reader)
    {
      base.Read(reader);
      this.IncidentId = reader.ReadInt32();
      this.IncidentTypeId = reader.ReadByte();
      string stringValue = null;
      BinaryFileUtility.ReadVarString2(reader, ref stringValue);
      this.ComponentsAffected = stringValue;
      this.CreatedAt = BinaryFileUtility.ReadDateTime(reader);
      DateTime resolvedAt = BinaryFileUtility.ReadDateTime(reader);
      // Reverses the sentinel used in Write: DateTime.MinValue becomes null. As a result, a
      // ResolvedAt that really was DateTime.MinValue also reads back as null.
      this.ResolvedAt = resolvedAt == DateTime.MinValue ? (DateTime?)null : resolvedAt;
      this.UpdatedAt = BinaryFileUtility.ReadDateTime(reader);
      BinaryFileUtility.ReadVarString2(reader, ref stringValue);
      this.ServiceName = stringValue;
      this.IncidentStatusId = reader.ReadByte();
      this.IsUserGenerated = reader.ReadBoolean();
      this.IsResolved = reader.ReadBoolean();
      BinaryFileUtility.ReadVarString2(reader, ref stringValue);
      this.Description = stringValue;
      BinaryFileUtility.ReadVarString2(reader, ref stringValue);
      this.Title = stringValue;
      BinaryFileUtility.ReadVarString2(reader, ref stringValue);
      this.Url = stringValue;
      BinaryFileUtility.ReadVarString2(reader, ref stringValue);
      this.IsDownUrl = stringValue;
      BinaryFileUtility.ReadVarString2(reader, ref stringValue);
      this.ServiceStatusUrl = stringValue;
      BinaryFileUtility.ReadEndOfRecord(reader);
    }

    #endregion

    #region Equals, hash, override
    public bool Equals(ServiceIsDownIncidentData other)
    {
      // Compares the two objects through ObjectUtility.AutoMemberEquals, so members added later
      // are compared without editing this method.
      return ObjectUtility.AutoMemberEquals(this, other);
    }
    #endregion

    #region Randomize

    /// <summary>
    /// After the base class fills random values, Id and StatusTypeId are reset to 0 and both dates
    /// to DateTime.MinValue. Randomized records therefore always carry these fixed values.
    /// </summary>
    public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      base.Randomize(parameters);

      Id = 0;
      StatusTypeId = 0;
      ChangeDate = DateTime.MinValue;
      CreateDate = DateTime.MinValue;
    }

    #endregion
  }

  #region DbBulk

  /// <summary>
  /// Bulk file for ServiceIsDownIncidentData records, upserted by important columns. It also turns
  /// on DoFailoverInsertsToUpdates in Prepare.
  /// </summary>
  public class ServiceIsDownIncidentFile : BinaryDbBulkFile<ServiceIsDownIncidentData>
  {
    #region Constants

    public const string FilePrefix = "service_isdown_incident";

    #endregion

    #region Properties

    protected override string DirectoryOutput
    {
      get { return Common.DbBulkUtility.DbBulkDirectoryMain; }
    }

    public override DbBulk.OperationType Operation
    {
      get { return DbBulk.OperationType.UpsertByImportantColumns; }
    }

    public override string TableName
    {
      get { return FilePrefix; }
    }

    #endregion

    #region Initialization

    /// <summary>
    /// Passes a null name to the named constructor, so Name is always explicitly assigned.
    /// </summary>
    public ServiceIsDownIncidentFile() : this(null)
    {
    }

    public ServiceIsDownIncidentFile(string name)
    {
      this.Name = name;
    }

    /// <summary>
    /// Most incident columns are marked Update with Overwrite, so an upsert replaces their stored
    /// values. Nullable text columns allow up to 4000 or 2048 characters. status_type_id and
    /// change_date carry the default expressions "0" and GETUTCDATE(), SQL Server's current UTC
    /// time function.
    /// </summary>
    protected override void Prepare(DbBulk dbBulk)
    {
      dbBulk.AddField(new DataField("version", DataType.Byte, DataField.ModifyFlags.Skip, DataField.UpdateType.None, false, false));
      dbBulk.AddField(new DataField("incident_id", DataType.Int, DataField.ModifyFlags.Keep, DataField.UpdateType.None, true, false));
      dbBulk.AddField(new DataField("incident_type_id", DataType.Byte, DataField.ModifyFlags.Update, DataField.UpdateType.Overwrite, false, false));
      dbBulk.AddField(new DataField("components_affected", DataType.String, DataField.ModifyFlags.Update, DataField.UpdateType.Overwrite, false, true, 4000));
      dbBulk.AddField(new DataField("created_at", DataType.SmallDateTime, DataField.ModifyFlags.Update, DataField.UpdateType.Overwrite, false, false));
      dbBulk.AddField(new DataField("resolved_at", DataType.SmallDateTime, DataField.ModifyFlags.Update, DataField.UpdateType.Overwrite, false, true));
      dbBulk.AddField(new DataField("updated_at", DataType.SmallDateTime, DataField.ModifyFlags.Update, DataField.UpdateType.Overwrite, false, false));
      dbBulk.AddField(new DataField("service_name", DataType.String, DataField.ModifyFlags.Update, DataField.UpdateType.Overwrite, false, false, 2048));
      dbBulk.AddField(new DataField("incident_status_id", DataType.Byte, DataField.ModifyFlags.Update, DataField.UpdateType.Overwrite, false, false));
      dbBulk.AddField(new DataField("user_generated", DataType.Boolean, DataField.ModifyFlags.Update, DataField.UpdateType.Overwrite, false, false));
      dbBulk.AddField(new DataField("resolved", DataType.Boolean, DataField.ModifyFlags.Update, DataField.UpdateType.Overwrite, false, false));
      dbBulk.AddField(new DataField("description", DataType.String, DataField.ModifyFlags.Update, DataField.UpdateType.Overwrite, false, true, 4000));
      dbBulk.AddField(new DataField("title", DataType.String, DataField.ModifyFlags.Update, DataField.UpdateType.Overwrite, false, false, 2048));
      dbBulk.AddField(new DataField("url", DataType.String, DataField.ModifyFlags.Update, DataField.UpdateType.Overwrite, false, true, 2048));
      dbBulk.AddField(new DataField("isdown_url", DataType.String, DataField.ModifyFlags.Update, DataField.UpdateType.Overwrite, false, true, 2048));
      dbBulk.AddField(new DataField("service_status_url", DataType.String, DataField.ModifyFlags.Update, DataField.UpdateType.Overwrite, false, true, 2048));
      dbBulk.AddField(new DataField("status_type_id", DataType.Byte, DataField.ModifyFlags.Keep, DataField.UpdateType.None, false, false, 0, false, "0", -1));
      dbBulk.AddField(new DataField("change_date", DataType.SmallDateTime, DataField.ModifyFlags.Update, DataField.UpdateType.Overwrite, false, false, 0, false, "GETUTCDATE()", -1));

      // Turns on failover of inserts to updates, skips the select check, and lets a run that
      // modifies no rows finish without an exception.
      dbBulk.DoFailoverInsertsToUpdates = true;
      dbBulk.SkipSelectCheck = true;
      dbBulk.ThrowExceptionIfNoRecordsModified = false;
    }

    #endregion
  }

  #endregion
}
