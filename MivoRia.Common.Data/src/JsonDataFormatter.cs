/*
 * Writes records as indented JSON text: WriteStart and WriteEnd wrap the whole output in braces,
 * and WriteOutput writes one object per record. Each property becomes a quoted name, a colon and a
 * value from the base WriteValue. At levels above 0 the first of several records opens an array.
 */
namespace MivoRia.Common.Data
{
    public class JsonDataFormatter : BaseDataFormatter
    {
        public JsonDataFormatter(BaseDataReader dataReader)
            : base(dataReader)
        {
            DefaultLevel = 1;
        }

        public override void WriteStart()
        {
            this._textWriter.WriteLine("{");
        }

        public override void WriteEnd()
        {
            this._textWriter.WriteLine("}");
        }

        public override void WriteOutput(BaseDataFormatterParameters dataFormatterParameters, object data,
            int level, long recordIndex, bool isOnlyRecord, bool isFirstRecord)
        {
            int numberProps = dataFormatterParameters.CountProperties;
            int currPropIndex = 0;

            string padding = GetPrePadding(level);

            // The comma and line break for the previous record are written here because each
            // record ends without a trailing newline.
            if (!isFirstRecord)
            {
                this._textWriter.WriteLine(",");
            }

            if (level > 0)
            {
                if (isFirstRecord)
                {
                    this._textWriter.WriteLine();
                    this._textWriter.Write(padding);
                    if (!isOnlyRecord) this._textWriter.Write("[");
                }
                else
                {
                    this._textWriter.Write(padding);
                }
            }

            this._textWriter.WriteLine("{");

            while (currPropIndex < numberProps)
            {
                string name = dataFormatterParameters.GetNameByIndex(currPropIndex);

                object prop = dataFormatterParameters.GetPropertyByIndex(currPropIndex++);

                // currPropIndex was already incremented, so this separates every property after
                // the first.
                if (currPropIndex > 1) this._textWriter.WriteLine(',');

                this._textWriter.Write(padding + "  ");
                this._textWriter.Write("\"{0}\" : ", name);

                object value = GetPropertyValue(prop, data);

                this.WriteValue(value, level, string.Empty);
            }

            // The closing brace gets no newline, leaving the next record's comma line or the
            // caller to end the line.
            this._textWriter.WriteLine();
            this._textWriter.Write(padding + "}");
        }
    }
}
