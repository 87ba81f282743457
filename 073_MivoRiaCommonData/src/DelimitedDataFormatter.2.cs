using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Data;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// Provides a concrete implementation of a BaseDataFormatter for delimited text.
    /// </summary>
    public class DelimitedDataFormatter : BaseDataFormatter
    {
        #region Members
        /// <summary>
        /// These defaults are overwritten by the constructor with the reader's settings.
        /// </summary>
        TextFile _textFile;
        char _fieldEscaper = '"';
        char _fieldSeparator = ',';
        string _recordSeparator = "\r\n";
        #endregion
        #region Constructors
        /// <summary>
        /// Provides a constructor for this DelimitedDataFormatter with a data reader object.
        /// </summary>
        /// <param name="dataReader"></param>
        public DelimitedDataFormatter(BaseDataReader dataReader)
            : base(dataReader)
        {
            // The escaper and separators come from the reader, so exported text uses the same
            // delimiters as imported text.
            _textFile = dataReader.TextFileObject;
            _fieldEscaper = dataReader.TextFieldEscaper;
            _fieldSeparator = dataReader.TextFieldSeparator;
            _recordSeparator = dataReader.RecordSeparatorText;


        }
        #endregion
        #region Protected Methods
        /// <summary>
        /// Takes the required padding by passing in the level.
        /// </summary>
        /// <param name="level"></param>
        /// <returns>The prepadding in a CSV format</returns>
        protected override string GetPrePadding(int level)
        {
            // Delimited output is flat, so no indent is used at any level.
            return string.Empty;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Provides logic for writing output in TextFile CSV format.
        /// </summary>
        /// <param name="dataFormatterParameters">Parameter describing contained property data and names.</param>
        /// <param name="data">Data to write specified by the DataFormatterParameters.</param>
        /// <param name="level">Complexity or depth of data graph.</param>
        /// <param name="recordIndex">Indicates the index of the record.</param>
        /// <param name="isOnlyRecord">Indicates the output contains only one record.</param>
                /// <param name="isFirstRecord">Indicates the output is the first record to be written.</param>
        public override void WriteOutput(BaseDataFormatterParameters dataFormatterParameters, 
                                  object data, 
                                  int level, 
                                  long recordIndex,
                                  bool isOnlyRecord, 
                                  bool isFirstRecord)
        {
            int countProperties = dataFormatterParameters.CountProperties;
            int index = 0;
            object propertyName;
            object propertyValue;
            string ext = string.Empty;

            // At level 0 a header row of property names is written once, before the first record
            // only.
            if (level == 0)
            {
                if (isFirstRecord)
                {
                    while (index < countProperties)
                    {
                        _textWriter.Write(dataFormatterParameters.GetNameByIndex(index++));

                        // The separator goes between names and the record separator after the
                        // last, e.g. three names give "a,b,c\r\n".
                        if (index < countProperties)
                            _textWriter.Write(_fieldSeparator);
                        else
                            _textWriter.Write(_recordSeparator);
                    }
                    // The index is reset so that the value loop below starts again at the first
                    // property.
                    index = 0;
                }
            }
            else
            {
                // Nested levels are written as JSON-like objects; a first record that is not the
                // only one opens an array.
                if (isFirstRecord)
                {
                    if (!isOnlyRecord)
                        _textWriter.Write("[");
                    _textWriter.Write("{");
                }
                else
                {
                    _textWriter.Write(",{");
                }
            }

            // Objects that write themselves are used only when properties are not filtered, since
            // their own Write ignores the filter.
            if (!dataFormatterParameters.FilterProperties &&
                data is ITextReaderWriter)
            {
                ((ITextReaderWriter)data).Write(_textFile);
                if (0 < level)
                    _textWriter.Write("}");
            }

            else
            {
                // Create output graph.
                while (index < countProperties)
                {
                    string name = dataFormatterParameters.GetNameByIndex(index);
                    propertyName = dataFormatterParameters.GetPropertyByIndex(index);
                    index++;

                    // A separator goes before every value except the first.
                    if (1 < index)
                        _textWriter.Write("{0}", _fieldSeparator);

                    if (0 < level)
                        _textWriter.Write("\"{0}\":", name);

                    propertyValue = GetPropertyValue(propertyName, data);

                    // Only top-level strings are escaped, so that a separator or quote inside a
                    // value does not split the field.
                    if (level == 0)
                    {
                        string s = propertyValue as string;
                        if (s != null)
                            propertyValue = TextFile.EscapeString(s, _fieldSeparator, _fieldEscaper);
                    }

                    WriteValue(propertyValue, level, ext);
                }

                // Level 0 ends a row, while nested levels close the object.
                _textWriter.Write(level == 0 ? _recordSeparator : "}");
            }
        }
        #endregion
    }
}
