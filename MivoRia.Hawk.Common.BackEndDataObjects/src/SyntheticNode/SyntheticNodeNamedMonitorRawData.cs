/*
 * Extends a synthetic monitor result with a free-text name and passes the step name of step-level
 * raw data through to the caller. A name assigned through the Name property is trimmed and capped
 * at 1024 characters. The name is serialized after the base fields in binary, JSON and XML, and in
 * binary a separate version byte picks the string encoding. Randomization chooses that version
 * first and then a name length that suits it. Clone, Equals and Clear build on the base behaviour
 * and add the name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Represents a result of a single synthetic monitor run, which has a name.
    /// Its base properties represent a single monitor.
    /// </summary>
    public class SyntheticNodeNamedMonitorRawData : SyntheticNodeMonitorRawData,
        ICloneable, IEquatable<SyntheticNodeNamedMonitorRawData>, IRandomize
    {
        #region Constants

        /// <summary>
        /// Class name to be used with serialization classes such as JSON and others
        /// </summary>
        public const string ClassName = "SyntheticNodeNamedMonitorRawData";

        /// <summary>
        /// Current version number (value) of this class. Version names is used for identifying fields.
        /// </summary>
        public const byte CurrentVersionValueNamed = 2;
        
        public const string RandomizeVersionNamedKey = $"{ClassName}.Version";
        public const string RandomizeNameKeyV1 = $"{ClassName}.NameV1";
        public const string RandomizeNameKeyV2 = $"{ClassName}.NameV2";
        /// <summary>
        /// Computed from the three-character NameTruncationText constant, so it is 3.
        /// </summary>
        public static readonly int NameTruncationTextLength = NameTruncationText.Length;

        /// <summary>
        /// The limit includes the suffix: a 2000-character name becomes its first 1021 characters
        /// plus "...", which is 1024 in total.
        /// </summary>
        public const int MaxNameLength = 1024;

        public const string NameTruncationText = "...";

        /// <summary>
        /// The name is stored under "Request" both as a JSON key and as an XML element name.
        /// </summary>
        internal const string JsonSubKeyName = "Request";
        internal const string JsonSubKeyStepName = "StepName";

        private static readonly RandomizeParameter RandomizeVersionNamed =
            new RandomizeParameter(RandomizeVersionNamedKey, new long[] { CurrentVersionValueNamed });

        /// <summary>
        /// Names for version 1 are 16 to 32 characters long.
        /// </summary>
        private static readonly RandomizeParameter RandomizeNameV1 = new EnglishStringRandomizeParameter(
            RandomizeNameKeyV1, RandomizeStringCase.Mix, 16, 32);

        /// <summary>
        /// The upper bound is 1021 (1024 minus 3), so a random name fits under MaxNameLength and is
        /// not cut by truncation.
        /// </summary>
        private static readonly RandomizeParameter RandomizeNameV2 = new EnglishStringRandomizeParameter(
            RandomizeNameKeyV2, RandomizeStringCase.Mix, 16, MaxNameLength - NameTruncationTextLength);
        #endregion

        #region Private Fields

        private string _name;

        /// <summary>
        /// New objects start at version 2. Reading binary data replaces this with the stored byte.
        /// </summary>
        private byte _versionNamed = CurrentVersionValueNamed;

        #endregion

        #region Public Properties

        /// <summary>
        /// Null stays null. Any other value is trimmed and truncated by GetTruncatedName.
        /// </summary>
        public string Name { get { return _name; } set { _name = GetTruncatedName(value); } }

        /// <summary>
        /// Gets/sets the step name, only for synthetic test monitors (which have IRawStepData)
        /// </summary>
        public string StepName
        {
            // The step name lives on RawData, not on this object. It reads as null whenever
            // RawData is not step data.
            get { return (RawData as ISyntheticTestRawStepData)?.StepName; }
            set
            {
                // When RawData is not step data, the assignment is dropped silently.
                if (RawData is ISyntheticTestRawStepData rawStepData)
                { rawStepData.StepName = value; }
            }
        }

        public byte VersionNamed
        {
            get { return _versionNamed; }
            private set
            {
                // The value is checked against current version 2 by the shared helper before it is
                // stored.
                _versionNamed = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueNamed);
            }
        }

        #endregion

        #region Overrides of SyntheticNodeMonitorRawData

        public override byte CurrentVersion
        {
            // This is the value of the base CurrentVersion for this type. It is separate from
            // VersionNamed, which versions only the name block.
            get { return 5; }
        }

        #endregion

        #region Constructors 

        public SyntheticNodeNamedMonitorRawData()
        {
        }

        public SyntheticNodeNamedMonitorRawData(AvailableMonitorType monitorType)
            : base(monitorType)
        {
        }

        public SyntheticNodeNamedMonitorRawData(AvailableMonitorType monitorType, short syntheticLocationId, DateTime reportWindowUtc,
            int syntheticLocationIdSecondary = 0)
            : base(monitorType, syntheticLocationId, reportWindowUtc, syntheticLocationIdSecondary)
        {
        }

        public SyntheticNodeNamedMonitorRawData(AvailableMonitorType monitorType, short syntheticLocationId, DateTime reportWindowUtc,
            BaseSyntheticNodeRawData rawData, string name, int syntheticLocationIdSecondary = 0)
            : base(monitorType, syntheticLocationId, reportWindowUtc, rawData, syntheticLocationIdSecondary)
        {
            // Assigned through the property, so trimming and truncation apply.
            Name = name;
        }

        /// <summary>
        /// shallow copy constructor
        /// </summary>
        /// <param name="copyFrom"></param>
        public SyntheticNodeNamedMonitorRawData(SyntheticNodeNamedMonitorRawData copyFrom)
            : base(copyFrom)
        {
            // Only the name is copied here. _versionNamed keeps its default of 2 rather than the
            // source's value.
            _name = copyFrom._name;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// For example, "  abc  " becomes "abc". A 1500-character trimmed value becomes 1021
        /// characters plus "...". Surrounding whitespace is removed before the length check, so it
        /// never counts toward the limit.
        /// </summary>
        private static string GetTruncatedName(string value)
        {
            if(value == null)
            {return null;}

            // trim and truncate the name
            string truncatedName = value.Trim();
            if (truncatedName.Length > MaxNameLength)
            {
                truncatedName = truncatedName.Substring(0, MaxNameLength - NameTruncationTextLength) + NameTruncationText;
            }

            return truncatedName;
        }

        #endregion

        #region Static methods
        /// <summary>
        /// Starts from the base class's parameters for the given version, then lets
        /// RandomizeUtility apply the named-version key against current version 2.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> result = SyntheticNodeMonitorRawData.GetVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, result, CurrentVersionValueNamed, RandomizeVersionNamedKey);
        }

        /// <summary>
        /// Same chaining as GetVersionParameters, but based on the base class's webhook parameter
        /// set.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetDataWebhookVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> result = SyntheticNodeMonitorRawData.GetDataWebhookVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, result, CurrentVersionValueNamed, RandomizeVersionNamedKey);
        }
        #endregion

        #region Public methods

        public override object Clone()
        {
            // Shallow: the copy constructor shares whatever the base copy shares. The clone has
            // version 2, whatever VersionNamed the source holds.
            return new SyntheticNodeNamedMonitorRawData(this);
        }

        #region Implementation of IBinaryWriterNoEndOfRecord

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // The helper takes the field by ref and may change it. The branch below reads the
            // field after that call, so the written byte and the string encoding stay in step.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionNamed, CurrentVersionValueNamed));
            // Version 1 uses the VarString1 encoding. Every other version uses VarString2.
            // ReadNoEndOfRecord must mirror this order: base fields, version byte, then name.
            if (_versionNamed == 1)
            {
                BinaryFileUtility.WriteVarString1(writer, _name);
                return;
            }
            BinaryFileUtility.WriteVarString2(writer, _name);
        }

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // Set through the property so the byte is validated before it selects the decoder
            // below.
            VersionNamed = reader.ReadByte();
            if (_versionNamed == 1)
            {
                BinaryFileUtility.ReadVarString1(reader, ref _name);
                return;
            }
            BinaryFileUtility.ReadVarString2(reader, ref _name);
        }

        #endregion

        #region Implementation of IJsonReaderWriter

        public override void WriteNoMonitorData(IDictionary<string, JsonObject> dictionary)
        {
            base.WriteNoMonitorData(dictionary);
            // The name key is written even when the name is null. The step name is added only when
            // it is non-empty.
            dictionary[JsonSubKeyName] = new JsonObject(_name);
            string stepName = StepName;
            if (!string.IsNullOrEmpty(stepName))
            { dictionary[JsonSubKeyStepName] = new JsonObject(stepName); }
        }

        public override void Read(JsonObject reader)
        {
            // Reads only Name at this level. StepName is read by ReadNoMonitorData.
            base.Read(reader);
            IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;
            if (dictionary == null)
            { return; }

            // Missing or non-string values leave the current Name unchanged.
            if (dictionary.TryGetValue(JsonSubKeyName, out JsonObject field) && field.IsString)
            {
                Name = field.StringObject;
            }
        }

        public override void ReadNoMonitorData(JsonObject reader)
        {
            // A non-dictionary JSON value returns early, and the base read is skipped as well.
            IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;
            if (dictionary == null)
            { return; }
            ReadNoMonitorData(dictionary);
        }

        public override void ReadNoMonitorData(IDictionary<string, JsonObject> dictionary)
        {
            base.ReadNoMonitorData(dictionary);
            if (dictionary.TryGetValue(JsonSubKeyName, out JsonObject field) && field.IsString)
            {
                Name = field.StringObject;
            }

            if (dictionary.TryGetValue(JsonSubKeyStepName, out field) && field.IsString)
            {
                // This only takes effect if RawData already holds step data at this point.
                StepName = field.StringObject;
            }
        }

        #endregion

        #region Implementation of IXmlReaderWriter

        public override void WriteNoMonitorData(XmlNode parent, XmlDocument document)
        {
            base.WriteNoMonitorData(parent, document);
            // XML omits a null name or step name entirely. An empty step name is still written
            // here, whereas JSON skips it.
            if (_name != null)
            {
                XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyName, _name);
            }

            string stepName = StepName;
            if (stepName != null)
            {
                XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyStepName, stepName);
            }
        }

        public override void ReadNoMonitorData(XmlNode parent)
        {
            base.ReadNoMonitorData(parent);

            // A missing element leaves the value unchanged. An empty element sets the empty
            // string.
            XmlNode node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyName);
            if (node != null)
            {
                Name = node.InnerText;
            }


            node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyStepName);
            if (node != null)
            {
                StepName = node.InnerText;
            }
        }

        #endregion

        #region Implementation of IEquatable<SyntheticNodeNamedMonitorRawData>

        public bool Equals(SyntheticNodeNamedMonitorRawData other)
        {
            // Version bytes are compared only when at least one side was read from binary. Two
            // objects built in memory with different VersionNamed values are equal if their names
            // and base data match.
            bool result = base.Equals(other) &&
                          (!_isReadFromBinary && !other._isReadFromBinary || _versionNamed.Equals(other._versionNamed)) &&
                          string.Equals(_name, other._name);
            return result;
        }

        #endregion

        #region Implementation of IRandomize

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // The version must be chosen first, because it decides which name parameter is used
            // below.
            VersionNamed = parameters.RandomByte(RandomizeVersionNamed);

            Name = parameters.RandomString(VersionNamed == 1 ? RandomizeNameV1 : RandomizeNameV2);
        }

        #endregion

        #endregion

        #region Overrides

        /// <summary>
        /// Clears the internal data. It is not guaranteed to actually free memory for classes. 
        /// However, it will allow to properly reuse the object.
        /// If there is any nested data objects used within the class, this call will be executed on them. 
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            // VersionNamed is not reset, so a reused object keeps its last version.
            _name = null;
        }

        /// <summary>
        /// Returns HTML content for reporting/logging
        /// </summary>
        /// <returns></returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            // "&nbsp;" fills the cell when a value is null. The name and step rows come before the
            // base content.
            writer.TableKeyValueRecord("Name", _name ?? "&nbsp;");
            writer.TableKeyValueRecord(JsonSubKeyStepName, StepName ?? "&nbsp;");
            writer.Append(base.GetMonitorContent(format));
            return writer.ToString();
        }
        #endregion
    }
}
