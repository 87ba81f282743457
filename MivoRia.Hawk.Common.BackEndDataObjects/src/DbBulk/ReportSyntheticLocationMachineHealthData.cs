/*
 * Carries one health sample of a synthetic machine (CPU, memory, drive C and optional drive D
 * usage at a report time) as a row that can be written to and read back from a binary bulk file,
 * compared, and filled with random values. It also holds the bulk file type that maps those rows
 * as inserts into the report_synthetic_location_machine_health table. WriteData on the file builds
 * one row per health entry of a machine info through the converting constructor and passes each to
 * the single-row WriteData. Write and Read must keep the same field order, and both store a
 * missing machine id or a missing drive D as zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DbBulk
{
    /// <summary>
    /// Adds binary serialization, value equality and randomization to the table entity, whose
    /// properties it reads and writes.
    /// </summary>
    public class ReportSyntheticLocationMachineHealthData : ReportSyntheticLocationMachineHealth, IBinaryReaderWriter, IEquatable<ReportSyntheticLocationMachineHealthData>, IRandomize
    {
        /// <summary>
        /// Each public key string equals the name given to the matching static parameter declared
        /// below.
        /// </summary>
        public const string RandomizeHasDriveDKey = "ReportSyntheticLocationMachineHealthData.HasDriveD";

        public const string RandomizeHasSyntheticMachineIdKey = "ReportSyntheticLocationMachineHealthData.HasSyntheticMachineId";

        public const string RandomizeReportIntervalKey = "ReportSyntheticLocationMachineHealthData.ReportInterval";

        public const string RandomizeSyntheticLocationIdKey = "ReportSyntheticLocationMachineHealthData.SyntheticLocationId";

        public const string RandomizeSyntheticMachineIdKey = "ReportSyntheticLocationMachineHealthData.SyntheticMachineId";

        public const string RandomizeSyntheticMachineNameKey = "ReportSyntheticLocationMachineHealthData.SyntheticMachineName";

        public const string RandomizeUsageCpuKey = "ReportSyntheticLocationMachineHealthData.UsageCpu";

        public const string RandomizeUsageDriveCKey = "ReportSyntheticLocationMachineHealthData.UsageDriveC";

        public const string RandomizeUsageDriveDKey = "ReportSyntheticLocationMachineHealthData.UsageDriveD";

        public const string RandomizeUsageMemoryKey = "ReportSyntheticLocationMachineHealthData.UsageMemory";

        private const string ClassName = "ReportSyntheticLocationMachineHealthData";

        /// <summary>
        /// Location and machine ids are bounded by 1 and 100, and CPU, memory and drive C by 0 and
        /// 100. Drive D's lower bound is 1, which keeps a randomized drive D away from the zero
        /// that Read turns into null.
        /// </summary>
        private static readonly RandomizeParameter RandomizeReportInterval = new RandomizeParameter("ReportSyntheticLocationMachineHealthData.ReportInterval", 1L, 100L);

        private static readonly RandomizeParameter RandomizeHasDriveD = new BooleanRandomizeParameter("ReportSyntheticLocationMachineHealthData.HasDriveD");

        private static readonly RandomizeParameter RandomizeHasSyntheticMachineId = new BooleanRandomizeParameter("ReportSyntheticLocationMachineHealthData.HasSyntheticMachineId");

        private static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter("ReportSyntheticLocationMachineHealthData.SyntheticLocationId", 1L, 100L);

        private static readonly RandomizeParameter RandomizeSyntheticMachineId = new RandomizeParameter("ReportSyntheticLocationMachineHealthData.SyntheticMachineId", 1L, 100L);

        /// <summary>
        /// Machine names are English strings in mixed case, with the bounds 8 and 16.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSyntheticMachineName = new EnglishStringRandomizeParameter("ReportSyntheticLocationMachineHealthData.SyntheticMachineName", RandomizeStringCase.UpperAndLowerCase, 8, 16);

        private static readonly RandomizeParameter RandomizeUsageCpu = new RandomizeParameter("ReportSyntheticLocationMachineHealthData.UsageCpu", 0L, 100L);

        private static readonly RandomizeParameter RandomizeUsageDriveC = new RandomizeParameter("ReportSyntheticLocationMachineHealthData.UsageDriveC", 0L, 100L);

        private static readonly RandomizeParameter RandomizeUsageDriveD = new RandomizeParameter("ReportSyntheticLocationMachineHealthData.UsageDriveD", 1L, 100L);

        private static readonly RandomizeParameter RandomizeUsageMemory = new RandomizeParameter("ReportSyntheticLocationMachineHealthData.UsageMemory", 0L, 100L);
        
        /// <summary>
        /// Leaves every property at its default for Read or Randomize to fill in.
        /// </summary>
        public ReportSyntheticLocationMachineHealthData()
        {
        }
        
        /// <summary>
        /// Converts one scheduler sample: the timestamp becomes ReportInterval, and missing CPU,
        /// memory and drive C readings become 0. Drive D keeps its null. machineId may be null when
        /// no feeder machine matched the name.
        /// </summary>
        public ReportSyntheticLocationMachineHealthData(short nodeId, int? machineId, string machineName, Scheduler.SyntheticNodeMachineHealthData healthData)
        {
            SyntheticLocationId = nodeId;
            SyntheticMachineId = machineId;
            SyntheticMachineName = machineName;
            ReportInterval = healthData.TimestampUtc;
            UsageCpu = healthData.UsageCPU.GetValueOrDefault();
            UsageMemory = healthData.UsageMemory.GetValueOrDefault();
            UsageDriveC = healthData.UsageDriveC.GetValueOrDefault();
            UsageDriveD = healthData.UsageDriveD;
        }
        
        /// <summary>
        /// Record layout that Read expects: timestamp, short location id, int machine id, name via
        /// WriteVarString1, then four floats and an end-of-record marker. A null machine id is
        /// written as 0 and a null drive D as 0f.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            BinaryFileUtility.WriteDateTime(writer, ReportInterval);
            writer.Write(SyntheticLocationId);
            writer.Write(SyntheticMachineId.GetValueOrDefault());
            BinaryFileUtility.WriteVarString1(writer, SyntheticMachineName);
            writer.Write(UsageCpu);
            writer.Write(UsageMemory);
            writer.Write(UsageDriveC);
            writer.Write(UsageDriveD.GetValueOrDefault(0f));
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public void Read(BinaryReader reader)
        {
            // ReadDateTime fills the value by ref, so it needs a starting value.
            DateTime startDate = DateTime.MinValue;
            BinaryFileUtility.ReadDateTime(reader, ref startDate);
            ReportInterval = startDate;
            SyntheticLocationId = reader.ReadInt16();
            
            // Ids of 0 or below come back as null, matching the 0 that Write stores for a missing
            // id; for example 0 gives null and 42 gives 42.
            int iTemp = reader.ReadInt32();
            if (0 < iTemp)
            {
                SyntheticMachineId = iTemp;
            }
            else
            {
                SyntheticMachineId = null;
            }
            
            string machineName = null;
            BinaryFileUtility.ReadVarString1(reader, ref machineName);
            SyntheticMachineName = machineName;
            
            UsageCpu = reader.ReadSingle();
            UsageMemory = reader.ReadSingle();
            UsageDriveC = reader.ReadSingle();
            UsageDriveD = reader.ReadSingle();

            // Zero is the stored form of a missing drive D, so both a missing value and a real 0f
            // reading come back as null.
            if (0f == UsageDriveD)
            {
                UsageDriveD = null;
            }

            // Consumes the record marker so the reader sits at the start of the next record.
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Compares the same eight fields that Write stores, with the name compared by string
        /// value.
        /// </summary>
        public bool Equals(ReportSyntheticLocationMachineHealthData other)
        {
            return ReportInterval.Equals(other.ReportInterval)
                   && SyntheticMachineId.Equals(other.SyntheticMachineId)
                   && SyntheticLocationId.Equals(other.SyntheticLocationId)
                   && string.Equals(SyntheticMachineName, other.SyntheticMachineName)
                   && UsageCpu.Equals(other.UsageCpu)
                   && UsageMemory.Equals(other.UsageMemory)
                   && UsageDriveC.Equals(other.UsageDriveC)
                   && ObjectUtility.Equals<float>(UsageDriveD, other.UsageDriveD);
        }

        /// <summary>
        /// Each field draws from the parameters dictionary using its matching static parameter. The
        /// two boolean draws decide whether machine id and drive D get a value or are set to null.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            ReportInterval = RandomizeUtility.RandomDateTime(parameters, ReportSyntheticLocationMachineHealthData.RandomizeReportInterval);
            
            SyntheticLocationId = RandomizeUtility.RandomShort(parameters, ReportSyntheticLocationMachineHealthData.RandomizeSyntheticLocationId);
            
            if (RandomizeUtility.RandomBoolean(parameters, ReportSyntheticLocationMachineHealthData.RandomizeHasSyntheticMachineId))
            {
                SyntheticMachineId = RandomizeUtility.RandomInt(parameters, ReportSyntheticLocationMachineHealthData.RandomizeSyntheticMachineId);
            }
            else
            {
                SyntheticMachineId = null;
            }

            SyntheticMachineName = RandomizeUtility.RandomString(parameters, ReportSyntheticLocationMachineHealthData.RandomizeSyntheticMachineName);
            
            // CPU draws a byte, while memory and drive C draw ints, and each is stored in its
            // usage property.
            UsageCpu = RandomizeUtility.RandomByte(parameters, ReportSyntheticLocationMachineHealthData.RandomizeUsageCpu);
            
            UsageMemory = RandomizeUtility.RandomInt(parameters, ReportSyntheticLocationMachineHealthData.RandomizeUsageMemory);
            
            UsageDriveC = RandomizeUtility.RandomInt(parameters, ReportSyntheticLocationMachineHealthData.RandomizeUsageDriveC);
            
            if (RandomizeUtility.RandomBoolean(parameters, ReportSyntheticLocationMachineHealthData.RandomizeHasDriveD))
            {
                UsageDriveD = RandomizeUtility.RandomInt(parameters, ReportSyntheticLocationMachineHealthData.RandomizeUsageDriveD);
            }
            else
            {
                UsageDriveD = null;
            }
        }
    }
    
    /// <summary>
    /// Bulk file of these rows, applied as inserts into the table named by FilePrefix.
    /// </summary>
    public class ReportSyntheticLocationMachineHealthFile : BinaryDbBulkFile<ReportSyntheticLocationMachineHealthData>
    {
        private const string FilePrefix = "report_synthetic_location_machine_health";
        
        /// <summary>
        /// Rows are applied as inserts of new rows.
        /// </summary>
        public override MivoRia.Common.Data.DbBulk.OperationType Operation => MivoRia.Common.Data.DbBulk.OperationType.Insert;

        /// <summary>
        /// Built from the local feeder machine id; for example, id 7 gives _m7.
        /// </summary>
        public override string Suffix => $"_m{Feeder.MachineJobUtility.MachineId}";

        public override string TableName => FilePrefix;
        
        /// <summary>
        /// Chains to the named constructor with a null name.
        /// </summary>
        public ReportSyntheticLocationMachineHealthFile()
            : this(null)
        {
        }

        public ReportSyntheticLocationMachineHealthFile(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Registers the columns in the order Write emits them. The four identity columns are
        /// unmodifiable and not updateable, and the four usage columns are required Single fields
        /// with BitwiseOR as their update type. The name column carries an extra 64 argument and
        /// drive D an extra true.
        /// </summary>
        protected override void Prepare(MivoRia.Common.Data.DbBulk dbBulk)
        {
            dbBulk.AddField(new MivoRia.Common.Data.DataField("report_interval", MivoRia.Common.Data.DataType.DateTime,
                        MivoRia.Common.Data.DataField.ModifyFlags.Unmodifiable, MivoRia.Common.Data.DataField.UpdateType.NotUpdateable, true));
            dbBulk.AddField(new MivoRia.Common.Data.DataField("synthetic_location_id", MivoRia.Common.Data.DataType.Int16,
                        MivoRia.Common.Data.DataField.ModifyFlags.Unmodifiable, MivoRia.Common.Data.DataField.UpdateType.NotUpdateable, true));
            dbBulk.AddField(new MivoRia.Common.Data.DataField("synthetic_machine_id", MivoRia.Common.Data.DataType.Int32,
                        MivoRia.Common.Data.DataField.ModifyFlags.Unmodifiable, MivoRia.Common.Data.DataField.UpdateType.NotUpdateable, true));
            dbBulk.AddField(new MivoRia.Common.Data.DataField("synthetic_machine_name", MivoRia.Common.Data.DataType.String,
                        MivoRia.Common.Data.DataField.ModifyFlags.Unmodifiable, MivoRia.Common.Data.DataField.UpdateType.NotUpdateable, true, false, 64));
            dbBulk.AddField(new MivoRia.Common.Data.DataField("usage_cpu", MivoRia.Common.Data.DataType.Single, MivoRia.Common.Data.DataField.ModifyFlags.Required, MivoRia.Common.Data.DataField.UpdateType.BitwiseOR, false));
            dbBulk.AddField(new MivoRia.Common.Data.DataField("usage_memory", MivoRia.Common.Data.DataType.Single, MivoRia.Common.Data.DataField.ModifyFlags.Required, MivoRia.Common.Data.DataField.UpdateType.BitwiseOR, false));
            dbBulk.AddField(new MivoRia.Common.Data.DataField("usage_drive_c", MivoRia.Common.Data.DataType.Single, MivoRia.Common.Data.DataField.ModifyFlags.Required, MivoRia.Common.Data.DataField.UpdateType.BitwiseOR, false));
            dbBulk.AddField(new MivoRia.Common.Data.DataField("usage_drive_d", MivoRia.Common.Data.DataType.Single, MivoRia.Common.Data.DataField.ModifyFlags.Required, MivoRia.Common.Data.DataField.UpdateType.BitwiseOR, false, true));
            
            // We only write one entry per minute and don't want any of the default checking and failover code
            //  to skew our numbers if something goes wrong.
            dbBulk.DoFailoverInsertsToUpdates = true;
            dbBulk.SkipSelectCheck = true;
            dbBulk.ThrowExceptionIfNoRecordsModified = false;
        }

        /// <summary>
        /// Turns every health entry of one machine into a row, and a null list writes nothing. The
        /// feeder lookup runs once per call, not once per entry, and gives null when the feeder job
        /// instance is absent or the name is not found.
        /// </summary>
        public void WriteData(Scheduler.SyntheticNodeMachineInfo info)
        {
            List<Scheduler.SyntheticNodeMachineHealthData> listOfHealthData = info.ListHealthData;
            int count = listOfHealthData?.Count ?? 0;

            short nodeId = info.NodeId;
            int? machineId = Feeder.FeederMachineJob.Instance?.FindByMachineName(info.MachineName, false)?.Id;    // May be legitimately null

            for (int i = 0; i < count; ++i)
            {
                WriteData(new ReportSyntheticLocationMachineHealthData(nodeId, machineId, info.MachineName, listOfHealthData[i]));
            }
        }
    }
}
