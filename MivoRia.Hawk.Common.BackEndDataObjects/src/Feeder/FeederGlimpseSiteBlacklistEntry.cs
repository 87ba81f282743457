using System;
using System.IO;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// A real-user blacklist rule: a regular expression matched against the user agent or the
    /// client address of a page view, for the whole system, a client, a division or a site.
    /// </summary>
    public class FeederGlimpseSiteBlacklistEntry : BaseVersionedData, IKey, IName
    {
        public const byte CurrentVersionValue = 1;
        /// <summary>
        /// Bounds each match so a costly pattern cannot stall the check. A timeout counts as no
        /// match.
        /// </summary>
        private static readonly TimeSpan MatchTimeout = TimeSpan.FromMilliseconds(250);

        private Regex _regex;

        public int Id { get; set; }
        public AvailableObjectType ObjectType { get; set; }
        public long ObjectId { get; set; }
        public AvailableGlimpseSiteBlacklistType BlacklistType { get; set; }
        public string RegexPattern { get; set; }
        public int RegexFlags { get; set; }
        public bool IsActive { get; set; }
        public DateTime ChangeDate { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;
        public object Key => Id;
        public string Name => RegexPattern;

        public FeederGlimpseSiteBlacklistEntry() { }

        public FeederGlimpseSiteBlacklistEntry(int id) { Id = id; }

        public FeederGlimpseSiteBlacklistEntry(GlimpseSiteBlacklistEntry row)
        {
            Id = row.Id;
            // A missing object type, object id or regex flags value reads as 0.
            ObjectType = (AvailableObjectType)row.ObjectTypeId.GetValueOrDefault();
            ObjectId = row.ObjectId.GetValueOrDefault();
            BlacklistType = (AvailableGlimpseSiteBlacklistType)row.GlimpseSiteBlacklistTypeId;
            RegexPattern = row.RegexPattern;
            RegexFlags = row.RegexFlags.GetValueOrDefault();
            // Only the Live status counts as active.
            IsActive = row.StatusTypeId == (byte)AvailableStatusType.Live;
            ChangeDate = row.ChangeDate;
        }

        /// <summary>
        /// Compiled once and cached. CultureInvariant is always added to the stored flags. An empty
        /// pattern gives null, which matches nothing.
        /// </summary>
        private Regex Regex => _regex ??= string.IsNullOrEmpty(RegexPattern) ? null
            : new Regex(RegexPattern, (RegexOptions)RegexFlags | RegexOptions.CultureInvariant, MatchTimeout);

        public bool IsMatchUserAgent(string userAgent) => IsMatch(userAgent);

        public bool IsMatchIPAddress(IPAddressStruct address) => IsMatch(address.ToString());

        /// <summary>A pattern that runs past its time limit counts as no match.</summary>
        private bool IsMatch(string value)
        {
            if (value == null || Regex == null) return false;
            try { return Regex.IsMatch(value); }
            catch (RegexMatchTimeoutException) { return false; }
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(Id);
            // Object type and blacklist type take one byte each, so only values 0 to 255 survive
            // the round trip.
            writer.Write((byte)ObjectType);
            writer.Write(ObjectId);
            writer.Write((byte)BlacklistType);
            BinaryFileUtility.WriteVarString1(writer, RegexPattern);
            writer.Write(RegexFlags);
            writer.Write(IsActive);
            writer.Write(ChangeDate.Ticks);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            string pattern = null;
            Id = reader.ReadInt32();
            ObjectType = (AvailableObjectType)reader.ReadByte();
            ObjectId = reader.ReadInt64();
            BlacklistType = (AvailableGlimpseSiteBlacklistType)reader.ReadByte();
            BinaryFileUtility.ReadVarString1(reader, ref pattern);
            RegexPattern = pattern;
            RegexFlags = reader.ReadInt32();
            IsActive = reader.ReadBoolean();
            ChangeDate = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            // RegexPattern has a plain setter, so the cached regex is dropped here; otherwise it
            // would keep matching the previous pattern.
            _regex = null;
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var output = new HtmlWriter();
            output.TableKeyValueRecord("Blacklist-Entry-ID", Id);
            output.TableKeyValueRecord("Object", ObjectType + ":" + ObjectId);
            output.TableKeyValueRecord("Blacklist-Type", BlacklistType);
            output.TableKeyValueRecord("Regex-Pattern", RegexPattern);
            return output.ToString();
        }
    }
}
