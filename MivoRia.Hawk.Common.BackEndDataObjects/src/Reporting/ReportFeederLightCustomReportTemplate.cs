using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
    /// <summary>
    /// A light custom report template (light_custom_report_template table) with its non-date keys
    /// and fields, as fed to the reporting servers.
    /// </summary>
    public class ReportFeederLightCustomReportTemplate : BaseVersionedData, IEquatable<ReportFeederLightCustomReportTemplate>, IIsActive, IKey, IName
    {
        public const byte CurrentVersionValue = 1;

        private List<ReportFeederLightCustomReportTemplateNonDateKey> _listNonDateKeys = new List<ReportFeederLightCustomReportTemplateNonDateKey>();
        private List<ReportFeederLightCustomReportTemplateField> _listFields = new List<ReportFeederLightCustomReportTemplateField>();

        public ReportFeederLightCustomReportTemplate()
        {
        }

        /// <summary>
        /// A deleted template: only the id, inactive.
        /// </summary>
        public ReportFeederLightCustomReportTemplate(long id)
        {
            Id = id;
        }

        public ReportFeederLightCustomReportTemplate(LightCustomReportTemplate data)
        {
            Id = data.Id;
            Name = data.Name;
            ObjectTypeId = data.ObjectTypeId;
            ObjectId = data.ObjectId;
            ReportTypeId = data.ReportTypeId;
            ReportLevelId = data.ReportLevelId;
            ReportAggregationId = data.ReportAggregationId;
            TemplateBitFlags = data.TemplateBitFlags;
            // Any status other than Active, including unknown ones, gives an inactive template.
            IsActive = data.StatusTypeId == (byte)AvailableStatusType.Active;
            ChangeDate = data.ChangeDate;
        }

        public long Id { get; set; }

        public string Name { get; set; }

        public byte? ObjectTypeId { get; set; }

        public int? ObjectId { get; set; }

        public byte ReportTypeId { get; set; }

        public byte ReportLevelId { get; set; }

        public byte ReportAggregationId { get; set; }

        public int? TemplateBitFlags { get; set; }

        public bool IsActive { get; set; }

        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// The list is exposed directly, so items added through it skip the duplicate-id check in
        /// AddNonDateKey.
        /// </summary>
        public List<ReportFeederLightCustomReportTemplateNonDateKey> ListNonDateKeys => _listNonDateKeys;

        public List<ReportFeederLightCustomReportTemplateField> ListFields => _listFields;

        public int CountNonDateKeys => _listNonDateKeys.Count;

        public int CountFields => _listFields.Count;

        /// <summary>
        /// Id is boxed as a long.
        /// </summary>
        public object Key => Id;

        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Adds the key unless one with the same id is there already.
        /// </summary>
        public bool AddNonDateKey(LightCustomReportTemplateNonDateKey data)
        {
            // A second key with the same id is ignored and the first one kept; each call scans the
            // list.
            if (_listNonDateKeys.Exists(key => key.Id == data.Id))
                return false;
            _listNonDateKeys.Add(new ReportFeederLightCustomReportTemplateNonDateKey(data));
            return true;
        }

        /// <summary>
        /// Adds the field unless one with the same id is there already.
        /// </summary>
        public bool AddField(LightCustomReportTemplateField data)
        {
            if (_listFields.Exists(field => field.Id == data.Id))
                return false;
            _listFields.Add(new ReportFeederLightCustomReportTemplateField(data));
            return true;
        }

        /// <summary>
        /// Child lists are compared by count only, so templates whose keys or fields differ but
        /// number the same still compare equal.
        /// </summary>
        public bool Equals(ReportFeederLightCustomReportTemplate other)
        {
            return other != null
                && base.Equals(other)
                && Id == other.Id
                && string.Equals(Name, other.Name, StringComparison.Ordinal)
                && ObjectTypeId == other.ObjectTypeId
                && ObjectId == other.ObjectId
                && ReportTypeId == other.ReportTypeId
                && ReportLevelId == other.ReportLevelId
                && ReportAggregationId == other.ReportAggregationId
                && TemplateBitFlags == other.TemplateBitFlags
                && IsActive == other.IsActive
                && ChangeDate == other.ChangeDate
                && CountNonDateKeys == other.CountNonDateKeys
                && CountFields == other.CountFields;
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(Id);
            BinaryFileUtility.WriteVarString2(writer, Name);
            BinaryFileUtility.WriteNullable(writer, ObjectTypeId);
            BinaryFileUtility.WriteNullable(writer, ObjectId);
            writer.Write(ReportTypeId);
            writer.Write(ReportLevelId);
            writer.Write(ReportAggregationId);
            BinaryFileUtility.WriteNullable(writer, TemplateBitFlags);
            writer.Write(IsActive);
            BinaryFileUtility.WriteDateTime(writer, ChangeDate);
            BinaryFileUtility.WriteCollection4(writer, _listNonDateKeys);
            BinaryFileUtility.WriteCollection4(writer, _listFields);
            // The end-of-record marker goes after both lists; Read checks it last.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Fields are read in exactly the order Write emits them, starting with the base data, so
        /// any change to one method must be mirrored in the other.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            Id = reader.ReadInt64();
            Name = BinaryFileUtility.ReadVarString2(reader);
            // The read type must match the written one: ObjectTypeId is a nullable byte, ObjectId
            // and TemplateBitFlags nullable ints.
            ObjectTypeId = BinaryFileUtility.ReadNullableByte(reader);
            ObjectId = BinaryFileUtility.ReadNullableInt(reader);
            ReportTypeId = reader.ReadByte();
            ReportLevelId = reader.ReadByte();
            ReportAggregationId = reader.ReadByte();
            TemplateBitFlags = BinaryFileUtility.ReadNullableInt(reader);
            IsActive = reader.ReadBoolean();
            // A property cannot be passed by ref, hence the local; it starts at DateTime.MinValue.
            DateTime changeDate = DateTime.MinValue;
            BinaryFileUtility.ReadDateTime(reader, ref changeDate);
            ChangeDate = changeDate;
            BinaryFileUtility.ReadList4(reader, ref _listNonDateKeys);
            BinaryFileUtility.ReadList4(reader, ref _listFields);
            // If ReadList4 leaves either list null, it becomes an empty one so the counts, Add
            // calls and a later Write keep working.
            _listNonDateKeys ??= new List<ReportFeederLightCustomReportTemplateNonDateKey>();
            _listFields ??= new List<ReportFeederLightCustomReportTemplateField>();
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.TableKeyValueRecord("ID", Id);
            writer.TableKeyValueRecord("Name", Name);
            writer.TableKeyValueRecord("Is-Active?", IsActive);
            writer.TableKeyValueRecord("Report-Type-ID", ReportTypeId);
            writer.TableKeyValueRecord("Count-Non-Date-Keys", CountNonDateKeys);
            writer.TableKeyValueRecord("Count-Fields", CountFields);
            return writer.ToString();
        }
    }
}
