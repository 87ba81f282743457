/*
 * Writes records as delimited text at level 0 and as brace-wrapped name/value objects at nested
 * levels. The separator, escape character, record separator and text file all come from the data
 * reader. At level 0 the first record is preceded by a header row of property names. An
 * ITextReaderWriter record writes itself unless properties are filtered.
 */
using System;
using MivoRia.Common.Core.IO;

namespace MivoRia.Common.Data
{
    public class DelimitedDataFormatter : BaseDataFormatter
    {
        #region Fields

        /// <summary>
        /// These defaults are always replaced by the data reader's values in the constructor.
        /// </summary>
        private char _fieldEscaper = '"';
        private char _fieldSeparator = ',';
        private string _recordSeparator = "\r\n";
        private TextFile _textFile;

        #endregion

        #region Constructors

        public DelimitedDataFormatter(BaseDataReader dataReader)
            : base(dataReader)
        {
            _textFile = dataReader.TextFileObject;
            _fieldEscaper = dataReader.TextFieldEscaper;
            _fieldSeparator = dataReader.TextFieldSeparator;
            _recordSeparator = dataReader.RecordSeparatorText;
        }

        #endregion

        #region Methods

        protected override String GetPrePadding(int level) { return String.Empty; }

        public override void WriteOutput(BaseDataFormatterParameters dataFormatterParameters, Object data, int level, long recordIndex,
            bool isOnlyRecord, bool isFirstRecord)
        {
            int properties = dataFormatterParameters.CountProperties;
            int property = 0;

            // With properties Id and Name, ',' as the separator and "\r\n" as the record
            // separator, the header written is "Id,Name\r\n".
            if (level.Equals(0))
            {
                if (isFirstRecord)
                {
                    while (property < properties)
                    {
                        _textWriter.Write(dataFormatterParameters.GetNameByIndex(property++));

                        if (property < properties)
                            _textWriter.Write(_fieldSeparator);
                        else
                            _textWriter.Write(_recordSeparator);
                    }

                    // Reset so the value loop below starts again at the first property.
                    property = 0;
                }
            }
            else
            {
                if (isFirstRecord)
                {
                    // The first of several nested records opens "[" before "{". Later records
                    // prepend ",", which produces "[{...},{...}".
                    if (!isOnlyRecord) _textWriter.Write("[");
                    _textWriter.Write("{");
                }
                else
                {
                    _textWriter.Write(",{");
                }
            }

            // If properties are not filtered, an ITextReaderWriter writes itself to the text file,
            // and no record separator is added here; a nested level still gets its closing '}'.
            if (!dataFormatterParameters.FilterProperties && data is ITextReaderWriter data2) { data2.Write(_textFile); if (0 < level) _textWriter.Write("}"); }
            else
            {
                String propertyName = String.Empty;
                Object propertyObject, propertyValue;
                var padding = String.Empty;

                // A separator goes before every property after the first. Nested levels prefix
                // each value with "\"name\":".
                while (property < properties)
                {
                    propertyName = dataFormatterParameters.GetNameByIndex(property);
                    propertyObject = dataFormatterParameters.GetPropertyByIndex(property++);

                    if (1 < property) _textWriter.Write("{0}", _fieldSeparator);

                    if (0 < level) _textWriter.Write("\"{0}\":", propertyName);

                    propertyValue = GetPropertyValue(propertyObject, data);
                    // Only top-level string values are escaped here, using the field separator and
                    // escape character. Nested values go to WriteValue as they are.
                    if (level == 0)
                    {
                        if (propertyValue is string stringValue)
                            propertyValue = TextFile.EscapeString(stringValue, _fieldSeparator, _fieldEscaper);
                    }
                    WriteValue(propertyValue, level, padding);
                }

                // A top-level record ends with the record separator, and a nested object ends with
                // "}".
                _textWriter.Write(level.Equals(0) ? _recordSeparator : "}");
            }
        }

        #endregion
    }
}
