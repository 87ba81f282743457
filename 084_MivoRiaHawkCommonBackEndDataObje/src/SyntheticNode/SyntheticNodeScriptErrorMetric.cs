/*
 * Holds one error record (line number, error code, message, URL and a repeat count) and converts
 * it to and from XML nodes, a binary stream, a positional JSON array, a keyed JSON dictionary, an
 * HTML monitor row and a CSV line. Version decides the layout: above 1, the URL is added to the
 * binary stream and the JSON array, and both readers null the URL before checking the version. In
 * memory the repeat count starts at zero, but the XML and keyed JSON forms carry it plus one, and
 * their readers subtract one. Randomize builds test instances from parameter dictionaries keyed by
 * the Randomize*Key constants.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable]
    [DataContract]
    public class SyntheticNodeScriptErrorMetric : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeScriptErrorMetric>, IJsonReaderWriter, IKey, IRandomize
    {
        #region Fields

        /// <summary>
        /// Repeats are held from zero, so a byte covers 0 to 255; the XML and keyed JSON forms
        /// store this value plus one, while the binary, JSON array, HTML and CSV forms store it as
        /// is.
        /// </summary>
        private byte _countRepeats;
        private int _lineNumber;
        private int _errorCode;
        private string _errorMessage;
        private string _url;

        #endregion

        #region Constructors

        public SyntheticNodeScriptErrorMetric()
        {
        }

        /// <summary>
        /// Delegates with a null URL, which matches a record whose version has no URL.
        /// </summary>
        public SyntheticNodeScriptErrorMetric(int lineNumber, int errorCode, string errorMessage) : this(lineNumber, errorCode, errorMessage, null)
        {
        }

        public SyntheticNodeScriptErrorMetric(int lineNumber, int errorCode, string errorMessage, string url)
        {
            // Line number and code go straight to the fields, while message and URL go through
            // their property setters and so through ConfigParameter.SetMember with a limit
            // argument of 255.
            _lineNumber = lineNumber;
            _errorCode = errorCode;
            ErrorMessage = errorMessage;
            Url = url;
        }

        public SyntheticNodeScriptErrorMetric(SyntheticNodeScriptErrorMetric copyFrom)
        {
            // Copies fields directly and skips the SetMember setters, so the copy keeps the stored
            // strings unchanged; since strings are immutable, sharing the references is enough for
            // Clone.
            Version = copyFrom.Version;
            _countRepeats = copyFrom._countRepeats;
            _errorCode = copyFrom._errorCode;
            _errorMessage = copyFrom._errorMessage;
            _lineNumber = copyFrom._lineNumber;
            _url = copyFrom._url;
        }
        #endregion

        #region Properties

        public const byte CurrentVersionValue = 2;

        [DataMember]
        public byte CountRepeats
        {
            get => _countRepeats;
            set => _countRepeats = value;
        }

        [DataMember]
        public int ErrorCode
        {
            get => _errorCode;
            set => _errorCode = value;
        }

        [DataMember]
        public string ErrorMessage
        {
            get => _errorMessage;
            // The JSON array reader and Randomize assign through this setter, while the XML,
            // binary and keyed JSON readers write _errorMessage directly and skip SetMember.
            set => ConfigParameter.SetMember(ref _errorMessage, value, 255, RandomizeErrorMessageKey, ConfigParameter.SetMemberOptions.None);
        }

        [DataMember]
        public int LineNumber
        {
            get => _lineNumber;
            set => _lineNumber = value;
        }

        [DataMember]
        public string Url
        {
            get => _url;
            // As with ErrorMessage, only the JSON array reader and Randomize reach this setter;
            // the other readers assign _url directly.
            set => ConfigParameter.SetMember(ref _url, value, 255, RandomizeUrlKey, ConfigParameter.SetMemberOptions.None);
        }
        #endregion

        #region Read / Write configuration

        #region Versioning

        /// <summary>
        ///     Gets the current version of this class. IO subclasses should override this method to describe the information
        ///     version.
        /// </summary>
        /// <returns>The current version of this class.</returns>
        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Element count of the JSON array form: version, line, repeats, code and message make 5,
        /// and versions above 1 add the URL for 6.
        /// </summary>
        public virtual int JsonSize => Version > 1 ? JsonSizeV2 : JsonSizeV1;

        #endregion

        #region Keys

        public object Key => string.Format(CultureInfo.InvariantCulture, "{0},{1}", _lineNumber, _errorCode);

        #endregion

        public const string RestApiCountKey       = "Count";
        public const string RestApiLineNumberKey  = "LineNumber";
        public const string RestApiCodeKey        = "Code";
        public const string RestApiMessageKey     = "Message";
        public const string RestApiUrlKey         = "URL";

        /// <summary>
        /// Forwards to RandomizeUtility with this class's current version and version key so
        /// callers get parameters suited to a given version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Defaults used when the dictionary has no override: version fixed at the current one,
        /// repeats between 0 and 2, codes between 1 and 5, lines between 1 and 1000, strings of 8
        /// to 24 letters.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion       = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeCountRepeats  = new RandomizeParameter(RandomizeCountRepeatsKey, 0L, 2L);
        private static readonly RandomizeParameter RandomizeErrorCode     = new RandomizeParameter(RandomizeErrorCodeKey, 1L, 5L);
        private static readonly RandomizeParameter RandomizeErrorMessage  = new EnglishStringRandomizeParameter(RandomizeErrorMessageKey, RandomizeStringCase.AnyCase, 8, 24);
        private static readonly RandomizeParameter RandomizeLineNumber    = new RandomizeParameter(RandomizeLineNumberKey, 1L, 1000L);
        private static readonly RandomizeParameter RandomizeUrl           = new EnglishStringRandomizeParameter(RandomizeUrlKey, RandomizeStringCase.Lowercase, 8, 24);
        #endregion

        public const string RandomizeVersionKey       = "SyntheticNodeScriptErrorMetric.Version";
        public const string RandomizeCountRepeatsKey  = "SyntheticNodeScriptErrorMetric.CountRepeats";
        public const string RandomizeErrorCodeKey     = "SyntheticNodeScriptErrorMetric.ErrorCode";
        public const string RandomizeErrorMessageKey  = "SyntheticNodeScriptErrorMetric.ErrorMessage";
        public const string RandomizeLineNumberKey    = "SyntheticNodeScriptErrorMetric.LineNumber";
        public const string RandomizeUrlKey           = "SyntheticNodeScriptErrorMetric.Url";

        /// <summary>
        /// Array lengths per version, used by Write to size the list and by Read(JsonObject) to
        /// check input.
        /// </summary>
        private const int JsonSizeV1 = 5;
        private const int JsonSizeV2 = 6;

        /// <summary>
        ///     Returns a string representation for this instance.
        /// </summary>
        /// <returns>A string representation this class instance.</returns>
        public override string ToString()
        {
            // Null message or URL prints as an empty quoted string.
            return string.Format(CultureInfo.InvariantCulture, "line={0}, code={1}, repeats={2}, msg=\"{3}\", url=\"{4}\"", _lineNumber, _errorCode, _countRepeats, _errorMessage ?? string.Empty, _url ?? string.Empty);
        }

        #region IXmlReaderWriter

        /// <summary>
        ///     Writes this class to an XML node.
        /// </summary>
        /// <param name="parent">The node parent.</param>
        /// <param name="document">The XML document.</param>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);

            // Written as count plus one, so an in-memory 0 appears as 1; Read subtracts one again.
            parent.GetXmlNodeForWritingValue(document, RestApiCountKey, _countRepeats + 1);
            parent.GetXmlNodeForWritingValue(document, RestApiLineNumberKey, _lineNumber);
            parent.GetXmlNodeForWritingValue(document, RestApiMessageKey, _errorMessage);
            parent.GetXmlNodeForWritingValue(document, RestApiCodeKey, _errorCode);
            parent.GetXmlNodeForWritingValue(document, RestApiUrlKey, _url);
        }

        /// <summary>
        ///     Reads this class from XML node.
        /// </summary>
        /// <param name="parent">The XML node parent.</param>
        public override void Read(XmlNode parent)
        {
            base.Read(parent);

            // Each element is optional; a missing one leaves the current field value untouched.
            // The count is read back minus one, so a stored 3 becomes 2.
            var xmlNode = parent.GetXmlNodeForReading(RestApiCountKey);
            if (xmlNode != null)
                _countRepeats = (byte)Math.Min(byte.MaxValue, xmlNode.GetXmlNodeByte() - 1);

            xmlNode = parent.GetXmlNodeForReading(RestApiLineNumberKey);
            if (xmlNode != null)
                _lineNumber = xmlNode.GetXmlNodeInt();

            xmlNode = parent.GetXmlNodeForReading(RestApiCodeKey);
            if (xmlNode != null)
                _errorCode = xmlNode.GetXmlNodeInt();

            xmlNode = parent.GetXmlNodeForReading(RestApiMessageKey);
            if (xmlNode != null)
                _errorMessage = xmlNode.GetXmlNodeString();

            xmlNode = parent.GetXmlNodeForReading(RestApiUrlKey);
            if (xmlNode != null)
                _url = xmlNode.GetXmlNodeString();
        }

        /// <summary>
        /// The field order here must match Read(BinaryReader) exactly; the URL is written only when
        /// Version is above 1.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(_lineNumber);
            writer.Write(_countRepeats);
            writer.Write(_errorCode);
            writer.WriteVarString1(_errorMessage);
            if (Version > 1)
                writer.WriteVarString1(_url);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            _lineNumber = reader.ReadInt32();
            _countRepeats = reader.ReadByte();
            _errorCode = reader.ReadInt32();
            reader.ReadVarString1(ref _errorMessage);
            // Cleared before the version check so that reading a version 1 record into a reused
            // instance does not leave the previous URL in place.
            _url = null;
            if (Version > 1)
                reader.ReadVarString1(ref _url);
        }

        public void Write(out JsonObject writer)
        {
            // Positional layout: version, line, repeats, code, message, then URL for versions
            // above 1; Read(JsonObject) takes elements in this order.
            var segments = new List<JsonObject>(JsonSize);

            segments.Add(new JsonObject(Version));
            segments.Add(new JsonObject(_lineNumber));
            segments.Add(new JsonObject(_countRepeats));
            segments.Add(new JsonObject(_errorCode));
            segments.Add(new JsonObject(_errorMessage));
            if (Version > 1)
                segments.Add(new JsonObject(_url));

            writer = new JsonObject(segments);
        }

        /// <summary>
        /// Unlike the binary and array forms, the URL entry is added whatever the version, and the
        /// count is written plus one.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);

            var builder = new JsonSerializationBuilder(writer);
            builder.AddEntry(RestApiLineNumberKey, _lineNumber)
                   .AddEntry(RestApiCodeKey, _errorCode)
                   .AddEntry(RestApiMessageKey, _errorMessage)
                   .AddEntry(RestApiCountKey, _countRepeats + 1)
                   .AddEntry(RestApiUrlKey, _url);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);

            var dReader = new JsonDeserializer(reader);
            // The stored count is one higher than the in-memory value, so a stored 1 becomes 0.
            _countRepeats = (byte)(dReader.GetByte(RestApiCountKey) - 1);
            _errorCode = dReader.GetInt(RestApiCodeKey);
            _lineNumber = dReader.GetInt(RestApiLineNumberKey);
            _errorMessage = dReader.GetString(RestApiMessageKey);
            _url = dReader.GetString(RestApiUrlKey);
        }

        public void Read(JsonObject reader)
        {
            // The array is first checked against the version 1 length so element 0 can be read,
            // then checked again against JsonSize, which now depends on the version just read (6
            // elements for version 2).
            reader.ValidateArray(JsonSizeV1);
            var jsonObjects = reader.ArrayObject;

            var i = 0;
            Version = (byte)jsonObjects[i++].IntegerObject;

            reader.ValidateArray(JsonSize);
            _lineNumber = (int)jsonObjects[i++].IntegerObject;
            _countRepeats = (byte)jsonObjects[i++].IntegerObject;
            _errorCode = (int)jsonObjects[i++].IntegerObject;
            // Message and URL pass through the property setters here, unlike in the other readers.
            ErrorMessage = jsonObjects[i++].StringObject;
            _url = null;
            if (Version > 1)
                Url = jsonObjects[i++].StringObject;
        }

        #endregion

        #region IHtmlWriterMonitorPage

        /// <summary>
        ///     Gets the HTML header for this data in monitor page.
        /// </summary>
        /// <returns>The HTML data header string.</returns>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var htmlBuilder = new HtmlWriter();
            // Opens the table and names five columns in the order GetMonitorContent fills them;
            // the content method adds only a row.
            htmlBuilder.Table().Tr().Th("Line-#").Th("Repeats").Th("Error-Code").Th("Error-Message").Th(RestApiUrlKey)
                       .TrEnd();

            return htmlBuilder.ToString();
        }

        /// <summary>
        ///     Gets the HTML table data for this instance.
        /// </summary>
        /// <returns>The HTML data string.</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var htmlBuilder = new HtmlWriter();
            // Message and URL are HTML-encoded; a null value is shown as a non-breaking space.
            htmlBuilder.Tr().Td(_lineNumber).Td(_countRepeats).Td(_errorCode).Td(_errorMessage != null ? System.Net.WebUtility.HtmlEncode(_errorMessage) : "&nbsp;").Td(_url != null ? System.Net.WebUtility.HtmlEncode(_url) : "&nbsp;").TrEnd();

            return htmlBuilder.ToString();
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        ///     Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public object Clone()
        {
            // Uses the copy constructor, so the clone carries the version and all five fields.
            return new SyntheticNodeScriptErrorMetric(this);
        }

        #endregion

        #region IEquatable<SyntheticNodeScriptErrorMetric> Members

        /// <summary>
        ///     Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        ///     true if the current object is equal to the other parameter; otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(SyntheticNodeScriptErrorMetric other)
        {
            // Requires the base comparison and all five fields to match; string.Equals is ordinal
            // and treats two nulls as equal.
            var ret = base.Equals(other) &&
                      _countRepeats.Equals(other._countRepeats) &&
                      _lineNumber.Equals(other._lineNumber) &&
                      _errorCode.Equals(other._errorCode) &&
                      string.Equals(_errorMessage, other._errorMessage) &&
                      string.Equals(_url, other._url);
            return ret;
        }

        #endregion

        /// <summary>
        ///     Sets values to an instance using random values from a dictionary of parameters keyed by parameter name.
        /// </summary>
        /// <param name="parameters">The parameters dictionary.</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is drawn first because it decides below whether a URL is produced.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _countRepeats = RandomizeUtility.RandomByte(parameters, RandomizeCountRepeats);
            _lineNumber = RandomizeUtility.RandomInt(parameters, RandomizeLineNumber);
            _errorCode = RandomizeUtility.RandomInt(parameters, RandomizeErrorCode);
            ErrorMessage = RandomizeUtility.RandomString(parameters, RandomizeErrorMessage);

            // Cleared first so a version 1 result never keeps a URL from earlier state.
            _url = null;
            if (Version > 1)
                Url = string.Format(CultureInfo.InvariantCulture, "http://www.sample.example/{0}", RandomizeUtility.RandomString(RandomizeUrl));
        }

        /// <summary>
        ///     Returns the current object as a single row of CSV data
        /// </summary>
        /// <returns></returns>
        public string GetCsvData()
        {
            // Columns follow GetCsvHeader: line, code, repeats (from zero, unlike XML), message,
            // URL; strings go through TextFile.EscapeString and null becomes an empty field.
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}", _lineNumber, _errorCode, _countRepeats, _errorMessage != null ? TextFile.EscapeString(_errorMessage) : string.Empty, _url != null ? TextFile.EscapeString(_url) : string.Empty);
        }

        public static string GetCsvHeader()
        {
            // The header ends with CRLF, while GetCsvData returns a row without a line ending.
            return @"Line,Error-Code,Repeats,Message,URL" + "\r\n";
        }
    }
}
