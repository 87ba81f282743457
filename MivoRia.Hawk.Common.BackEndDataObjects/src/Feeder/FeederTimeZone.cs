using System;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using EF = MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// A time zone of the timezone table: a fixed UTC offset, and when it uses daylight saving
    /// the US rule (second Sunday of March to first Sunday of November, 02:00 local).
    /// </summary>
    public class FeederTimeZone : BaseVersionedData, IKey, IName
    {
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// Clocks are one hour ahead from the second Sunday of March at 02:00 local to the first
        /// Sunday of November at 02:00 local, in every year.
        /// </summary>
        private static readonly TimeZoneInfo.AdjustmentRule DaylightRule = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(
            DateTime.MinValue.Date, DateTime.MaxValue.Date, TimeSpan.FromHours(1),
            TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 2, 0, 0), 3, 2, DayOfWeek.Sunday),
            TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 2, 0, 0), 11, 1, DayOfWeek.Sunday));

        /// <summary>UTC, used where a division or test names no known time zone.</summary>
        public static readonly FeederTimeZone DefaultTimeZone = new FeederTimeZone { Id = (byte)AvailableTimeZone.UTC, Name = "UTC", StandardAbbreviation = "UTC", DaylightAbbreviation = "UTC" };

        private TimeZoneInfo _timeZoneInfo;

        public byte Id { get; set; }
        public string Name { get; set; }
        public string StandardAbbreviation { get; set; }
        public string DaylightAbbreviation { get; set; }
        public float UtcHourOffset { get; set; }
        public bool UsesDaylightSavings { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;
        public object Key => Id;
        /// <summary>
        /// True for offsets such as 5.5 or -3.5, whose remainders are 0.5 and -0.5.
        /// </summary>
        public bool IsUtcHourOffsetPartialHour => UtcHourOffset % 1 != 0;

        public FeederTimeZone() { }

        public FeederTimeZone(EF.TimeZone row)
        {
            Id = row.Id;
            Name = row.Name;
            StandardAbbreviation = row.StandardAbbreviation;
            DaylightAbbreviation = row.DaylightAbbreviation;
            UtcHourOffset = row.UtcHourOffset;
            UsesDaylightSavings = row.UsesDaylightSavings;
        }

        /// <summary>
        /// The zone is built once and cached, and Read clears the cache. CreateCustomTimeZone
        /// throws when the offset is not a whole number of minutes or lies beyond ±14 hours; 5.75
        /// gives 05:45.
        /// </summary>
        private TimeZoneInfo TimeZoneInfo => _timeZoneInfo ??= TimeZoneInfo.CreateCustomTimeZone(
            "tz" + Id, TimeSpan.FromHours(UtcHourOffset), Name, StandardAbbreviation, DaylightAbbreviation,
            UsesDaylightSavings ? new[] { DaylightRule } : null, !UsesDaylightSavings);

        /// <summary>
        /// The kind is forced to Utc because ConvertTimeFromUtc rejects a value of kind Local.
        /// </summary>
        public DateTime ToLocalTime(DateTime utc) => TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), TimeZoneInfo);

        /// <summary>A local time skipped by the spring change counts as standard time.</summary>
        public DateTime ToUniversalTime(DateTime local)
        {
            // Setting the kind to Unspecified makes the offset apply to this zone's local time,
            // instead of the value being read as UTC or machine-local.
            local = DateTime.SpecifyKind(local, DateTimeKind.Unspecified);
            // Example: offset -5 with daylight saving. On the spring change day 02:30 is skipped,
            // so -5 applies and gives 07:30 UTC. GetUtcOffset gives the standard offset for
            // ambiguous fall-back times.
            var offset = TimeZoneInfo.IsInvalidTime(local) ? TimeZoneInfo.BaseUtcOffset : TimeZoneInfo.GetUtcOffset(local);
            return DateTime.SpecifyKind(local - offset, DateTimeKind.Utc);
        }

        public string GetAcronym(DateTime utc) => TimeZoneInfo.IsDaylightSavingTime(ToLocalTime(utc)) ? DaylightAbbreviation : StandardAbbreviation;

        /// <summary>
        /// The field order must match Read.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(Id);
            BinaryFileUtility.WriteVarString1(writer, Name);
            BinaryFileUtility.WriteVarString1(writer, StandardAbbreviation);
            BinaryFileUtility.WriteVarString1(writer, DaylightAbbreviation);
            writer.Write(UtcHourOffset);
            writer.Write(UsesDaylightSavings);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            string name = null, standard = null, daylight = null;
            Id = reader.ReadByte();
            BinaryFileUtility.ReadVarString1(reader, ref name);
            BinaryFileUtility.ReadVarString1(reader, ref standard);
            BinaryFileUtility.ReadVarString1(reader, ref daylight);
            Name = name;
            StandardAbbreviation = standard;
            DaylightAbbreviation = daylight;
            UtcHourOffset = reader.ReadSingle();
            UsesDaylightSavings = reader.ReadBoolean();
            // The cached zone is rebuilt from the newly read fields on next use.
            _timeZoneInfo = null;
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var output = new HtmlWriter();
            output.TableKeyValueRecord("Time-Zone-ID", Id);
            output.TableKeyValueRecord(nameof(Name), Name);
            output.TableKeyValueRecord("Utc-Hour-Offset", UtcHourOffset);
            output.TableKeyValueRecord("Uses-Daylight-Savings", UsesDaylightSavings);
            return output.ToString();
        }
    }
}
