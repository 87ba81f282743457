using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// A test or maintenance schedule of a division: its items say when it is open. An item-less
    /// entry made from an id alone marks a deleted schedule in a delta feed.
    /// </summary>
    public class FeederSchedule : BaseVersionedData, IKey, IName, IEquatable<FeederSchedule>
    {
        public const byte CurrentVersionValue = 1;

        private readonly List<FeederScheduleItem> _listScheduleItems = new List<FeederScheduleItem>();

        public int Id { get; set; }
        public int DivisionId { get; set; }
        public byte ScheduleTypeId { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public DateTime ChangeDate { get; set; }
        public IList<FeederScheduleItem> ListScheduleItems => _listScheduleItems;

        public override byte CurrentVersion => CurrentVersionValue;
        public object Key => Id;

        public FeederSchedule() { }

        public FeederSchedule(int id) { Id = id; }

        public FeederSchedule(Schedule row)
        {
            Id = row.Id;
            DivisionId = row.DivisionId;
            ScheduleTypeId = row.ScheduleTypeId;
            Name = row.Name;
            // Only Live status counts as active; any other status id gives false.
            IsActive = row.StatusTypeId == (byte)AvailableStatusType.Live;
            ChangeDate = row.ChangeDate;
        }

        /// <summary>Same schedule in the same edit: the feeder replaces a schedule whenever it changes.</summary>
        public bool Equals(FeederSchedule other) => other != null && Id == other.Id && ChangeDate == other.ChangeDate
            && IsActive == other.IsActive && _listScheduleItems.Count == other._listScheduleItems.Count;

        /// <summary>
        /// Items are only ever added here; Read replaces the whole list.
        /// </summary>
        public void AddScheduleItem(FeederScheduleItem item) => _listScheduleItems.Add(item);

        /// <summary>True when any item of the schedule covers the time.</summary>
        public bool IsReadyForRunning(DateTime timestamp)
        {
            // An item-less schedule, such as an id-only deletion marker, is never ready.
            foreach (var item in _listScheduleItems)
                if (item.IsReadyForRunning(timestamp)) return true;
            return false;
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The field order here is the file format; Read must take the same fields in the same
            // order.
            writer.Write(Id);
            writer.Write(DivisionId);
            writer.Write(ScheduleTypeId);
            BinaryFileUtility.WriteVarString1(writer, Name);
            writer.Write(IsActive);
            // Only the ticks are stored and Read marks them UTC, so ChangeDate keeps its meaning
            // across a write and read only when it holds UTC time.
            writer.Write(ChangeDate.Ticks);
            writer.Write(_listScheduleItems.Count);
            foreach (var item in _listScheduleItems) item.Write(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // ReadVarString1 fills a ref argument, which a property cannot be, hence the local.
            string name = null;
            Id = reader.ReadInt32();
            DivisionId = reader.ReadInt32();
            ScheduleTypeId = reader.ReadByte();
            BinaryFileUtility.ReadVarString1(reader, ref name);
            Name = name;
            IsActive = reader.ReadBoolean();
            ChangeDate = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            // Cleared first so a reused instance does not keep the items it held before.
            _listScheduleItems.Clear();
            for (var count = reader.ReadInt32(); 0 < count; count--)
            {
                var item = new FeederScheduleItem();
                item.Read(reader);
                _listScheduleItems.Add(item);
            }
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var output = new HtmlWriter();
            output.TableKeyValueRecord("Schedule-ID", Id);
            output.TableKeyValueRecord("Division-ID", DivisionId);
            output.TableKeyValueRecord(nameof(Name), Name);
            output.TableKeyValueRecord("Is-Active", IsActive);
            output.TableKeyValueRecord("Count-Items", _listScheduleItems.Count);
            return output.ToString();
        }
    }
}
