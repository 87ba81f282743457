/*
 * Extends synthetic node monitor raw data with a trimmed, length-capped name and a step name that
 * is stored on the wrapped raw data, and carries both through binary, JSON and XML serialization
 * and an HTML summary. In binary form the base record comes first, then a separate version byte
 * for the named section, then the name encoded by the string format of that version. Each override
 * calls the base implementation first and then handles its own fields, so reads consume data in
 * the order writes produced it. Randomizing picks the named version before the name, because the
 * name generator's length limit depends on that version.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public class SyntheticNodeNamedMonitorRawData : SyntheticNodeMonitorRawData, IEquatable<SyntheticNodeNamedMonitorRawData>
    {
        #region Members

        public const string ClassName = "SyntheticNodeNamedMonitorRawData";

        /// <summary>
        /// Versions only the named section, independently of the record-wide CurrentVersion, and
        /// selects how the name is encoded in binary.
        /// </summary>
        public const byte CurrentVersionValueNamed = 2;

        #region Randomize Key Names

        public const string RandomizeVersionNamedKey = "SyntheticNodeNamedMonitorRawData.Version";
        public const string RandomizeNameKeyV1 = "SyntheticNodeNamedMonitorRawData.NameV1";
        public const string RandomizeNameKeyV2 = "SyntheticNodeNamedMonitorRawData.NameV2";

        #endregion

        public const int MaxNameLength = 1024;
        /// <summary>
        /// Because NameTruncationText is a const, its value of three characters is available here
        /// even though it is declared below.
        /// </summary>
        public static readonly int NameTruncationTextLength = NameTruncationText.Length;
        public const string NameTruncationText = "...";

        private string _name;
        /// <summary>
        /// New instances start at the current version, so they write the name in the version 2
        /// string format unless reading or randomizing changes this.
        /// </summary>
        private byte _versionNamed = CurrentVersionValueNamed;

        #endregion


        #region Randomize Parameters

        private static readonly RandomizeParameter RandomizeVersionNamed = new RandomizeParameter(RandomizeVersionNamedKey, new long[] { CurrentVersionValueNamed });

        private static readonly RandomizeParameter RandomizeNameV1 = new EnglishStringRandomizeParameter(RandomizeNameKeyV1, RandomizeStringCase.Sentence, 16, 32);
        /// <summary>
        /// The upper bound is 1024 - 3 = 1021, so a randomized version 2 name already fits and the
        /// Name setter never has to truncate it.
        /// </summary>
        private static readonly RandomizeParameter RandomizeNameV2 = new EnglishStringRandomizeParameter(RandomizeNameKeyV2, RandomizeStringCase.Sentence, 16, MaxNameLength - NameTruncationTextLength);

        #endregion

        #region Properties

        public string Name
        {
            get { return _name; }
            // Every assignment through the property is trimmed and capped, including those made by
            // the readers and Randomize.
            set { _name = GetTruncatedName(value); }
        }

        public string StepName
        {
            // The step name exists only when RawData implements ISyntheticTestRawStepData;
            // otherwise the getter returns null and the setter discards the value.
            get { return (RawData as ISyntheticTestRawStepData)?.StepName; }
            set { if (RawData is ISyntheticTestRawStepData o) o.StepName = value; }
        }

        public byte VersionNamed
        {
            get { return _versionNamed; }
            // Private so that only binary reading and Randomize set it, each time after checking
            // it against the highest supported version.
            private set { _versionNamed = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueNamed); }
        }

        public override byte CurrentVersion { get { return 5; } }

        #endregion

        #region Constructors
        public SyntheticNodeNamedMonitorRawData()
        {
        }

        public SyntheticNodeNamedMonitorRawData(AvailableMonitorType monitorType)
            : base(monitorType)
        {
        }

        public SyntheticNodeNamedMonitorRawData(AvailableMonitorType monitorType, short syntheticLocationId, DateTime reportWindowUtc, int syntheticLocationIdSecondary = 0)
            : base(monitorType, syntheticLocationId, reportWindowUtc, syntheticLocationIdSecondary)
        {
        }

        public SyntheticNodeNamedMonitorRawData(AvailableMonitorType monitorType, short syntheticLocationId, DateTime reportWindowUtc, BaseSyntheticNodeRawData rawData, string name, int syntheticLocationIdSecondary = 0)
            : base(monitorType, syntheticLocationId, reportWindowUtc, rawData, syntheticLocationIdSecondary)
        {
            Name = name;
        }

        public SyntheticNodeNamedMonitorRawData(SyntheticNodeNamedMonitorRawData copyFrom)
            : base(copyFrom)
        {
            // Copies the field directly because the source name has already been trimmed and
            // capped.
            _name = copyFrom._name;
        }

        #endregion

        /// <summary>
        /// Trims first, then caps at 1024 characters; for example a 1030-character trimmed name
        /// becomes its first 1021 characters plus "...", exactly 1024, while a name of 1024
        /// characters stays unchanged and a whitespace-only name becomes empty.
        /// </summary>
        private static string GetTruncatedName(string value)
        {
            if (value == null) return null;
            var truncatedValue = value.Trim();
            if (truncatedValue.Length > MaxNameLength)
                truncatedValue = truncatedValue.Substring(0, MaxNameLength - NameTruncationTextLength) + NameTruncationText;
            return truncatedValue;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            var rootParameters = SyntheticNodeMonitorRawData.GetVersionParameters(version, parameters);
            // Builds the parameters of the base class first, then adds the named-section version
            // key to the same set.
            return RandomizeUtility.GetVersionParameters(version, rootParameters, CurrentVersionValueNamed, RandomizeVersionNamedKey);
        }
        public static IDictionary<string, RandomizeParameter> GetDataWebhookVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            var rootParameters = SyntheticNodeMonitorRawData.GetDataWebhookVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, rootParameters, CurrentVersionValueNamed, RandomizeVersionNamedKey);
        }

        #region IO
        public override object Clone()
        {
            return new SyntheticNodeNamedMonitorRawData(this);
        }

         public override void WriteNoEndOfRecord(System.IO.BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // The validated version byte is written first and then used to choose the string
            // format, so the reader can pick the matching decoder.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionNamed, CurrentVersionValueNamed));
            if (_versionNamed == 1)
                BinaryFileUtility.WriteVarString1(writer, _name);
            else
                BinaryFileUtility.WriteVarString2(writer, _name);
        }

         public override void ReadNoEndOfRecord(System.IO.BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // Must read in the same order as WriteNoEndOfRecord: base fields, then the version
            // byte, then the name.
            VersionNamed = reader.ReadByte();
            if (_versionNamed == 1)
                BinaryFileUtility.ReadVarString1(reader, ref _name);
            else
                BinaryFileUtility.ReadVarString2(reader, ref _name);
        }

        public override void WriteNoMonitorData(IDictionary<string, JsonObject> dictionary)
        {
            base.WriteNoMonitorData(dictionary);
            // The name key is written even when the name is null, while the step name key is
            // skipped when it is null or empty.
            dictionary[JsonSubKeyName] = new JsonObject(_name);

            string stepName = StepName;
            if (!string.IsNullOrEmpty(stepName)) dictionary[JsonSubKeyStepName] = new JsonObject(stepName);
        }

        public override void Read(JsonObject reader)
        {
            base.Read(reader);
            var dictionary = reader.DictionaryObject;
            if (dictionary == null) return;
            // Goes through the Name setter, so a name read from JSON is trimmed and capped too; a
            // missing or non-string value leaves the current name in place.
            if (dictionary.TryGetValue(JsonSubKeyName, out var nameObject) && nameObject.IsString) Name = nameObject.StringObject;
        }

        public override void ReadNoMonitorData(JsonObject reader)
        {
            var dictionary = reader.DictionaryObject;
            if (dictionary == null) return;
            // Hands off to the dictionary overload so both JSON entry points share the same field
            // handling.
            ReadNoMonitorData(dictionary); 
        }

        public override void ReadNoMonitorData(IDictionary<string, JsonObject> dictionary)
        {
            base.ReadNoMonitorData(dictionary);
            if (dictionary.TryGetValue(JsonSubKeyName, out var nameObject) && nameObject.IsString) Name = nameObject.StringObject;
            // The step name runs after the base read and is kept only when RawData implements the
            // step interface at that point.
            if (dictionary.TryGetValue(JsonSubKeyStepName, out var stepNameObject) && stepNameObject.IsString) StepName = stepNameObject.StringObject;
        }

        public override void WriteNoMonitorData(System.Xml.XmlNode parent, System.Xml.XmlDocument document)
        {
            base.WriteNoMonitorData(parent, document);
            // Unlike the JSON writer, XML output omits the name element when the name is null.
            if (_name != null) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyName, _name);
            string stepName = StepName;
            if (stepName != null) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyStepName, stepName);
        }

        public override void ReadNoMonitorData(System.Xml.XmlNode parent)
        {
            base.ReadNoMonitorData(parent);
            var node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyName);
            if (node != null) Name = node.InnerText;
            node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyStepName);
            if (node != null) StepName = node.InnerText;
        }
        #endregion

        public bool Equals(SyntheticNodeNamedMonitorRawData other)
        {
            // The named-section versions are ignored only when neither instance was read from
            // binary; when either one was, the versions must match as well.
            var equal = base.Equals(other) 
                       && (!_isReadFromBinary && !other._isReadFromBinary || _versionNamed.Equals(other._versionNamed))
                       && string.Equals(_name, other._name);
            return equal;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // The version is drawn first because the next line picks a name generator of the
            // matching length.
            VersionNamed = RandomizeUtility.RandomByte(parameters, RandomizeVersionNamed);
            Name = RandomizeUtility.RandomString(parameters, _versionNamed == 1 ? RandomizeNameV1 : RandomizeNameV2);
        }

        public override void Clear()
        {
            base.Clear();
            // Only the name is reset; the named-section version keeps its value.
            _name = null;
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // A non-breaking space stands in for a missing value so the table cell is not empty;
            // both rows come before the base content.
            writer.TableKeyValueRecord("Name", _name ?? "&nbsp;");
            writer.TableKeyValueRecord(JsonSubKeyStepName, StepName ?? "&nbsp;");
            writer.Append(base.GetMonitorContent(format));

            return writer.ToString();
        }
        /// <summary>
        /// One key name serves as both the JSON key and the XML element name for Name.
        /// </summary>
        internal const string JsonSubKeyName = "Request"; 
        internal const string JsonSubKeyStepName = "StepName";
    }
}
