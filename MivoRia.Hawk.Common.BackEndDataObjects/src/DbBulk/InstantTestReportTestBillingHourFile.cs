/*
 * Describes how InstantTestReportTestBillingHourData records are bulk-written into the
 * report_test_billing_hour table as inserts. Prepare registers the columns in the order the
 * record's Write emits its fields. It then adds is_instant_test, which the record does not carry
 * and which gets the constant expression 1. The file suffix includes the machine id and an
 * instant-tests tag.
 */
using MivoRia.Common.Data;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DbBulk
{
    public class InstantTestReportTestBillingHourFile : BinaryDbBulkFile<InstantTestReportTestBillingHourData>
    {
        const string FilePrefix = "report_test_billing_hour";

        public override MivoRia.Common.Data.DbBulk.OperationType Operation { get { return MivoRia.Common.Data.DbBulk.OperationType.Insert; } }

        /// <summary>
        /// For machine id 3 the suffix is "_m3_instant_tests".
        /// </summary>
        public override string Suffix { get { return string.Format("_m{0}_instant_tests", MachineJobUtility.MachineId); } }

        public override string TableName { get { return FilePrefix; } }

        /// <summary>
        /// Chains to the named constructor with a null name.
        /// </summary>
        public InstantTestReportTestBillingHourFile()
            : this(null)
        {
        }

        public InstantTestReportTestBillingHourFile(string name)
        {
            Name = name;
        }

        protected override void Prepare(MivoRia.Common.Data.DbBulk dbBulk)
        {
            // Every written field before unique_nodes_ran is a key column; the fields after it are
            // value columns, replaced on update.
            dbBulk.AddField(new DataField("report_interval", DataType.Date, DataField.ModifyFlags.KeyField , DataField.UpdateType.Ignore, true));
            dbBulk.AddField(new DataField("object_type_id", DataType.Byte, DataField.ModifyFlags.KeyField, DataField.UpdateType.Ignore, false, true));
            dbBulk.AddField(new DataField("object_id", DataType.Long, DataField.ModifyFlags.KeyField, DataField.UpdateType.Ignore, false, true));
            dbBulk.AddField(new DataField("division_id", DataType.Int32, DataField.ModifyFlags.KeyField, DataField.UpdateType.Ignore, false, true));
            dbBulk.AddField(new DataField("test_id", DataType.Long, DataField.ModifyFlags.KeyField, DataField.UpdateType.Ignore, true));
            dbBulk.AddField(new DataField("monitor_type_id", DataType.Byte, DataField.ModifyFlags.KeyField, DataField.UpdateType.Ignore, true));
            dbBulk.AddField(new DataField("synthetic_network_type_id", DataType.Byte, DataField.ModifyFlags.KeyField, DataField.UpdateType.Ignore, true));
            dbBulk.AddField(new DataField("unique_nodes_ran", DataType.Short, DataField.ModifyFlags.ValueField, DataField.UpdateType.Replace, false, false));
            // Counts are value fields that are replaced on update, so a later record with different
            // counts updates the existing row.
            dbBulk.AddField(new DataField("count_test_runs", DataType.Int32, DataField.ModifyFlags.ValueField, DataField.UpdateType.Replace, false, true));
            dbBulk.AddField(new DataField("count_test_steps", DataType.Int32, DataField.ModifyFlags.ValueField, DataField.UpdateType.Replace, false, true));
            // is_instant_test is registered as a key column, next to the ids and the interval. Its
            // value comes from the expression "1" rather than from the record.
            dbBulk.AddField(new DataField("is_instant_test", DataType.Bool, DataField.ModifyFlags.KeyField, DataField.UpdateType.Ignore, true, false, 0, false, "1"));
            dbBulk.DoFailoverInsertsToUpdates = true;
            // SkipSelectCheck is true here, whereas GlimpseSonarDeviceFile sets it to false.
            dbBulk.SkipSelectCheck = true;
            dbBulk.ThrowExceptionIfNoRecordsModified = false;
        }
    }
}
