/*
 * Describes the machine table for the generic binary bulk file. It sets the output directory, the
 * table name, a file suffix tied to the current machine job and a merge operation. Prepare
 * declares the columns in the same order that MachineData.Write emits its fields. It then adds
 * change_date, which no record carries and which is given GETUTCDATE() as its default expression.
 * Callers pass FeederMachine objects to WriteData, which wraps each one in a MachineData and hands
 * it to the base class writer.
 */
using System;
using MivoRia.Common.Data;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DbBulk
{
  public class MachineFile : BinaryDbBulkFile<MachineData>
  {
    private const string FilePrefix = "machine";

    /// <summary>
    /// The parameterless constructor chains to the named one with a null name.
    /// </summary>
    public MachineFile()
      : this(null)
    {
    }

    public MachineFile(string name)
    {
      Name = name;
    }

    protected override string DirectoryOutput
    {
      get { return DbBulkUtility.DbBulkDirectoryMain; }
    }

    public override MivoRia.Common.Data.DbBulk.OperationType Operation
    {
      get { return MivoRia.Common.Data.DbBulk.OperationType.MergeAnyNew; }
    }

    public override string Suffix
    {
      // Ties the file to the running machine job, so MachineId 7 gives "_m7". Files from different
      // machines therefore do not share a suffix.
      get { return string.Format("_m{0}", MachineJobUtility.MachineId); }
    }

    /// <summary>
    /// The same "machine" constant serves as both the file prefix and the target table name.
    /// </summary>
    public override string TableName
    {
      get { return FilePrefix; }
    }

    protected override void Prepare(MivoRia.Common.Data.DbBulk dbBulk)
    {
      // Unlike every column after it, id has no modify flags and no update type. All other columns
      // use ForceUpdateIfNewIsNull with a Normal update.
      dbBulk.AddField(new DataField("id", DataType.Int, DataField.ModifyFlags.None, DataField.UpdateType.None, true, false));
      // The declared lengths are 32 for the node and IE versions, 255 for Chrome and 64 for each
      // IP address. Longer strings from the feeder would exceed these column sizes.
      dbBulk.AddField(new DataField("node_version", DataType.NVarChar, DataField.ModifyFlags.ForceUpdateIfNewIsNull, DataField.UpdateType.Normal, false, true, 32));
      dbBulk.AddField(new DataField("number_of_cores", DataType.Int, DataField.ModifyFlags.ForceUpdateIfNewIsNull, DataField.UpdateType.Normal, false, false));
      dbBulk.AddField(new DataField("memory_capacity", DataType.Int, DataField.ModifyFlags.ForceUpdateIfNewIsNull, DataField.UpdateType.Normal, false, false));
      dbBulk.AddField(new DataField("node_browser_version_chrome", DataType.NVarChar, DataField.ModifyFlags.ForceUpdateIfNewIsNull, DataField.UpdateType.Normal, false, true, 255));
      dbBulk.AddField(new DataField("node_browser_version_ie", DataType.NVarChar, DataField.ModifyFlags.ForceUpdateIfNewIsNull, DataField.UpdateType.Normal, false, true, 32));
      dbBulk.AddField(new DataField("node_ip_address_dns", DataType.NVarChar, DataField.ModifyFlags.ForceUpdateIfNewIsNull, DataField.UpdateType.Normal, false, true, 64));
      dbBulk.AddField(new DataField("node_ip_address_external", DataType.NVarChar, DataField.ModifyFlags.ForceUpdateIfNewIsNull, DataField.UpdateType.Normal, false, true, 64));
      dbBulk.AddField(new DataField("node_ip_address_internal", DataType.NVarChar, DataField.ModifyFlags.ForceUpdateIfNewIsNull, DataField.UpdateType.Normal, false, true, 64));
      dbBulk.AddField(new DataField("node_ip_address_proxy", DataType.NVarChar, DataField.ModifyFlags.ForceUpdateIfNewIsNull, DataField.UpdateType.Normal, false, true, 64));
      dbBulk.AddField(new DataField("node_last_feedback_change_time", DataType.DateTime, DataField.ModifyFlags.ForceUpdateIfNewIsNull, DataField.UpdateType.Normal, false, true));
      dbBulk.AddField(new DataField("synthetic_location_edition_id", DataType.TinyInt, DataField.ModifyFlags.ForceUpdateIfNewIsNull, DataField.UpdateType.Normal, false, true));
      // change_date has no matching field in MachineData.Write. Its value comes from the
      // GETUTCDATE() expression given here.
      dbBulk.AddField(new DataField("change_date", DataType.DateTime, DataField.ModifyFlags.ForceUpdateIfNewIsNull, DataField.UpdateType.Normal, false, false, 0, false, "GETUTCDATE()", -1));
      // This setting keeps a merge that changes no rows from raising an exception, for example
      // when every machine in the file is already present.
      dbBulk.ThrowExceptionIfNoRecordsModified = false;
    }

    /// <summary>
    /// Pairs each feeder machine with the caller's change time and writes the resulting record
    /// through the base class.
    /// </summary>
    public void WriteData(FeederMachine machine, DateTime lastChangeDateUtc)
    {
      WriteData(new MachineData(machine, lastChangeDateUtc));
    }
  }
}
