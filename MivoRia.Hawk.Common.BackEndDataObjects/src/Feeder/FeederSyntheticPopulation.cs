using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Restricted;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using EF = MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// A synthetic population of the synthetic_population table: the schedule, log and capture
    /// servers its nodes talk to (ScheduleServerUrl may list several, separated by ',' or ';'), its
    /// backup population and the IP ranges its nodes may come from.
    /// </summary>
    public class FeederSyntheticPopulation : BaseVersionedData, IKey, IName
    {
        public const byte CurrentVersionValue = 1;
        /// <summary>
        /// The space also splits, so "a, b;;c" gives "a", "b" and "c" once empty entries are
        /// removed.
        /// </summary>
        private static readonly char[] UrlSeparators = { ',', ';', ' ' };

        private readonly List<RestrictedIPData> _listRestrictedIPData = new List<RestrictedIPData>();

        public short Id { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public AvailableSyntheticPopulationType PopulationType { get; set; }
        public string ScheduleServerUrl { get; set; }
        public string LogServerUrl { get; set; }
        public string CaptureServerUrl { get; set; }
        public short DefaultSyntheticLocationId { get; set; }
        public short BackupId { get; set; }
        public DateTime ChangeDate { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;
        public object Key => Id;
        public IList<RestrictedIPData> ListRestrictedIPData => _listRestrictedIPData;

        /// <summary>
        /// Null rather than an empty array when no URL is set; callers must check for it, as
        /// ListScheduleServerIPAddresses does.
        /// </summary>
        public string[] ArrayScheduleServerUrls => string.IsNullOrEmpty(ScheduleServerUrl) ? null : ScheduleServerUrl.Split(UrlSeparators, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>The schedule servers given by IP address in their URLs (names are not resolved here).</summary>
        public IList<IPAddress> ListScheduleServerIPAddresses
        {
            get
            {
                // A new list is built on every get, so changes made to it are not kept.
                var list = new List<IPAddress>();
                foreach (var url in ArrayScheduleServerUrls ?? Array.Empty<string>())
                    if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && IPAddress.TryParse(uri.Host.Trim('[', ']'), out var address))
                        list.Add(address);
                return list;
            }
        }

        public FeederSyntheticPopulation() { }

        public FeederSyntheticPopulation(EF.SyntheticPopulation row)
        {
            Id = row.Id;
            Name = row.Name;
            // Only Live status counts as active.
            IsActive = row.StatusTypeId == (byte)AvailableStatusType.Live;
            PopulationType = (AvailableSyntheticPopulationType)row.SyntheticPopulationTypeId;
            ScheduleServerUrl = row.ScheduleServerUrl;
            LogServerUrl = row.LogServerUrl;
            CaptureServerUrl = row.CaptureServerUrl;
            // A null id becomes 0, so after feeding 0 and a missing value cannot be told apart.
            DefaultSyntheticLocationId = row.DefaultSyntheticLocationId ?? 0;
            BackupId = row.BackupId ?? 0;
            ChangeDate = row.ChangeDate;
        }

        /// <summary>Adds an allowed source ("ip/cidr" or a domain); false when the text does not parse.</summary>
        public bool AddRestrictedIPData(string ipCidrOrDomain)
        {
            // Blank text is refused before parsing; any other text is trimmed first.
            if (string.IsNullOrWhiteSpace(ipCidrOrDomain)) return false;
            try
            {
                _listRestrictedIPData.Add(new RestrictedIPData(ipCidrOrDomain.Trim()));
                return true;
            }
            catch (FormatException)
            {
                // Only a FormatException becomes false; any other exception from the parse
                // propagates to the caller.
                return false;
            }
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The field order here is the file format and must match Read step for step.
            writer.Write(Id);
            BinaryFileUtility.WriteVarString1(writer, Name);
            writer.Write(IsActive);
            writer.Write((byte)PopulationType);
            BinaryFileUtility.WriteVarString1(writer, ScheduleServerUrl);
            BinaryFileUtility.WriteVarString1(writer, LogServerUrl);
            BinaryFileUtility.WriteVarString1(writer, CaptureServerUrl);
            writer.Write(DefaultSyntheticLocationId);
            writer.Write(BackupId);
            writer.Write(ChangeDate.Ticks);
            writer.Write(_listRestrictedIPData.Count);
            foreach (var item in _listRestrictedIPData) item.Write(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // ReadVarString1 fills ref arguments, which properties cannot be, hence the locals.
            string name = null, schedule = null, log = null, capture = null;
            Id = reader.ReadInt16();
            BinaryFileUtility.ReadVarString1(reader, ref name);
            IsActive = reader.ReadBoolean();
            PopulationType = (AvailableSyntheticPopulationType)reader.ReadByte();
            BinaryFileUtility.ReadVarString1(reader, ref schedule);
            BinaryFileUtility.ReadVarString1(reader, ref log);
            BinaryFileUtility.ReadVarString1(reader, ref capture);
            Name = name;
            ScheduleServerUrl = schedule;
            LogServerUrl = log;
            CaptureServerUrl = capture;
            DefaultSyntheticLocationId = reader.ReadInt16();
            BackupId = reader.ReadInt16();
            // The ticks come back as UTC, whatever kind ChangeDate had when it was written.
            ChangeDate = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            // Cleared first so a reused instance does not keep its old ranges.
            _listRestrictedIPData.Clear();
            for (var count = reader.ReadInt32(); 0 < count; count--)
            {
                var item = new RestrictedIPData();
                item.Read(reader);
                _listRestrictedIPData.Add(item);
            }
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var output = new HtmlWriter();
            output.TableKeyValueRecord("Synthetic-Population-ID", Id);
            output.TableKeyValueRecord(nameof(Name), Name);
            output.TableKeyValueRecord("Population-Type", PopulationType.ToString());
            output.TableKeyValueRecord("Schedule-Server-Url", ScheduleServerUrl);
            output.TableKeyValueRecord("Log-Server-Url", LogServerUrl);
            output.TableKeyValueRecord("Capture-Server-Url", CaptureServerUrl);
            output.TableKeyValueRecord("Backup-ID", BackupId);
            output.TableKeyValueRecord("Count-Restricted-IPs", _listRestrictedIPData.Count);
            return output.ToString();
        }
    }
}
