using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// The test settings a product and a test folder hand down to their tests: run, schedule, alert,
    /// request (headers, authentication, certificate, proxies) and targeting (locations, groups,
    /// custom test data), plus the advanced settings the feeder attaches after the query.
    /// </summary>
    public abstract class BaseFeederTestSettings : BaseVersionedData, IKey, IName, IIsActive, ITestRunSettings, ITestAuthenticationSettings, IHasRequestHeaders, IHasSyntheticLocations, IHasCustomTestDataElement
    {
        private readonly List<FeederAssociatedRequestHeaderFlyweight> _listRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>();
        private readonly List<int> _listSyntheticLocationGroupIds = new List<int>();
        private readonly List<int> _listCustomTestDataElementIds = new List<int>();
        /// <summary>
        /// Used as a set of location IDs: every value stored is true, and only the keys are
        /// serialized.
        /// </summary>
        private readonly Dictionary<short, bool> _dictionarySyntheticLocationIds = new Dictionary<short, bool>();

        public int Id { get; set; }
        public int DivisionId { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public DateTime ChangeDate { get; set; }
        public int TestScheduleId { get; set; }
        public int MaintenanceScheduleId { get; set; }
        public int AlertGroupId { get; set; }
        public int DataWebhookPushApiEndpointId { get; set; }
        public int CrossLevelTestBitFlags { get; set; }
        public byte RoundRobinAmount { get; set; }
        public AvailableRoundRobinType RoundRobinType { get; set; }
        public long RunMinuteBitFlags { get; set; }
        public byte SyntheticNetworkTypeId { get; set; }
        public byte AuthenticationMethodTypeId { get; set; }
        public string AuthenticationUserName { get; set; }
        public byte[] AuthenticationPassword { get; set; }
        public byte[] AuthenticationPasswordKey { get; set; }
        public byte[] CertificateData { get; set; }
        public bool CertificateIsActive { get; set; }
        /// <summary>
        /// True whenever the password key holds at least one byte; a null or empty key gives false.
        /// </summary>
        public bool HasEncryptedUserName => AuthenticationPasswordKey != null && 0 < AuthenticationPasswordKey.Length;
        /// <summary>
        /// Get-only, so the list instance is fixed and is filled through AddAuthenticationId.
        /// </summary>
        public IList<int> ListAuthenticationIds { get; } = new List<int>();
        public IList<int> ListProxyConfigIds { get; set; } = new List<int>();
        public List<short> ListTargetedPopulationIds { get; set; } = new List<short>();
        public IAssociatedAdvancedSettings AssociatedAdvancedSettings { get; set; }

        public IList<FeederAssociatedRequestHeaderFlyweight> ListRequestHeaders => _listRequestHeaders;
        public IList<int> ListSyntheticLocationGroupIds => _listSyntheticLocationGroupIds;
        public IList<int> ListCustomTestDataElementIds => _listCustomTestDataElementIds;
        public IDictionary<short, bool> DictionarySyntheticLocationIds => _dictionarySyntheticLocationIds;
        public int CountRequestHeaders => _listRequestHeaders.Count;

        // A product's own settings always apply; a folder says per group whether it takes its own.
        public virtual bool UtilizeRequestSettingSpecific => true;
        public virtual bool UtilizeScheduleSettingSpecific => true;
        public virtual bool UtilizeCustomTestDataSettingSpecific => true;

        public long ObjectId => Id;
        /// <summary>
        /// Boxes Id on each read.
        /// </summary>
        public object Key => Id;

        public bool AddRequestHeader(FeederAssociatedRequestHeaderFlyweight header)
        {
            if (header == null) return false;
            _listRequestHeaders.Add(header);
            return true;
        }

        public bool AddAuthenticationId(int authenticationId) => AddDistinct(ListAuthenticationIds, authenticationId);

        public bool AddProxyConfigId(int proxyConfigId) => AddDistinct(ListProxyConfigIds, proxyConfigId);

        /// <summary>
        /// TryAdd returns false for a location ID already present, matching AddDistinct's duplicate
        /// rule.
        /// </summary>
        public bool AddSyntheticLocationId(short syntheticLocationId) => _dictionarySyntheticLocationIds.TryAdd(syntheticLocationId, true);

        public bool AddSyntheticLocationGroupId(int syntheticLocationGroupId) => AddDistinct(_listSyntheticLocationGroupIds, syntheticLocationGroupId);

        public bool AddCustomTestDataElementId(int customTestDataElementId) => AddDistinct(_listCustomTestDataElementIds, customTestDataElementId);

        /// <summary>
        /// Keeps insertion order and rejects duplicates with a linear Contains scan.
        /// </summary>
        private static bool AddDistinct(IList<int> list, int id)
        {
            if (list.Contains(id)) return false;
            list.Add(id);
            return true;
        }

        protected void SetRunSettings(byte? roundRobinAmount, byte? roundRobinTypeId, int? crossLevelTestBitFlags, long? runMinuteBitFlags, byte? syntheticNetworkTypeId)
        {
            // Each missing value becomes 0. The type ID is cast to the enum without any range
            // check.
            RoundRobinAmount = roundRobinAmount ?? 0;
            RoundRobinType = (AvailableRoundRobinType)(roundRobinTypeId ?? 0);
            CrossLevelTestBitFlags = crossLevelTestBitFlags ?? 0;
            RunMinuteBitFlags = runMinuteBitFlags ?? 0;
            SyntheticNetworkTypeId = syntheticNetworkTypeId ?? 0;
        }

        /// <summary>
        /// Read must consume these fields in exactly this order and width; a field added, moved or
        /// resized here must change there too. ListAuthenticationIds, ListProxyConfigIds,
        /// ListTargetedPopulationIds and AssociatedAdvancedSettings are not written.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(Id);
            writer.Write(DivisionId);
            BinaryFileUtility.WriteVarString1(writer, Name);
            writer.Write(IsActive);
            // Only the ticks are stored and the Kind is dropped. Read labels the value Utc without
            // converting it, so a local time comes back with the same clock reading marked as UTC.
            writer.Write(ChangeDate.Ticks);
            writer.Write(TestScheduleId);
            writer.Write(MaintenanceScheduleId);
            writer.Write(AlertGroupId);
            writer.Write(DataWebhookPushApiEndpointId);
            writer.Write(CrossLevelTestBitFlags);
            writer.Write(RoundRobinAmount);
            // The enum is stored as a single byte, so any value above 255 would be truncated.
            writer.Write((byte)RoundRobinType);
            writer.Write(RunMinuteBitFlags);
            writer.Write(SyntheticNetworkTypeId);
            writer.Write(AuthenticationMethodTypeId);
            BinaryFileUtility.WriteVarString1(writer, AuthenticationUserName);
            // Length -1 marks null and 0 an empty array, so the two stay distinct after a round
            // trip.
            WriteBytes(writer, AuthenticationPassword);
            WriteBytes(writer, AuthenticationPasswordKey);
            WriteBytes(writer, CertificateData);
            writer.Write(CertificateIsActive);
            WriteIds(writer, _listSyntheticLocationGroupIds);
            WriteIds(writer, _listCustomTestDataElementIds);
            writer.Write(_dictionarySyntheticLocationIds.Count);
            // Only the keys are written, in dictionary enumeration order; the order carries no
            // meaning.
            foreach (var id in _dictionarySyntheticLocationIds.Keys) writer.Write(id);
            writer.Write(_listRequestHeaders.Count);
            foreach (var header in _listRequestHeaders) header.Write(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            string name = null, userName = null;
            Id = reader.ReadInt32();
            DivisionId = reader.ReadInt32();
            BinaryFileUtility.ReadVarString1(reader, ref name);
            Name = name;
            IsActive = reader.ReadBoolean();
            ChangeDate = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            TestScheduleId = reader.ReadInt32();
            MaintenanceScheduleId = reader.ReadInt32();
            AlertGroupId = reader.ReadInt32();
            DataWebhookPushApiEndpointId = reader.ReadInt32();
            CrossLevelTestBitFlags = reader.ReadInt32();
            RoundRobinAmount = reader.ReadByte();
            RoundRobinType = (AvailableRoundRobinType)reader.ReadByte();
            RunMinuteBitFlags = reader.ReadInt64();
            SyntheticNetworkTypeId = reader.ReadByte();
            AuthenticationMethodTypeId = reader.ReadByte();
            BinaryFileUtility.ReadVarString1(reader, ref userName);
            AuthenticationUserName = userName;
            // BinaryReader.ReadBytes returns a shorter array if the stream ends early, rather than
            // throwing.
            AuthenticationPassword = ReadBytes(reader);
            AuthenticationPasswordKey = ReadBytes(reader);
            CertificateData = ReadBytes(reader);
            CertificateIsActive = reader.ReadBoolean();
            ReadIds(reader, _listSyntheticLocationGroupIds);
            ReadIds(reader, _listCustomTestDataElementIds);
            // Each collection is cleared before it is read, so a reused instance does not
            // accumulate entries from an earlier read.
            _dictionarySyntheticLocationIds.Clear();
            // A duplicate ID in the data just overwrites itself. A zero or negative count reads
            // nothing.
            for (var count = reader.ReadInt32(); 0 < count; count--) _dictionarySyntheticLocationIds[reader.ReadInt16()] = true;
            _listRequestHeaders.Clear();
            for (var count = reader.ReadInt32(); 0 < count; count--)
            {
                var header = new FeederAssociatedRequestHeaderFlyweight();
                header.Read(reader);
                _listRequestHeaders.Add(header);
            }
        }

        private static void WriteBytes(BinaryWriter writer, byte[] value)
        {
            writer.Write(value?.Length ?? -1);
            if (value != null) writer.Write(value);
        }

        private static byte[] ReadBytes(BinaryReader reader)
        {
            var length = reader.ReadInt32();
            return length < 0 ? null : reader.ReadBytes(length);
        }

        private static void WriteIds(BinaryWriter writer, List<int> ids)
        {
            writer.Write(ids.Count);
            foreach (var id in ids) writer.Write(id);
        }

        private static void ReadIds(BinaryReader reader, List<int> ids)
        {
            ids.Clear();
            // A zero or negative count leaves the list empty.
            for (var count = reader.ReadInt32(); 0 < count; count--) ids.Add(reader.ReadInt32());
        }

        /// <summary>
        /// Shows only a summary: IDs, name, active flag, schedule, alert group and two counts,
        /// never credentials or certificate data.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var output = new HtmlWriter();
            output.TableKeyValueRecord("ID", Id);
            output.TableKeyValueRecord("Division-ID", DivisionId);
            output.TableKeyValueRecord(nameof(Name), Name);
            output.TableKeyValueRecord("Is-Active", IsActive);
            output.TableKeyValueRecord("Test-Schedule-ID", TestScheduleId);
            output.TableKeyValueRecord("Alert-Group-ID", AlertGroupId);
            output.TableKeyValueRecord("Count-Synthetic-Locations", _dictionarySyntheticLocationIds.Count);
            output.TableKeyValueRecord("Count-Request-Headers", _listRequestHeaders.Count);
            return output.ToString();
        }
    }
}
