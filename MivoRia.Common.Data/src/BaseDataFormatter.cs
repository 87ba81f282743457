/*
 * Base for formatters that write values from a BaseDataReader to that reader's TextWriter.
 * Subclasses implement WriteOutput for whole records. WriteValue handles single values:
 * reader/writer container objects and the elements of any ICollection go back through
 * WriteOutputInternal one level deeper. Any other value is converted with
 * JsonObject.ConvertObjectToJson, and a null value is written as null. WriteOutputInternal writes
 * nothing once the level passes _maxLevel, which bounds how deep nested objects are written.
 * Nested writes cast the reader to ReflectionDataReader to get per-object formatter parameters.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// Provides base functions needed to format an object read by a data reader.
    /// </summary>
    abstract public class BaseDataFormatter : IDisposable
    {
        // Minimum 3
        public static readonly ConfigParameterIntegerLimits ParameterMaxLevelLimits = new ConfigParameterIntegerLimits(10, 3, 20);

        public enum OutputFormat
        {
            Standard,

            /// <summary>
            /// A delimited output such as .csv or .tsv.
            /// </summary>
            Delimited,

            /// <summary>
            /// A JSON-formatted output.
            /// </summary>
            Json,

            /// <summary>
            /// A binary output.
            /// </summary>
            Binary
        }

        private BaseDataReader _dataReader = null;
        private bool _isDisposed = false;
        /// <summary>
        /// Starts at the configured default. The MaxLevel setter does no range check, so values
        /// outside ParameterMaxLevelLimits are accepted.
        /// </summary>
        protected int _maxLevel = ParameterMaxLevelLimits.DefaultInt;
        private int _defaultLevel = 0;
        /// <summary>
        /// Copied from the reader once, in the constructor. A later change to the reader's
        /// TextWriterObject is not seen unless a subclass reassigns this field.
        /// </summary>
        protected TextWriter _textWriter = null;

        public BaseDataReader DataReader { get { return _dataReader; } protected set { _dataReader = value; } }

        public int DefaultLevel { get { return _defaultLevel; } protected set { _defaultLevel = value; } }

        public int MaxLevel { get { return _maxLevel; } set { _maxLevel = value; } }

        #region Public Methods
        /// <summary>
        /// dataReader must not be null, because its TextWriterObject is read immediately.
        /// </summary>
        protected BaseDataFormatter(BaseDataReader dataReader)
        {
            _dataReader = dataReader;
            _textWriter = _dataReader.TextWriterObject;
        }

        /// <summary>
        /// prop is either a PropertyInfo read by reflection, or else it is cast to DataField and
        /// data to DataRecord. Any other type for prop or data makes the cast throw.
        /// </summary>
        protected static object GetPropertyValue(object prop, object data)
        {
            object propValue = null;

            PropertyInfo propInfo = prop as PropertyInfo;
            if (null != propInfo)
            {
                try
                {
                    propValue = propInfo.GetValue(data, null);
                }
                catch (Exception err)
                {
                    // A failing getter becomes text such as "TargetInvocationException - message"
                    // instead of an exception, so one bad property does not stop the output.
                    propValue = string.Format(CultureInfo.InvariantCulture, "{0} - {1}", err.GetType().Name, err.Message);
                }
            }
            else
            {
                propValue = ((DataField)prop).GetValueFromRecord((DataRecord)data);
            }

            return propValue;
        }

        public void Dispose() 
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Public and Protected Virtual Methods
        ///<summary>
        /// Writes the starting output for the object.
        ///</summary>
        public virtual void WriteStart()
        {
            // Do nothing for this base class.
        }

        /// <summary>
        /// Writes the ending output for the object.
        /// </summary>
        public virtual void WriteEnd()
        {
            // Do nothing for this base class.
        }

        protected virtual string GetEndString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Writes the padding. Derived classes can change the padding contents/style.
        /// </summary>
        /// <param name="level">The level of padding needed. Lower numbers result in less padding.</param>
        /// <returns>A string of up 'n' multiples of whitespaces</returns>
        protected virtual string GetPrePadding(Int32 level)
        {
            string padding = string.Empty;

            // Two spaces per level. For example, level 3 gives 6 spaces, and level 0 or a negative
            // level gives an empty string.
            if (0 < level)
            {
                padding = new string(' ', level * 2);
            }

            return padding;
        }

        /// <summary>
        /// Writes the output in the specified format. The data parameter provides the object to write.
        /// </summary>
        public abstract void WriteOutput(BaseDataFormatterParameters dataFormatterParameters, Object data, Int32 level, Int64 recordIndex, Boolean isOnlyRecord, Boolean isFirstRecord);

        /// <summary>
        /// indexRecord is one past the number of elements written. A value of 1 therefore means an
        /// empty collection and writes null, while 2 elements leave it at 3 and write ]. The base
        /// ignores postPadding.
        /// </summary>
        protected virtual void WritePostGenericType(int indexRecord, string postPadding)
        {
            _textWriter.Write(1 < indexRecord ? "]" : "null");
        }

        protected virtual void WriteValue(Object value, Int32 level, string postPadding)
        {
            if (null != value)
            {
                // Non-generic container objects
                if ((value is IBinaryReaderWriter) ||
                    (value is ITextReaderWriter))
                {
                    // Writes the object as a single nested record one level deeper, flagged as
                    // both the only record and the first record.
                    WriteOutputInternal(value, (level + 1), 1, true, true);
                }
                else
                {
                    ICollection recordCollection = value as ICollection;
                    if (null != recordCollection)
                    {
                        // Generic collection
                        Int32 indexRecord = 1;
                        // Every element is written at the same depth, one level below the
                        // collection.
                        Int32 tempLevel = level + 1;
                        foreach (var recordValue in recordCollection)
                        {
                            // The post-increment compares before it adds, so only the first
                            // element sees true for isFirstRecord. isOnlyRecord is false for every
                            // element, even in a one-element collection.
                            WriteOutputInternal(recordValue, tempLevel, indexRecord, false, (1 == indexRecord++));
                        }

                        WritePostGenericType(indexRecord, postPadding);
                    }
                    else
                    {
                        try
                        {
                            if (0 < postPadding.Length)
                            {
                                _textWriter.Write(postPadding);
                            }

                            // level goes by ref into the converter, but only this method's copy
                            // can change. _maxLevel bounds how deep the conversion goes.
                            _textWriter.Write(JsonObject.ConvertObjectToJson(value, ref level, _maxLevel));
                        }
                        catch (Exception err)
                        {
                            // A failed conversion is written as a quoted "TypeName:message" string
                            // where the value would have been.
                            _textWriter.Write(string.Format(CultureInfo.InvariantCulture, "\"{0}:{1}\"", err.GetType().Name, err.Message));
                        }
                    }
                }
            }
            else
            {
                if (0 < postPadding.Length)
                {
                    _textWriter.Write(postPadding);
                }

                _textWriter.Write("null");                
            }
        }
        #endregion

        #region Private Methods
        private void WriteOutputInternal(Object data, Int32 level, Int64 recordIndex, Boolean isOnlyRecord, Boolean isFirstRecord)
        {
            // Levels above _maxLevel are skipped silently, which ends the recursion for deeply
            // nested or self-referencing objects.
            if (level <= _maxLevel)
            {
                // Requires _dataReader to be a ReflectionDataReader. Any other reader makes this
                // cast throw on the first nested value.
                WriteOutput(((ReflectionDataReader)_dataReader).GetDataFormatterParameters(data), data, level, recordIndex, isOnlyRecord, isFirstRecord);
            }
        }

        /// <summary>
        /// Only sets the flag. Nothing is released, and _textWriter belongs to the reader, not to
        /// this formatter.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (false == _isDisposed)
            {
                _isDisposed = true;
            }
        }
        #endregion
    }
}
