/*
 * Writes records as delimited text with a header row, using the separators and escape character
 * taken from the data reader. Records at level 0 become one line each, with string values escaped;
 * records at deeper levels are written inline as a JSON-like array of objects with quoted property
 * names. Objects that implement ITextReaderWriter write themselves when properties are not
 * filtered.
 */
namespace MivoRia.Common.Data
{
    using MivoRia.Common.Core.IO;

    public class DelimitedDataFormatter : BaseDataFormatter
    {
        /// <summary>
        /// The separators and escaper are copied once here, so this formatter keeps the values the
        /// reader had when it was built.
        /// </summary>
        public DelimitedDataFormatter(BaseDataReader dataReader)
            : base(dataReader)
        {
            _textFile = dataReader.TextFileObject;
            _fieldEscaper = dataReader.TextFieldEscaper;
            _fieldSeparator = dataReader.TextFieldSeparator;
            _recordSeparator = dataReader.RecordSeparatorText;
        }

        private char _fieldEscaper = '"';

        private char _fieldSeparator = ',';

        private string _recordSeparator = "\r\n";

        private TextFile _textFile;

        protected override string GetPrePadding(int level)
        {
            return string.Empty;
        }

        public override void WriteOutput(BaseDataFormatterParameters dataFormatterParameters, object data,
            int level, long recordIndex, bool isOnlyRecord, bool isFirstRecord)
        {
            int numberProps = dataFormatterParameters.CountProperties;
            int currPropIndex = 0;

            if (level == 0)
            {
                // Output the header only for data, when the first record is about to print.
                if (isFirstRecord)
                {
                    // With properties A and B the header is A, the field separator, B, then the
                    // record separator; with no properties nothing is written.
                    while (currPropIndex < numberProps)
                    {
                        // Name is the property name, so just pass it as a particular case of print.
                        this._textWriter.Write(dataFormatterParameters.GetNameByIndex(currPropIndex++));

                        // Print the field separator between names and the record separator after the last one.
                        if (currPropIndex < numberProps)
                        {
                            this._textWriter.Write(_fieldSeparator);
                        }
                        else
                        {
                            this._textWriter.Write(_recordSeparator);
                        }
                    }
                    
                    // The header loop consumed the index, so it is reset for the value loop below.
                    currPropIndex = 0;
                }
            }
            else if (isFirstRecord)
            {
                // The first of several nested records opens an array; a single record is written
                // as a bare object.
                if (!isOnlyRecord) this._textWriter.Write("[");
                this._textWriter.Write("{");
            }
            else
            {
                this._textWriter.Write(",{");
            }

            // The object writes itself through the shared TextFile; this method then adds only the
            // closing brace for nested levels and writes no record separator at level 0.
            if (!dataFormatterParameters.FilterProperties && data is ITextReaderWriter)
            {
                ((ITextReaderWriter) data).Write(this._textFile);
                if (level > 0) this._textWriter.Write("}");
                return;
            }

            // Now output the data.
            while (currPropIndex < numberProps)
            {
                string name = dataFormatterParameters.GetNameByIndex(currPropIndex);

                object prop = dataFormatterParameters.GetPropertyByIndex(currPropIndex++);

                // The index was already incremented, so a value above 1 means this is not the
                // first property and needs a separator before it.
                if (currPropIndex > 1) this._textWriter.Write("{0}", _fieldSeparator);

                if (level > 0)
                {
                    this._textWriter.Write("\"{0}\":", name);
                }

                object value = GetPropertyValue(prop, data);

                if (level == 0)
                {
                    string valueStr = value as string;
                    if (valueStr != null)
                    {
                        // Only strings are escaped, and only at level 0; nested values reach
                        // WriteValue unchanged.
                        value = TextFile.EscapeString(valueStr, _fieldSeparator, _fieldEscaper);
                    }
                }

                this.WriteValue(value, level, string.Empty);
            }

            this._textWriter.Write(level == 0 ? _recordSeparator : "}");
        }
    }
}
