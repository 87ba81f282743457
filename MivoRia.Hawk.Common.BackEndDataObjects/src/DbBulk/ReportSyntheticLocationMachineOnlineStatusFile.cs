/*
 * Sets up the bulk insert of ReportSyntheticLocationMachineOnlineStatusData records into the
 * report_synthetic_location_machine_online_status table, declaring its columns, which of them form
 * the key and the settings the bulk load runs with.
 */
using MivoRia.Common.Data;
using static MivoRia.Common.Data.DbBulk;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DbBulk
{
    public class ReportSyntheticLocationMachineOnlineStatusFile : BinaryDbBulkFile<ReportSyntheticLocationMachineOnlineStatusData>
    {
        #region private

        private const string FilePrefix = "report_synthetic_location_machine_online_status";

        #endregion

        #region Constructors

        public ReportSyntheticLocationMachineOnlineStatusFile() : this(null) { }

        /// <summary>
        /// The name is stored as given, including the null passed by the parameterless constructor.
        /// </summary>
        public ReportSyntheticLocationMachineOnlineStatusFile(string name)
        {
            Name = name;
        }

        #endregion

        #region Overrides of IFile

        public override OperationType Operation => OperationType.Insert;

        public override string TableName => FilePrefix;

        #endregion

        protected override void Prepare(MivoRia.Common.Data.DbBulk dbBulk)
        {
            // Columns are listed in the same order in which the data class writes its fields;
            // report interval, location id and machine name are the key columns, and the machine
            // name is limited to 64 characters.
            dbBulk.AddField(new DataField("report_interval", DataType.DateTime, DataField.ModifyFlags.IsKey, DataField.UpdateType.Normal, true));
            dbBulk.AddField(new DataField("synthetic_location_id", DataType.Int, DataField.ModifyFlags.IsKey, DataField.UpdateType.Normal, true));
            dbBulk.AddField(new DataField("synthetic_machine_name", DataType.VarChar, DataField.ModifyFlags.IsKey, DataField.UpdateType.Normal, true, false, 64));
            dbBulk.AddField(new DataField("is_indeterminate", DataType.Bool, DataField.ModifyFlags.IsOptional | DataField.ModifyFlags.IsSelect, DataField.UpdateType.Standard, false));
            dbBulk.AddField(new DataField("is_offline", DataType.Bool, DataField.ModifyFlags.IsOptional | DataField.ModifyFlags.IsSelect, DataField.UpdateType.Standard, false));
            dbBulk.AddField(new DataField("last_contact_time", DataType.DateTime, DataField.ModifyFlags.IsOptional | DataField.ModifyFlags.IsSelect, DataField.UpdateType.Standard, false, true));

            // The same three settings appear in the slippage file's Prepare; changing them here
            // alters the load behaviour of this table only.
            dbBulk.DoFailoverInsertsToUpdates = true;
            dbBulk.SkipSelectCheck = true;
            dbBulk.ThrowExceptionIfNoRecordsModified = false;
        }
    }
}
