/*
 * Holds one agent machine's last recorded activity: its machine id, the id of the scheduler it
 * last contacted and the UTC time of that activity. The record can be written and read in three
 * forms that must stay in step: binary (base data followed by a byte-keyed BSON block), a
 * byte-keyed dictionary and a string-keyed JSON dictionary. It also supports copying, ordering by
 * activity time, value equality and random filling for tests. It renders itself as HTML monitor
 * tables, resolving machine ids to names through the feeder machine singleton.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Monitor;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class SyntheticAgentActivityData : BaseVersionedData, ICloneable, IComparable<SyntheticAgentActivityData>, IEquatable<SyntheticAgentActivityData>, IJsonReaderWriterByteDictionary, IKey, IMonitorHeaderContentFooterPivoted, IRandomize
    {
        public const string ClassName = "SyntheticAgentActivityData";

        #region Class data structure

        public int AgentMachineId
        {
            get { return _agentMachineId; }
            set { _agentMachineId = value; }
        }
        public int LastContactedSchedulerMachineId
        {
            get { return _lastContactedSchedulerMachineId; }
            set { _lastContactedSchedulerMachineId = value; }
        }
        public DateTime LastActivityDateUtc
        {
            get { return _lastActivityDateUtc; }
            set { _lastActivityDateUtc = value; }
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Returned as CurrentVersion and handed to RandomizeUtility when version parameters are
        /// built.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        private const byte ByteKeyAgentMachineId = 1;
        private const byte ByteKeySchedulerMachineId = 2;
        private const byte ByteKeyLastActivityDateUtc = 3;
        public override int DictionaryCapacity
        {
            get { return 7; }
        }

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter("SyntheticAgentActivityData.Version", CurrentVersionValue);
        /// <summary>
        /// Passes the caller's version and parameters together with this class's current version
        /// and version key to RandomizeUtility and returns its result.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        public const string RandomizeVersionKey = "SyntheticAgentActivityData.Version";
        public const string RandomizeAgentMachineIdKey = "SyntheticAgentActivityData.AgentMachineId";
        public const string RandomizeMostRecentSchedulerMachineIdKey = "SyntheticAgentActivityData.MostRecentSchedulerMachineId";
        public const string RandomizeLastActivityDateKey = RandomizeVersionKey;

        /// <summary>
        /// Randomized machine ids are drawn with bounds 1 and 100000, the values these parameters
        /// carry into RandomInt in Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAgentMachineId = new RandomizeParameter(RandomizeAgentMachineIdKey, 1L, 100000L);
        private static readonly RandomizeParameter RandomizeMostRecentSchedulerMachineId = new RandomizeParameter(RandomizeMostRecentSchedulerMachineIdKey, 1L, 100000L);
        private static readonly RandomizeParameter RandomizeLastActivityDateUtc = new RandomizeParameter(RandomizeLastActivityDateKey, 0, 24);

        private int _agentMachineId;
        private int _lastContactedSchedulerMachineId;
        private DateTime _lastActivityDateUtc;


        public SyntheticAgentActivityData()
            : base()
        {
        }

        /// <summary>
        /// Copies the base state first, then the three fields; copyFrom must not be null, since its
        /// fields are read directly.
        /// </summary>
        public SyntheticAgentActivityData(SyntheticAgentActivityData copyFrom)
            : base(copyFrom)
        {
            _agentMachineId = copyFrom._agentMachineId;
            _lastContactedSchedulerMachineId = copyFrom._lastContactedSchedulerMachineId;
            _lastActivityDateUtc = copyFrom._lastActivityDateUtc;
        }

        #endregion

        #region ByteDictionary Serialization

        /// <summary>
        /// Base data is read before the BSON block, matching the order Write uses; changing the
        /// order on only one side would misalign the stream.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            JsonObject.ReadByteBson(this, reader, true);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            JsonObject.WriteByteBson(this, writer, true, 4);
        }

        /// <summary>
        /// Byte keys 1, 2 and 3 map to the agent id, scheduler id and activity time, and must match
        /// the keys used by the byte-keyed Write below.
        /// </summary>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            var d = new JsonByteDeserializer(reader);
            _agentMachineId = d.GetInt(ByteKeyAgentMachineId);
            _lastContactedSchedulerMachineId = d.GetInt(ByteKeySchedulerMachineId);
            _lastActivityDateUtc = d.GetDateTime(ByteKeyLastActivityDateUtc);
        }

        public void Write(IDictionary<byte, JsonObject> writer)
        {
            var s = new JsonSerializationByteBuilder(writer);

            s.AddEntry(ByteKeyAgentMachineId, _agentMachineId);
            s.AddEntry(ByteKeySchedulerMachineId, _lastContactedSchedulerMachineId);
            s.AddEntry(ByteKeyLastActivityDateUtc, _lastActivityDateUtc);
        }

        #endregion

        #region Text Serialization

        private const string JsonKeyAgentMachineId = "AgentMachineId";
        private const string JsonKeySchedulerMachineId = "LastContactedSchedulerMachineId";
        private const string JsonKeyLastActivityDateUtc = "LastActivityDateUtc";

        /// <summary>
        /// These string keys are the stored field names and must match the text Write below;
        /// changing a constant changes the JSON format.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var d = new JsonDeserializer(reader);
            _agentMachineId = d.GetInt(JsonKeyAgentMachineId);
            _lastContactedSchedulerMachineId = d.GetInt(JsonKeySchedulerMachineId);
            _lastActivityDateUtc = d.GetDateTime(JsonKeyLastActivityDateUtc);
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var s = new JsonSerializationBuilder(writer);

            s.AddEntry(JsonKeyAgentMachineId, _agentMachineId);
            s.AddEntry(JsonKeySchedulerMachineId, _lastContactedSchedulerMachineId);
            s.AddEntry(JsonKeyLastActivityDateUtc, _lastActivityDateUtc);
        }

        #endregion

        #region ICloneable

        public object Clone()
        {
            return new SyntheticAgentActivityData(this);
        }

        #endregion

        #region IComparable

        /// <summary>
        /// Orders by last activity time and breaks ties by agent id. For example, two records at
        /// the same time with agent ids 5 and 7 put 5 first. The scheduler id is ignored, so
        /// records differing only in scheduler compare as 0 even though Equals returns false for
        /// them. A null other throws.
        /// </summary>
        public int CompareTo(SyntheticAgentActivityData other)
        {
            var result =  _lastActivityDateUtc.CompareTo(other._lastActivityDateUtc);
            if (result == 0)
                result = _agentMachineId.CompareTo(other._agentMachineId);
            return result;
        }

        #endregion

        #region IEquatable

        /// <summary>
        /// Value equality over all three fields; other must not be null, as its fields are read
        /// without a check.
        /// </summary>
        public bool Equals(SyntheticAgentActivityData other)
        {
            var result = _agentMachineId == other._agentMachineId &&
                _lastContactedSchedulerMachineId == other._lastContactedSchedulerMachineId &&
                _lastActivityDateUtc == other._lastActivityDateUtc;
            return result;
        }

        #endregion

        /// <summary>
        /// Key implementation
        /// <seealso cref="IKey"/>
        /// </summary>
        public object Key
        {
            // Identity is the agent machine id alone, so two records for the same agent share a
            // key whatever their scheduler id or activity time.
            get { return _agentMachineId; }
        }

        /// <summary>
        /// Randomize implementation
        /// <seealso cref="IRandomize.Randomize"/>
        /// </summary>
        /// <param name="parameters"></param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Each field is drawn from the caller's parameters using that field's static
            // parameter; the version is not touched here.
            _agentMachineId = parameters.RandomInt(RandomizeAgentMachineId);
            _lastContactedSchedulerMachineId = parameters.RandomInt(RandomizeMostRecentSchedulerMachineId);
            _lastActivityDateUtc = parameters.RandomDateTime(RandomizeLastActivityDateUtc);
        }

        #region IMonitorContent Implementation

        public override string GetMonitorContent(MonitorFormat format)
        {
            // The feeder singleton is cast through object to the schedule-server feeder type. An
            // instance of another type makes the cast throw, while null passes the cast and leaves
            // both names empty.
            var metaFeederMachine = (ScheduleServerFeederMachineJob)(object)FeederMachineJob.Instance;
            var machineAgentName = metaFeederMachine?[_agentMachineId]?.Name ?? string.Empty;
            var machineLastContactedSchedulerName = metaFeederMachine?[_lastContactedSchedulerMachineId]?.Name ?? string.Empty;

            // Builds a two-column key/value table with one row per field; the ids are rendered as
            // monitor anchors obtained from the feeder.
            var w = new HtmlWriter();
            w.Table().TableKeyValueHeader()
                .TableKeyValueRecord("Agent-Machine-ID", metaFeederMachine.GetMonitorAnchor(_agentMachineId))
                .TableKeyValueRecord("Agent-Machine-Name", machineAgentName)
                .TableKeyValueRecord("Last-Contacted-Scheduler-ID", metaFeederMachine.GetMonitorAnchor(_lastContactedSchedulerMachineId))
                .TableKeyValueRecord("Last-Contacted-Scheduler-Machine-Name", machineLastContactedSchedulerName)
                .TableKeyValueRecord("Last-Activity-Date (UTC)", _lastActivityDateUtc)
                .TableEnd();
            return w.ToString();
        }

        /// <summary>
        /// Column order must match the cells written by GetMonitorContentPivoted, which adds one
        /// row per record under this header.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            var w = new HtmlWriter();
            w.Table().Tr()
               .Th("Agent<br/>Machine-ID")
               .Th("Agent<br/>Machine-Name")
               .Th("Last-Contacted<br/>Scheduler-ID")
               .Th("Last-Contacted<br/>Scheduler-Machine-Name")
               .Th("Last-Activity<br/>Date (UTC)")
               .TrEnd();
            return w.ToString();
        }

        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            // Names are looked up the same way as in GetMonitorContent and are empty when the
            // feeder or a machine entry is missing.
            var metaFeederMachine = (ScheduleServerFeederMachineJob)(object)FeederMachineJob.Instance;
            var machineAgentName = metaFeederMachine?[_agentMachineId]?.Name ?? string.Empty;
            var machineLastContactedSchedulerName = metaFeederMachine?[_lastContactedSchedulerMachineId]?.Name ?? string.Empty;

            var w = new HtmlWriter();
            // The two id cells are right-aligned; the cell order follows the header columns above.
            w.Tr()
                .Td(metaFeederMachine.GetMonitorAnchor(_agentMachineId), "right")
                .Td(machineAgentName)
                .Td(metaFeederMachine.GetMonitorAnchor(_lastContactedSchedulerMachineId), "right")
                .Td(machineLastContactedSchedulerName)
                .Td(_lastActivityDateUtc)
            .TrEnd();
            return w.ToString();
        }

        #endregion
    }
}
