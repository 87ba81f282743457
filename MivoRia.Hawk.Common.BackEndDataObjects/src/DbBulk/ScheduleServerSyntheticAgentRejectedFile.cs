/*
 * Collects rejected synthetic-agent records in memory, keeping the first one seen per machine
 * name. It writes them to a binary bulk file set up as a bulk insert into the
 * synthetic_agent_rejected table. AggregateData fills the cache, and CloseWrite flushes it through
 * WriteData before the base class closes the file. OpenWriteInitialize empties the cache so each
 * write session starts fresh. Prepare declares the columns and bulk options, and the suffix adds
 * the machine id.
 */
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Data;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DbBulk
{
    public class ScheduleServerSyntheticAgentRejectedFile : BinaryDbBulkFile<ScheduleServerSyntheticAgentRejectedData>
    {
        private const string FilePrefix = "synthetic_agent_rejected";
        /// <summary>
        /// Initial capacity only; the cache can grow beyond it.
        /// </summary>
        private const int CapacityCache = 10_001;

        /// <summary>
        /// Stays null until the first AggregateData call, which is why the other methods use
        /// null-conditional access.
        /// </summary>
        private Dictionary<string, ScheduleServerSyntheticAgentRejectedData> _dictionaryCache;


        protected override string DirectoryOutput => DbBulkUtility.DbBulkDirectoryMain;

        public override MivoRia.Common.Data.DbBulk.OperationType Operation => MivoRia.Common.Data.DbBulk.OperationType.DbBulkInsert;

        public override string Suffix => $"_m{MachineJobUtility.MachineId}";

        public override string TableName => FilePrefix;


        public ScheduleServerSyntheticAgentRejectedFile() : this(null)
        {
        }

        public ScheduleServerSyntheticAgentRejectedFile(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The first ten columns follow the field order of the data class's binary Write.
        /// change_date is not in that record and is declared with the GETUTCDATE() expression.
        /// </summary>
        protected override void Prepare(MivoRia.Common.Data.DbBulk dbBulk)
        {
            dbBulk.AddField(new DataField("machine_name", DataType.StringVarChar, DataField.ModifyFlags.NotNull, DataField.UpdateType.Set, true, false, maxLength: 64));
            dbBulk.AddField(new DataField("mac_address", DataType.StringVarChar, DataField.ModifyFlags.NotNull | DataField.ModifyFlags.PrimaryKey, DataField.UpdateType.Where, false, true, maxLength: 12));
            dbBulk.AddField(new DataField("status_type_id", DataType.Byte, DataField.ModifyFlags.NotNull | DataField.ModifyFlags.PrimaryKey, DataField.UpdateType.Where, false, false));
            dbBulk.AddField(new DataField("ip_address_external", DataType.StringVarChar, DataField.ModifyFlags.NotNull | DataField.ModifyFlags.PrimaryKey, DataField.UpdateType.Where, false, false, maxLength: 64));
            dbBulk.AddField(new DataField("ip_address_internal", DataType.StringVarChar, DataField.ModifyFlags.NotNull | DataField.ModifyFlags.PrimaryKey, DataField.UpdateType.Where, false, true, maxLength: 64));
            dbBulk.AddField(new DataField("number_of_cores", DataType.Int, DataField.ModifyFlags.NotNull | DataField.ModifyFlags.PrimaryKey, DataField.UpdateType.Where, false, false));
            dbBulk.AddField(new DataField("memory_capacity", DataType.Int, DataField.ModifyFlags.NotNull | DataField.ModifyFlags.PrimaryKey, DataField.UpdateType.Where, false, false));
            dbBulk.AddField(new DataField("os_name", DataType.StringVarChar, DataField.ModifyFlags.NotNull | DataField.ModifyFlags.PrimaryKey, DataField.UpdateType.Where, false, true, maxLength: 64));
            dbBulk.AddField(new DataField("client_id", DataType.Int, DataField.ModifyFlags.NotNull | DataField.ModifyFlags.PrimaryKey, DataField.UpdateType.Where, false, true));
            dbBulk.AddField(new DataField("license_key", DataType.StringVarChar, DataField.ModifyFlags.NotNull | DataField.ModifyFlags.PrimaryKey, DataField.UpdateType.Where, false, true, maxLength: 64));
            dbBulk.AddField(new DataField("change_date", DataType.Date, DataField.ModifyFlags.NotNull | DataField.ModifyFlags.PrimaryKey, DataField.UpdateType.Where, false, false, 0, false, "GETUTCDATE()", -1));
            dbBulk.DoFailoverInsertsToUpdates = true;
            dbBulk.SkipSelectCheck = false;
            dbBulk.ThrowExceptionIfNoRecordsModified = false;
        }

        protected override void OpenWriteInitialize()
        {
            // Drops anything aggregated before the file was opened for writing.
            _dictionaryCache?.Clear();
            base.OpenWriteInitialize();
        }

        protected override void CloseWrite()
        {
            // Records are written only when IsOK holds, but the cache is cleared either way. A
            // failed session therefore drops its aggregated records instead of carrying them into
            // the next one.
            if (0 < _dictionaryCache?.Count)
            {
                if (IsOK)
                    foreach (var data in _dictionaryCache.Values)
                        WriteData(data);
                _dictionaryCache.Clear();
            }
            // The base close runs last, so the cached records are written before the file closes.
            base.CloseWrite();
        }

        /// <summary>
        /// Keeps the first record for each MachineName and ignores later ones with the same name.
        /// Storing a copy keeps the cached record unchanged when the caller modifies or reuses its
        /// object. A null MachineName throws, since Dictionary rejects null keys.
        /// </summary>
        public void AggregateData(ScheduleServerSyntheticAgentRejectedData data)
        {
            if (_dictionaryCache is null)
                _dictionaryCache = new Dictionary<string, ScheduleServerSyntheticAgentRejectedData>(CapacityCache);
            var key = data.MachineName;
            if (!_dictionaryCache.ContainsKey(key))
                _dictionaryCache[key] = new ScheduleServerSyntheticAgentRejectedData(data);
        }
    }
}
