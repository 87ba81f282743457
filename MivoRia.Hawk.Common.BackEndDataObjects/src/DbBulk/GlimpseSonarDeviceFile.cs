/*
 * Describes how GlimpseSonarDeviceData records are bulk-written to the glimpse_sonar_device table:
 * as an insert operation, with a per-machine file suffix, to the main bulk directory. Prepare
 * registers the columns in the same order in which the record's binary Write emits its fields. It
 * also adds a change_date column, filled by a database expression, which the record does not
 * carry.
 */
using MivoRia.Common.Data;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DbBulk
{
    public class GlimpseSonarDeviceFile : BinaryDbBulkFile<GlimpseSonarDeviceData>
    {
        public const string FilePrefix = "glimpse_sonar_device";

        public override MivoRia.Common.Data.DbBulk.OperationType Operation { get { return MivoRia.Common.Data.DbBulk.OperationType.Insert; } }

        /// <summary>
        /// For machine id 3 the suffix is "_m3".
        /// </summary>
        public override string Suffix { get { return string.Format("_m{0}", MachineJobUtility.MachineId); } }

        public override string TableName { get { return FilePrefix; } }

        protected override string DirectoryOutput { get { return DbBulkUtility.DbBulkDirectoryMain; } }

        /// <summary>
        /// Chains to the named constructor with a null name.
        /// </summary>
        public GlimpseSonarDeviceFile()
            : this(null)
        {
        }

        public GlimpseSonarDeviceFile(string name)
        {
            Name = name;
        }

        protected override void Prepare(MivoRia.Common.Data.DbBulk dbBulk)
        {
            // The three key columns are the same three values that make up SonarDeviceKey on the
            // record.
            dbBulk.AddField(new DataField("division_id", DataType.Int32, DataField.ModifyFlags.KeyField, DataField.UpdateType.Ignore, true));
            dbBulk.AddField(new DataField("user_id", DataType.Long, DataField.ModifyFlags.KeyField, DataField.UpdateType.Ignore, true));
            dbBulk.AddField(new DataField("glimpse_sonar_group_id", DataType.Int32, DataField.ModifyFlags.KeyField, DataField.UpdateType.Ignore, true));
            dbBulk.AddField(new DataField("device_name", DataType.String, DataField.ModifyFlags.ValueField, DataField.UpdateType.Replace, false,false,64));
            dbBulk.AddField(new DataField("last_activity_date", DataType.Date, DataField.ModifyFlags.ValueField, DataField.UpdateType.Replace));
            // change_date has no field in the record. It is given the SQL Server expression
            // GETUTCDATE(), which yields the current UTC time.
            dbBulk.AddField(new DataField("change_date", DataType.Date,DataField.ModifyFlags.ValueField, DataField.UpdateType.Replace, false, false, 0, false, "GETUTCDATE()"));
            dbBulk.AddField(new DataField("is_uninstalled", DataType.Bool, DataField.ModifyFlags.ValueField, DataField.UpdateType.Replace, false,false));
            dbBulk.AddField(new DataField("device_flags", DataType.Int32, DataField.ModifyFlags.ValueField, DataField.UpdateType.Replace));
            dbBulk.DoFailoverInsertsToUpdates = true;
            dbBulk.SkipSelectCheck = false;
            dbBulk.ThrowExceptionIfNoRecordsModified = false;
        }
    }
}
