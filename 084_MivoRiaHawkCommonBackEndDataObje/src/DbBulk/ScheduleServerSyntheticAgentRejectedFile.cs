/*
 * Collects rejected-agent records in memory, keeping one per machine name, and writes them as a
 * bulk update file for the synthetic_agent_rejected table. AggregateData caches a copy of the
 * first record seen for each MachineName. OpenWriteInitialize empties the cache before the base
 * opens the file. CloseWrite writes the cached records through WriteData, but only while IsOK
 * holds, then clears the cache and lets the base close the file. Prepare declares the database
 * columns, with machine_name as the update key.
 */
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Data;
using MivoRia.Common.Data.Database;
using MivoRia.Common.Data.DbBulk;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DbBulk
{
   public class ScheduleServerSyntheticAgentRejectedFile : BinaryDbBulkFile<ScheduleServerSyntheticAgentRejectedData>
   {
      private const string FilePrefix = "synthetic_agent_rejected";
      /// <summary>
      /// Initial size of the cache dictionary. More machines than this simply make the dictionary
      /// grow.
      /// </summary>
      private const int CapacityCache = 10001;

      /// <summary>
      /// Created lazily by AggregateData, so it stays null until the first record arrives.
      /// </summary>
      private Dictionary<string, ScheduleServerSyntheticAgentRejectedData> _dictionaryCache;

      protected override string DirectoryOutput { get { return DbBulkUtility.DbBulkDirectoryMain; } }
      public override OperationType Operation { get { return OperationType.Update; } }
      /// <summary>
      /// Adds the machine id to file names, for example "_m3" when MachineId is 3.
      /// </summary>
      public override string Suffix { get { return $"_m{MachineJobUtility.MachineId}"; } }
      public override string TableName { get { return FilePrefix; } }

      public ScheduleServerSyntheticAgentRejectedFile(string name)
      {
         Name = name;
      }

      public ScheduleServerSyntheticAgentRejectedFile()
      : this(null)
      {

      }

      /// <summary>
      /// Only machine_name is marked WhereInKey, so updates match rows by machine name. The
      /// change_date field is given the SQL expression GETUTCDATE(), and no create_date column is
      /// declared.
      /// </summary>
      protected override void Prepare(global::MivoRia.Common.Data.DbBulk dbBulk)
      {
         dbBulk.AddField(new DataField("machine_name", DataType.Char, DataField.ModifyFlags.AddAndEditContain, DataField.UpdateType.WhereInKey, true, false, 64));
         dbBulk.AddField(new DataField("mac_address", DataType.Char, DataField.ModifyFlags.Default, DataField.UpdateType.WhereInNonKey, false, true, 12));
         dbBulk.AddField(new DataField("status_type_id", DataType.Byte, DataField.ModifyFlags.Default, DataField.UpdateType.WhereInNonKey, false, false));
         dbBulk.AddField(new DataField("ip_address_external", DataType.Char, DataField.ModifyFlags.Default, DataField.UpdateType.WhereInNonKey, false, false, 64));
         dbBulk.AddField(new DataField("ip_address_internal", DataType.Char, DataField.ModifyFlags.Default, DataField.UpdateType.WhereInNonKey, false, true, 64));
         dbBulk.AddField(new DataField("number_of_cores", DataType.Int, DataField.ModifyFlags.Default, DataField.UpdateType.WhereInNonKey, false, false));
         dbBulk.AddField(new DataField("memory_capacity", DataType.Int, DataField.ModifyFlags.Default, DataField.UpdateType.WhereInNonKey, false, false));
         dbBulk.AddField(new DataField("os_name", DataType.Char, DataField.ModifyFlags.Default, DataField.UpdateType.WhereInNonKey, false, true, 64));
         dbBulk.AddField(new DataField("client_id", DataType.Int, DataField.ModifyFlags.Default, DataField.UpdateType.WhereInNonKey, false, true));
         dbBulk.AddField(new DataField("license_key", DataType.Char, DataField.ModifyFlags.Default, DataField.UpdateType.WhereInNonKey, false, true, 64));
         dbBulk.AddField(new DataField("change_date", DataType.DateTime, DataField.ModifyFlags.Default, DataField.UpdateType.WhereInNonKey, false, false, 0, false, "GETUTCDATE()", -1));
         dbBulk.DoFailoverInsertsToUpdates = true;
         dbBulk.SkipSelectCheck = false;
         dbBulk.ThrowExceptionIfNoRecordsModified = false;
      }

      protected override void OpenWriteInitialize()
      {
         // Clears any leftovers from an earlier write so records are not carried into the new
         // file.
         _dictionaryCache?.Clear();
         base.OpenWriteInitialize();
      }

      protected override void CloseWrite()
      {
         // The null-conditional guard covers the case where AggregateData was never called.
         if (0 < (_dictionaryCache?.Count ?? 0))
         {
            // When the file is not OK, the cached records are discarded without being written, but
            // the cache is still cleared.
            if (IsOK)
            {
               foreach (var data in _dictionaryCache.Values)
               {
                  WriteData(data);
               }
            }
            _dictionaryCache.Clear();
         }

         base.CloseWrite();
      }

      public void AggregateData(ScheduleServerSyntheticAgentRejectedData data)
      {
         if (_dictionaryCache == null)
            _dictionaryCache = new Dictionary<string, ScheduleServerSyntheticAgentRejectedData>(CapacityCache);

         var key = data.MachineName;
         // The first record per machine wins, and later ones with the same MachineName are ignored
         // rather than merged. A null MachineName makes ContainsKey throw ArgumentNullException.
         if (!_dictionaryCache.ContainsKey(key))
            _dictionaryCache[key] = new ScheduleServerSyntheticAgentRejectedData(data);
      }
   }
}
