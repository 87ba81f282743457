/*
 * Describes how ServiceIsDownIncidentData records are bulk-loaded into the database. FilePrefix
 * names both the file and the target table, the output goes to the main bulk directory, and rows
 * are inserted or updated. Prepare registers the columns. incident_id is the merge key; most
 * incident columns are replaced on update; status_type_id is set only on insert with a default of
 * 0; change_date defaults to the server's UTC time. The closing flags turn failed inserts into
 * updates, skip the select check and accept a load that modifies no rows.
 */
using System.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Data;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using IDataContract = MivoRia.Common.Core.IO.DataContract.IDataContract;



namespace MivoRia.Hawk.Common.BackEndDataObjects.DbBulk;


public class ServiceIsDownIncidentFile : BinaryDbBulkFile<ServiceIsDownIncidentData>
{


    #region File Name Prefix

    public const string FilePrefix = "service_isdown_incident";

    #endregion



    #region Properties

    protected override string       DirectoryOutput => DbBulkUtility.DbBulkDirectoryMain;
    public override MivoRia.Common.Data.DbBulk.OperationType  Operation => MivoRia.Common.Data.DbBulk.OperationType.InsertOrUpdate;
    /// <summary>
    /// The table name is the same string as the file prefix, so renaming FilePrefix also retargets
    /// the table.
    /// </summary>
    public override string TableName => FilePrefix;

    #endregion



    #region Constructor(s)

    /// <summary>
    /// Chains to the named constructor with a null Name.
    /// </summary>
    public ServiceIsDownIncidentFile() : this(null) { }
    public ServiceIsDownIncidentFile(string name)
    {
        Name = name;
    }

    #endregion



    protected override void Prepare(MivoRia.Common.Data.DbBulk dbBulk)
    {
        // version is registered before the incident columns.
        dbBulk.AddField(new DataField("version", DataType.Int,    DataField.ModifyFlags.Null,      DataField.UpdateType.Insert));

        // Primary_keys: These values will be used to determine the uniqueness of the record when merging.

        // Modifiable Values: These are the values that we want to update.



        const int width_ComponentsAffected = 4000;
        // Widths of the NVarChar columns: 4000 for components_affected and description, 2048 for
        // the rest.
        const int width_ServiceName        = 2048;
        const int width_Description        = 4000;
        const int width_Title              = 2048;
        const int width_Url                = 2048;
        const int width_IsDownUrl          = 2048;
        const int width_ServiceStatusUrl   = 2048;

        // The incident columns follow the same order in which ServiceIsDownIncidentData.Write
        // emits the fields, which makes it easy to check one against the other when a field is
        // added. incident_id alone identifies the row when merging and is never overwritten on
        // update.
        dbBulk.AddField(new DataField("incident_id",         DataType.BigInt,   DataField.ModifyFlags.Primary, DataField.UpdateType.Ignore,  primaryMergeKey: true));
        dbBulk.AddField(new DataField("incident_type_id",    DataType.Int,      DataField.ModifyFlags.Update,  DataField.UpdateType.Replace));
        dbBulk.AddField(new DataField("components_affected", DataType.NVarChar, DataField.ModifyFlags.Update,  DataField.UpdateType.Replace, false, true,  width_ComponentsAffected));
        dbBulk.AddField(new DataField("created_at",          DataType.DateTime, DataField.ModifyFlags.Update,  DataField.UpdateType.Replace));
        // Only resolved_at allows null, matching the record's conversion of the MinValue sentinel
        // back to a null ResolvedAt.
        dbBulk.AddField(new DataField("resolved_at",         DataType.DateTime, DataField.ModifyFlags.Update,  DataField.UpdateType.Replace, allowNull: true));
        dbBulk.AddField(new DataField("updated_at",          DataType.DateTime, DataField.ModifyFlags.Update,  DataField.UpdateType.Replace));
        dbBulk.AddField(new DataField("service_name",        DataType.NVarChar, DataField.ModifyFlags.Update,  DataField.UpdateType.Replace, false, false, width_ServiceName));
        dbBulk.AddField(new DataField("incident_status_id",  DataType.Int,      DataField.ModifyFlags.Update,  DataField.UpdateType.Replace));
        dbBulk.AddField(new DataField("user_generated",      DataType.Bool,     DataField.ModifyFlags.Update,  DataField.UpdateType.Replace));
        dbBulk.AddField(new DataField("resolved",            DataType.Bool,     DataField.ModifyFlags.Update,  DataField.UpdateType.Replace));
        dbBulk.AddField(new DataField("description",         DataType.NVarChar, DataField.ModifyFlags.Update,  DataField.UpdateType.Replace, false, true,  width_Description));
        dbBulk.AddField(new DataField("title",               DataType.NVarChar, DataField.ModifyFlags.Update,  DataField.UpdateType.Replace, false, false, width_Title));
        dbBulk.AddField(new DataField("url",                 DataType.NVarChar, DataField.ModifyFlags.Update,  DataField.UpdateType.Replace, false, true,  width_Url));
        dbBulk.AddField(new DataField("isdown_url",          DataType.NVarChar, DataField.ModifyFlags.Update,  DataField.UpdateType.Replace, false, true,  width_IsDownUrl));
        dbBulk.AddField(new DataField("service_status_url",  DataType.NVarChar, DataField.ModifyFlags.Update,  DataField.UpdateType.Replace, false, true,  width_ServiceStatusUrl));

        // Written only when a row is inserted, with 0 as its default, so updates never reset the
        // status type.
        dbBulk.AddField(new DataField("status_type_id",      DataType.Int,      DataField.ModifyFlags.Insert,  DataField.UpdateType.Insert,  defaultValue: "0"));
        // Replaced on update, with GETUTCDATE() as its default.
        dbBulk.AddField(new DataField("change_date",         DataType.DateTime, DataField.ModifyFlags.Update,  DataField.UpdateType.Replace, defaultValue: "GETUTCDATE()"));


        // An insert that fails is retried as an update, so incidents already in the table are
        // refreshed rather than rejected.
        dbBulk.DoFailoverInsertsToUpdates          = true;
        dbBulk.SkipSelectCheck = true;
        // A batch that changes no rows is accepted instead of raising an exception.
        dbBulk.ThrowExceptionIfNoRecordsModified = false;
    }
}
