/*
 * Holds one JavaScript console error for a synthetic node: line number, error code, message,
 * script URL and a repeat count stored one below the reported count. It converts between XML, a
 * REST-style JSON dictionary, a compact JSON array, a binary stream, CSV and HTML monitor rows,
 * and can also clone, compare and randomize itself. The XML and dictionary forms add one to the
 * count on write and subtract one on read. The binary, JSON array, CSV and monitor output use the
 * stored value. Version 2 adds the URL; the version-1 binary and array forms omit it, and their
 * readers reset it to null.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Xml;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// SyntheticNode Script Error Metric JavaScript console.log() message of type 'Error'.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SyntheticNodeScriptErrorMetric : BaseVersionedData
        , ICloneable
        , IEquatable<SyntheticNodeScriptErrorMetric>
        , IJsonReaderWriter
        , IJsonReader
        , IJsonWriter
        , IKey
        , IRandomize
    {
        public const byte CurrentVersionValue = 2;

        public const string RestApiCountKey = "Count";
        public const string RestApiLineNumberKey = "LineNumber";
        public const string RestApiCodeKey = "Code";
        public const string RestApiMessageKey = "Message";
        public const string RestApiUrlKey = "URL";

        /// <summary>
        /// Stored one below the reported count, so 0 corresponds to a reported Count of 1.
        /// </summary>
        private byte _countRepeats;
        private int _lineNumber;
        private int _errorCode;
        private String _errorMessage;
        private String _url;

        /// <summary>
        /// Unlike the other client data objects, this value is MINUS ONE from the value reported by the Rest API.
        /// </summary>
        [DataMember]
        public byte CountRepeats
        {
            get { return _countRepeats; }

            set { _countRepeats = value; }
        }
        /// <summary>
        /// JavaScript console.log() Error Code.
        /// </summary>
        [DataMember]
        public int ErrorCode
        {
            get { return _errorCode; }

            set { _errorCode = value; }
        }
        /// <summary>
        /// JavaScript console.log() Error Message.
        /// </summary>
        [DataMember]
        public String ErrorMessage
        {
            get { return _errorMessage; }

            // The setter passes the value, 255 and the randomize key to ConfigParameter.SetMember.
            // The XML, binary and JSON dictionary readers assign the field directly and bypass it.
            set { ConfigParameter.SetMember(ref _errorMessage, value, 255, RandomizeErrorMessageKey, 0); }
        }
        /// <summary>
        /// JavaScript line number.
        /// </summary>
        [DataMember]
        public int LineNumber
        {
            get { return _lineNumber; }

            set { _lineNumber = value; }
        }
        /// <summary>
        /// JavaScript file URL.
        /// </summary>
        [DataMember]
        [SuppressMessage("Microsoft.Design", "CA1056")]
        public String Url
        {
            get { return _url; }

            // Goes through the same ConfigParameter.SetMember route as ErrorMessage.
            set { ConfigParameter.SetMember(ref _url, value, 255, RandomizeUrlKey, 0); }
        }
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }
        #region Json Serialized/Deserialized
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public virtual int JsonSize
        {
            // Array length for the current Version: 5 slots up to version 1, and 6 once the URL
            // slot exists.
            get { return Version <= (byte)1 ? 5 : 6; }
        }
        #endregion
        #region IKey Members
        public object Key
        {
            get { return String.Format(CultureInfo.InvariantCulture, "{0},{1}", _lineNumber, _errorCode); }
        }
        #endregion
        public SyntheticNodeScriptErrorMetric()
        {
        }
        /// <summary>
        /// Leaves the URL null.
        /// </summary>
        public SyntheticNodeScriptErrorMetric(int lineNumber, int errorCode, String errorMessage)
            : this(lineNumber, errorCode, errorMessage, null)
        {
        }
        /// <summary>
        /// Message and URL are set through their property setters, not by writing the fields
        /// directly.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1054")]
        public SyntheticNodeScriptErrorMetric(int lineNumber, int errorCode, String errorMessage, String url)
        {
            _lineNumber = lineNumber;
            _errorCode = errorCode;
            ErrorMessage = errorMessage;
            Url = url;
        }
        /// <summary>
        /// Copies Version and every field; the strings are shared, which is harmless because
        /// strings are immutable.
        /// </summary>
        public SyntheticNodeScriptErrorMetric(SyntheticNodeScriptErrorMetric copyFrom)
        {
            Version = copyFrom.Version;
            _countRepeats = copyFrom._countRepeats;
            _errorCode = copyFrom._errorCode;
            _errorMessage = copyFrom._errorMessage;
            _lineNumber = copyFrom._lineNumber;
            _url = copyFrom._url;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        [SuppressMessage("Microsoft.Design", "CA1024")]
        public static String GetCsvHeader()
        {
            // Column order matches GetCsvData.
            return "Line,Error-Code,Repeats,Message,URL\r\n";
        }
        #region BaseVersionedData Members
        public override String ToString()
        {
            // Null strings print as empty quotes.
            return String.Format(CultureInfo.InvariantCulture, "line={0}, code={1}, repeats={2}, msg=\"{3}\", url=\"{4}\"",
                _lineNumber, _errorCode, _countRepeats, _errorMessage != null ? _errorMessage : String.Empty, _url != null ? _url : String.Empty);
        }
        #region XmlReaderWriter
        /// <summary>
        /// Writes the REST-style count as the stored value plus one, so a stored 2 appears as Count
        /// 3.
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);
            XmlUtility.GetXmlNodeForWritingValue(parent, document, RestApiCountKey, _countRepeats + 1);
            XmlUtility.GetXmlNodeForWritingValue(parent, document, RestApiLineNumberKey, _lineNumber);
            XmlUtility.GetXmlNodeForWritingValue(parent, document, RestApiMessageKey, _errorMessage);
            XmlUtility.GetXmlNodeForWritingValue(parent, document, RestApiCodeKey, _errorCode);
            XmlUtility.GetXmlNodeForWritingValue(parent, document, RestApiUrlKey, _url);
        }
        public override void Read(XmlNode parent)
        {
            base.Read(parent);

            XmlNode node = XmlUtility.GetXmlNodeForReading(parent, RestApiCountKey);
            if (node != null)
            {
                // Converts back to the stored form, so a Count node of 3 becomes 2. A missing node
                // leaves the current field value untouched, here and for every key below.
                _countRepeats = unchecked((byte)Math.Min((int)byte.MaxValue, XmlUtility.GetXmlNodeByte(node) - 1));
            }

            node = XmlUtility.GetXmlNodeForReading(parent, RestApiLineNumberKey);
            if (node != null)
            {
                _lineNumber = XmlUtility.GetXmlNodeInt(node);
            }

            node = XmlUtility.GetXmlNodeForReading(parent, RestApiCodeKey);
            if (node != null)
            {
                _errorCode = XmlUtility.GetXmlNodeInt(node);
            }

            node = XmlUtility.GetXmlNodeForReading(parent, RestApiMessageKey);
            if (node != null)
            {
                _errorMessage = XmlUtility.GetXmlNodeString(node);
            }

            node = XmlUtility.GetXmlNodeForReading(parent, RestApiUrlKey);
            if (node != null)
            {
                _url = XmlUtility.GetXmlNodeString(node);
            }
        }
        #endregion
        #region BinaryFileReaderWriter
        /// <summary>
        /// Runs after the base data. The order is line, repeats, code, message, then the URL only
        /// above version 1, and it must match Read.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(_lineNumber);
            writer.Write(_countRepeats);
            writer.Write(_errorCode);
            BinaryFileUtility.WriteVarString1(writer, _errorMessage);

            if (Version > 1)
            {
                BinaryFileUtility.WriteVarString1(writer, _url);
            }
        }
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            _lineNumber = reader.ReadInt32();
            _countRepeats = reader.ReadByte();
            _errorCode = reader.ReadInt32();
            BinaryFileUtility.ReadVarString1(reader, ref _errorMessage);

            // Cleared first so a version-1 record does not keep a URL from earlier contents.
            _url = null;
            if (Version > 1)
            {
                BinaryFileUtility.ReadVarString1(reader, ref _url);
            }
        }
        #endregion
        #region IJsonReaderWriter
        /// <summary>
        /// The array order is version, line, repeats, code, message and URL, with repeats as stored
        /// rather than plus one. Version 1 yields five slots and later versions six.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            List<JsonObject> json = new List<JsonObject>(JsonSize);

            json.Add(new JsonObject(Version));
            json.Add(new JsonObject(_lineNumber));
            json.Add(new JsonObject(_countRepeats));
            json.Add(new JsonObject(_errorCode));
            json.Add(new JsonObject(_errorMessage));

            if (Version > 1)
            {
                json.Add(new JsonObject(_url));
            }

            writer = new JsonObject(json);
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);
            // Count is added as the stored value plus one. That sum runs from 1 to 256, so unlike
            // the other entries it never equals its 0 default.
            JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);

            // Check the default parameter value to avoid writing default values.
            builder.AddEntry(RestApiLineNumberKey, _lineNumber, 0).AddEntry(RestApiCodeKey, _errorCode, 0)
                .AddEntry(RestApiMessageKey, _errorMessage).AddEntry(RestApiCountKey, _countRepeats + 1, 0).AddEntry(RestApiUrlKey, _url);
        }
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);
            JsonDeserializer deserializer = new JsonDeserializer(reader);

            // Reverses the plus-one applied on write, so Count 1 becomes 0.
            _countRepeats = (byte)(deserializer.GetByte(RestApiCountKey) - 1);
            _errorCode = deserializer.GetInt(RestApiCodeKey);
            _lineNumber = deserializer.GetInt(RestApiLineNumberKey);
            _errorMessage = deserializer.GetString(RestApiMessageKey);
            _url = deserializer.GetString(RestApiUrlKey);
        }

        /// <summary>
        /// Validates against five slots so Version can be read, then validates again against
        /// JsonSize for that version before reading the rest.
        /// </summary>
        public void Read(JsonObject reader)
        {
            reader.ValidateArray(5);

            IList<JsonObject> json = reader.ArrayObject;
            int jsonIndex = 0;
            Version = unchecked((byte)json[jsonIndex++].IntegerObject);
            reader.ValidateArray(JsonSize);

            _lineNumber = (int)json[jsonIndex++].IntegerObject;
            _countRepeats = (byte)json[jsonIndex++].IntegerObject;
            _errorCode = (int)json[jsonIndex++].IntegerObject;
            // Here the message and URL pass through their property setters, unlike the other
            // readers.
            ErrorMessage = json[jsonIndex++].StringObject;

            _url = null;
            if (Version > (byte)1)
            {
                Url = json[jsonIndex++].StringObject;
            }
        }
        #endregion

        #region IMonitorRecord Members
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // Column order must match the cells written by GetMonitorContent.
            writer.Table().Tr().Th("Line-#").Th("Repeats").Th("Error-Code").Th("Error-Message").Th(RestApiUrlKey).TrEnd();

            return writer.ToString();
        }
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // Message and URL are HTML-encoded; null ones render as a non-breaking space.
            writer.Tr().Td(_lineNumber).Td(_countRepeats).Td(_errorCode).Td(_errorMessage != null ? WebUtility.HtmlEncode(_errorMessage) : "&nbsp;").Td(_url != null ? WebUtility.HtmlEncode(_url) : "&nbsp;").TrEnd();

            return writer.ToString();
        }
        #endregion
        #endregion
        #region ICloneable Members
        public object Clone()
        {
            return new SyntheticNodeScriptErrorMetric(this);
        }
        #endregion
        #region IEquatable<SyntheticNodeScriptErrorMetric> Members
        /// <summary>
        /// Also requires base.Equals to agree. The strings compare by ordinal value, and null
        /// equals only null.
        /// </summary>
        public bool Equals(SyntheticNodeScriptErrorMetric other)
        {
            bool equal = base.Equals(other) && _countRepeats.Equals(other._countRepeats)
                && _lineNumber.Equals(other._lineNumber) && _errorCode.Equals(other._errorCode) && String.Equals(_errorMessage, other._errorMessage)
                && String.Equals(_url, other._url);

            return equal;
        }
        #endregion
        #region IRandomize Members
        static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (uint)CurrentVersionValue);

        public const String RandomizeVersionKey = "SyntheticNodeScriptErrorMetric.Version";
        // WARNING: CountRepeats is Val-1
        public const String RandomizeCountRepeatsKey = "SyntheticNodeScriptErrorMetric.CountRepeats";
        public const String RandomizeErrorCodeKey = "SyntheticNodeScriptErrorMetric.ErrorCode";
        public const String RandomizeErrorMessageKey = "SyntheticNodeScriptErrorMetric.ErrorMessage";
        public const String RandomizeLineNumberKey = "SyntheticNodeScriptErrorMetric.LineNumber";
        public const String RandomizeUrlKey = "SyntheticNodeScriptErrorMetric.Url";
        // WARNING: CountRepeats is Val-1
        static readonly RandomizeParameter RandomizeCountRepeats = new RandomizeParameter(RandomizeCountRepeatsKey, 0, 2);
        static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, 1, 5);
        static readonly RandomizeParameter RandomizeErrorMessage = new EnglishStringRandomizeParameter(RandomizeErrorMessageKey, RandomizeStringCase.Mixed, 8, 24);
        static readonly RandomizeParameter RandomizeLineNumber = new RandomizeParameter(RandomizeLineNumberKey, 1, 1000);
        static readonly RandomizeParameter RandomizeUrl = new EnglishStringRandomizeParameter(RandomizeUrlKey, RandomizeStringCase.Lower, 8, 24);

        private const int JsonSizeV1 = 5;
        private const int JsonSizeV2 = 6;

        /// <summary>
        /// Version is drawn first because it decides whether a URL is generated; for version 1 the
        /// URL stays null.
        /// </summary>
        public void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _countRepeats = RandomizeUtility.RandomByte(parameters, RandomizeCountRepeats);
            _lineNumber = RandomizeUtility.RandomInt(parameters, RandomizeLineNumber);
            _errorCode = RandomizeUtility.RandomInt(parameters, RandomizeErrorCode);
            ErrorMessage = RandomizeUtility.RandomString(parameters, RandomizeErrorMessage);

            _url = null;
            if (Version > 1)
            {
                // Random lower-case text is appended to a fixed sample host path and stored
                // through the Url setter.
                Url = String.Format(CultureInfo.InvariantCulture, "http://www.sample-site.example/{0}", RandomizeUtility.RandomString(RandomizeUrl));
            }
        }
        #endregion
        #region MonitorQueryCsv
        [SuppressMessage("Microsoft.Design", "CA1024")]
        public String GetCsvData()
        {
            return String.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}",
                _lineNumber, _errorCode, _countRepeats,
                _errorMessage != null ? TextFile.EscapeString(_errorMessage, ',', '"') : String.Empty,
                _url != null ? TextFile.EscapeString(_url, ',', '"') : String.Empty);
        }
        #endregion
    }
}
