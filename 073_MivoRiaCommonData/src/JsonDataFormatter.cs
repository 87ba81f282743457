using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Data;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// Provides a concrete implementation of a BaseDataFormatter for JSON.
    /// </summary>
    public class JsonDataFormatter : BaseDataFormatter
    {
        #region Constructors
        /// <summary>
        /// Provides a constructor for this JsonDataFormatter with a data reader object.
        /// </summary>
        /// <param name="dataReader"></param>
        public JsonDataFormatter(BaseDataReader dataReader)
            : base(dataReader)
        {
            // JSON records sit at least one level deep, inside the braces from WriteStart.
            DefaultLevel = 1;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Provides logic for writing the beginning of the JSON output.
        /// </summary>
        public override void WriteStart()
        {
            // This opens the single object that wraps all records; WriteEnd closes it.
            _textWriter.WriteLine("{");
        }

        /// <summary>
        /// Provides logic for writing the end of the JSON output.
        /// </summary>
        public override void WriteEnd()
        {
            _textWriter.WriteLine("}");
        }

        /// <summary>
        /// Provides logic for writing output in the TextFile JSON format.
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
            // Each record is written as an object whose fields are indented by
            // GetPrePadding(level) plus two spaces.
            int countProperties = dataFormatterParameters.CountProperties;
            int index = 0;
            object propertyName;
            object propertyValue;
            string ext = string.Empty;
            string prePadding = GetPrePadding(level);

            // Records after the first are split by a comma line, so the output stays valid JSON.
            if (!isFirstRecord)
                _textWriter.WriteLine(",");

            // The first nested record opens an array unless it is the only one, and the later
            // records only indent.
            if (0 < level)
                if (isFirstRecord)
                {
                    _textWriter.WriteLine();
                    _textWriter.Write(prePadding);
                    if (!isOnlyRecord)
                        _textWriter.Write("[");
                }
                else
                {
                    _textWriter.Write(prePadding);
                }
            _textWriter.WriteLine("{");
            // Create output graph.

            while (index < countProperties)
            {
                string name = dataFormatterParameters.GetNameByIndex(index);
                propertyName = dataFormatterParameters.GetPropertyByIndex(index);
                index++;

                // Fields are split by a comma and a new line, but none comes before the first.
                if (1 < index)
                    _textWriter.WriteLine(',');

                _textWriter.Write(prePadding + "  ");
                _textWriter.Write("\"{0}\" : ", name);

                propertyValue = GetPropertyValue(propertyName, data);

                WriteValue(propertyValue, level, ext);
            }
            _textWriter.WriteLine();
            // The closing brace has no new line after it, so the next record's comma or WriteEnd
            // follows it directly.
            _textWriter.Write(prePadding + "}");
        }
        #endregion
    }
}
