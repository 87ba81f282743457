/*
 * Records when an agent machine was last active and which scheduler machine it last contacted, and
 * lets that record be stored, copied, ordered, randomized and shown on monitor pages. Binary Write
 * writes the base versioned data first and then the byte-keyed BSON form, so binary Read must
 * consume them in the same order. The string-keyed JSON form carries the same three fields under
 * readable names. CompareTo orders records by activity time, Equals compares all three fields, and
 * Key exposes the agent machine id. The monitor methods look up machine names through the feeder
 * machine job singleton and render HTML either as a key-value table or as pivoted table rows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    public class SyntheticAgentActivityData : BaseVersionedData, ICloneable, IComparable<SyntheticAgentActivityData>, IEquatable<SyntheticAgentActivityData>, IJsonReaderWriterByteDictionary, IKey, IMonitorHeaderContentFooterPivoted, IRandomize
    {
        #region Members
        public const string ClassName = @"SyntheticAgentActivityData";
        public const byte CurrentVersionValue = 1;
        public const string RandomizeVersionKey = ClassName + @".Version";
        public const string RandomizeAgentMachineIdKey = ClassName + @".AgentMachineId";
        public const string RandomizeMostRecentSchedulerMachineIdKey = ClassName + @".MostRecentSchedulerMachineId";
        public const string RandomizeLastActivityDateKey = ClassName + @".Version";

        /// <summary>
        /// These byte keys are written into stored data. Changing or reusing one means data written
        /// under the old key is no longer read into the right field.
        /// </summary>
        private const byte ByteKeyAgentMachineId = 1;
        private const byte ByteKeySchedulerMachineId = 2;
        private const byte ByteKeyLastActivityDateUtc = 3;
        /// <summary>
        /// The string keys are part of the stored JSON form, so renaming one leaves existing
        /// documents unmatched by Read for that field. The scheduler id is stored under
        /// LastContactedSchedulerMachineId.
        /// </summary>
        private const string JsonKeyAgentMachineId = @"AgentMachineId";
        private const string JsonKeySchedulerMachineId = @"LastContactedSchedulerMachineId";
        private const string JsonKeyLastActivityDateUtc = @"LastActivityDateUtc";

        private static readonly RandomizeParameter RandomizeVersion = new(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// Randomized agent and scheduler ids are drawn with the bounds 1 and 100000.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAgentMachineId = new(RandomizeAgentMachineIdKey, 1, 100000);
        private static readonly RandomizeParameter RandomizeMostRecentSchedulerMachineId = new(RandomizeMostRecentSchedulerMachineIdKey, 1, 100000);
        private static readonly RandomizeParameter RandomizeLastActivityDateUtc = new(RandomizeLastActivityDateKey, 0, 24);

        private int _agentMachineId;
        private int _lastContactedSchedulerMachineId;
        private DateTime _lastActivityDateUtc;
        #endregion

        #region Properties
        public int AgentMachineId { get => _agentMachineId; set => _agentMachineId = value; }
        public int LastContactedSchedulerMachineId { get => _lastContactedSchedulerMachineId; set => _lastContactedSchedulerMachineId = value; }
        public DateTime LastActivityDateUtc { get => _lastActivityDateUtc; set => _lastActivityDateUtc = value; }
        #endregion

        #region IVersioned
        public override byte CurrentVersion => CurrentVersionValue;
        #endregion

        #region IDictionaryCapacity
        public override int DictionaryCapacity => 7;
        #endregion

        #region IKey
        /// <summary>
        /// Only the agent id forms the key. Anything keyed by Key therefore sees two records for
        /// the same agent as the same entry, even when their times or schedulers differ.
        /// </summary>
        public object Key => _agentMachineId;
        #endregion

        #region Construction
        public SyntheticAgentActivityData()
        {
        }
        /// <summary>
        /// Copies the base state first and then the three fields, which Clone relies on. All three
        /// fields are value types, so the copy shares none of them with the source.
        /// </summary>
        public SyntheticAgentActivityData(SyntheticAgentActivityData copyFrom) : base(copyFrom)
        {
            _agentMachineId = copyFrom._agentMachineId;
            _lastContactedSchedulerMachineId = copyFrom._lastContactedSchedulerMachineId;
            _lastActivityDateUtc = copyFrom._lastActivityDateUtc;
        }
        #endregion

        /// <summary>
        /// Passes this class's current version and version key to RandomizeUtility, which selects
        /// the parameters that apply to the given version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        [ExcludeFromCodeCoverage(Justification = "Unit tested from calling members")]
        public override void Read(BinaryReader reader)
        {
            // The base data must be read before the BSON dictionary, mirroring Write. Swapping the
            // two steps would misread the stream.
            base.Read(reader);
            this.ReadByteBson(reader);
        }

        [ExcludeFromCodeCoverage(Justification = "Unit tested from calling members")]
        public override void Write(BinaryWriter writer)
        {
            // The base class writes first so that Read can consume the stream in the same order.
            base.Write(writer);
            this.WriteByteBson(writer);
        }

        /// <summary>
        /// Uses the same byte keys as the dictionary Write below, so a dictionary produced by Write
        /// round-trips all three fields.
        /// </summary>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            var deserializer = new JsonByteDeserializer(reader);
            _agentMachineId = deserializer.GetInt(ByteKeyAgentMachineId);
            _lastContactedSchedulerMachineId = deserializer.GetInt(ByteKeySchedulerMachineId);
            _lastActivityDateUtc = deserializer.GetDateTime(ByteKeyLastActivityDateUtc);
        }
        public void Write(IDictionary<byte, JsonObject> writer)
        {
            var serializer = new JsonSerializationByteBuilder(writer);
            serializer.AddEntry(ByteKeyAgentMachineId, _agentMachineId)
                .AddEntry(ByteKeySchedulerMachineId, _lastContactedSchedulerMachineId)
                .AddEntry(ByteKeyLastActivityDateUtc, _lastActivityDateUtc);
        }

        [ExcludeFromCodeCoverage(Justification = "Unit tested from calling members")]
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var deserializer = new JsonDeserializer(reader);
            _agentMachineId = deserializer.GetInt(JsonKeyAgentMachineId);
            _lastContactedSchedulerMachineId = deserializer.GetInt(JsonKeySchedulerMachineId);
            _lastActivityDateUtc = deserializer.GetDateTime(JsonKeyLastActivityDateUtc);
        }
        [ExcludeFromCodeCoverage(Justification = "Unit tested from calling members")]
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var serializer = new JsonSerializationBuilder(writer);
            serializer.AddEntry(JsonKeyAgentMachineId, _agentMachineId)
                .AddEntry(JsonKeySchedulerMachineId, _lastContactedSchedulerMachineId)
                .AddEntry(JsonKeyLastActivityDateUtc, _lastActivityDateUtc);
        }

        #region ICloneable
        public object Clone()
        {
            return new SyntheticAgentActivityData(this);
        }
        #endregion

        #region IComparable
        /// <summary>
        /// Orders by activity time and breaks ties by agent id. For two records at the same time
        /// with agents 5 and 9, agent 5 sorts first. The scheduler id is not compared, so records
        /// that differ only there compare as 0 even though Equals returns false for them.
        /// </summary>
        public int CompareTo(SyntheticAgentActivityData other)
        {
            var result = _lastActivityDateUtc.CompareTo(other._lastActivityDateUtc);
            if (result == 0)
            {
                result = _agentMachineId.CompareTo(other._agentMachineId);
            }
            return result;
        }
        #endregion

        #region IEquatable
        /// <summary>
        /// Compares only this class's three fields and does not compare any base-class state.
        /// </summary>
        public bool Equals(SyntheticAgentActivityData other)
        {
            var result = _agentMachineId == other._agentMachineId
                && _lastContactedSchedulerMachineId == other._lastContactedSchedulerMachineId
                && _lastActivityDateUtc == other._lastActivityDateUtc;

            return result;
        }
        #endregion

        #region IRandomize
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Each field is drawn from the caller's parameter set using its own static
            // RandomizeParameter.
            _agentMachineId = parameters.RandomInt(RandomizeAgentMachineId);
            _lastContactedSchedulerMachineId = parameters.RandomInt(RandomizeMostRecentSchedulerMachineId);
            _lastActivityDateUtc = parameters.RandomDateTime(RandomizeLastActivityDateUtc);
        }
        #endregion
        #region IMonitor
        public override string GetMonitorContent(MonitorFormat format)
        {
            // A null singleton passes through, and the null-conditional lookups below then give
            // empty names. A non-null instance of another type throws InvalidCastException.
            var feederMachineJob = (ScheduleServerFeederMachineJob)FeederMachineJob.Instance;

            // If the job is null or returns null for the id, the name is empty instead of raising
            // an error.
            var agentMachineName = feederMachineJob?[_agentMachineId]?.Name ?? string.Empty;
            var schedulerMachineName = feederMachineJob?[_lastContactedSchedulerMachineId]?.Name ?? string.Empty;

            // Writes a five-row key-value table, with both ids rendered as monitor anchors next to
            // their resolved names.
            var result = new HtmlWriter()
                .Table()
                .TableKeyValueHeader()
                .TableKeyValueRecord(@"Agent-Machine-ID", MonitorQuerySingleton.GetMonitorAnchor(feederMachineJob, _agentMachineId))
                .TableKeyValueRecord(@"Agent-Machine-Name", agentMachineName)
                .TableKeyValueRecord(@"Last-Contacted-Scheduler-ID", MonitorQuerySingleton.GetMonitorAnchor(feederMachineJob, _lastContactedSchedulerMachineId))
                .TableKeyValueRecord(@"Last-Contacted-Scheduler-Machine-Name", schedulerMachineName)
                .TableKeyValueRecord(@"Last-Activity-Date (UTC)", _lastActivityDateUtc)
                .TableEnd();
            return result.ToString();
        }

        /// <summary>
        /// Opens the table and writes one header row without closing the table. Its five columns
        /// line up with the five cells that GetMonitorContentPivoted writes for each row.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            var html = new HtmlWriter();
            html.Table().Tr()
                .Th(@"Agent<br/>Machine-ID")
                .Th(@"Agent<br/>Machine-Name")
                .Th(@"Last-Contacted<br/>Scheduler-ID")
                .Th(@"Last-Contacted<br/>Scheduler-Machine-Name")
                .Th(@"Last-Activity<br/>Date (UTC)")
                .TrEnd();

            return html.ToString();
        }
        /// <summary>
        /// Writes one row for this record in the column order of GetMonitorHeaderPivoted, with the
        /// two ids right-aligned as monitor anchors.
        /// </summary>
        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            var feederMachineJob = (ScheduleServerFeederMachineJob)FeederMachineJob.Instance;
            var agentMachineName = feederMachineJob?[_agentMachineId]?.Name ?? string.Empty;
            var schedulerMachineName = feederMachineJob?[_lastContactedSchedulerMachineId]?.Name ?? string.Empty;
            var html = new HtmlWriter();
            html.Tr()
                .Td(MonitorQuerySingleton.GetMonitorAnchor(feederMachineJob, _agentMachineId), @"right")
                .Td(agentMachineName)
                .Td(MonitorQuerySingleton.GetMonitorAnchor(feederMachineJob, _lastContactedSchedulerMachineId), @"right")
                .Td(schedulerMachineName)
                .Td(_lastActivityDateUtc)
                .TrEnd();

            return html.ToString();
        }
        #endregion
    }
}
