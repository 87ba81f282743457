/*
 * Renders records as text through the TextWriter taken from its BaseDataReader. Subclasses
 * implement WriteOutput for one record at a given nesting level, and WriteStart and WriteEnd are
 * optional hooks around the whole output. WriteValue decides how each property value is written.
 * Readable/writable objects and collections recurse through WriteOutputInternal one level deeper,
 * and that recursion stops silently once the level passes _maxLevel. Other values are written as
 * JSON, and null is written as the literal null. GetPropertyValue reads a value through either
 * reflection or a DataField.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace MivoRia.Common.Data
{
    public abstract class BaseDataFormatter : IDisposable
    {
        public static readonly ConfigParameterIntegerLimits ParameterMaxLevelLimits = new(10L, 3L, 20L);

        private bool _isDisposed;
        private int _defaultLevel;
        private BaseDataReader _dataReader;
        /// <summary>
        /// Starts at the default of ParameterMaxLevelLimits. The MaxLevel setter stores any value
        /// without checking it against those limits.
        /// </summary>
        protected int _maxLevel = ParameterMaxLevelLimits.DefaultInt;
        /// <summary>
        /// Captured once in the constructor. Assigning a different DataReader later does not change
        /// the writer this object uses.
        /// </summary>
        protected TextWriter _textWriter;

        #region Properties

        public BaseDataReader DataReader
        {
            get { return _dataReader; }
            protected set { _dataReader = value; }
        }

        public int DefaultLevel
        {
            get => _defaultLevel;
            protected set => _defaultLevel = value;
        }

        public int MaxLevel { get => _maxLevel; set => _maxLevel = value; }

        #endregion Properties

        #region Constructors/Destructors

        /// <summary>
        /// dataReader must not be null, because its TextWriterObject is read right away.
        /// </summary>
        protected BaseDataFormatter(BaseDataReader dataReader)
        {
            _dataReader = dataReader;
            _textWriter = _dataReader.TextWriterObject;
        }

        #endregion Constructors/Destructors

        /// <summary>
        /// A PropertyInfo is read by reflection. If the getter throws, the result becomes the
        /// string "ExceptionTypeName - message", so one failing property does not stop the output.
        /// Any other prop is cast to DataField and data to DataRecord, and those casts throw
        /// InvalidCastException for other types.
        /// </summary>
        protected static object GetPropertyValue(object prop, object data)
        {
            object retVal = null;
            if (prop is PropertyInfo pi)
            {
                try
                {
                    retVal = pi.GetValue(data, null);
                }
                catch (Exception x)
                {
                    retVal = string.Format(CultureInfo.InvariantCulture, "{0} - {1}", x.GetType().Name, x.Message);
                }
            }
            else
            {
                retVal = ((DataField)prop).GetValueFromRecord((DataRecord)data);
            }

            return retVal;
        }

        #region Public Methods

        public void Dispose()
        {
            // Do not change this. Change the Dispose(boolean) method instead
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public virtual void WriteStart()
        {
        }

        public virtual void WriteEnd()
        {
        }

        #endregion Public Methods

        #region Abstract Methods

        public abstract void WriteOutput(BaseDataFormatterParameters dataFormatterParameters, object data, int level, long recordIndex, bool isOnlyRecord, bool isFirstRecord);

        #endregion Abstract Methods

        #region Protected Methods

        protected virtual string GetEndString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Two spaces per level. For example, level 3 gives six spaces, and level 0 or below gives
        /// an empty string.
        /// </summary>
        protected virtual string GetPrePadding(int level)
        {
            var prePadding = string.Empty;
            if (0 < level)
            {
                // add two space for each level of data
                prePadding = new string(' ', level * 2);
            }
            return prePadding;
        }

        /// <summary>
        /// indexRecord is the counter left after the collection loop in WriteValue, which is one
        /// more than the element count. An empty collection leaves 1 and writes "null". Two
        /// elements leave 3 and write "]". The base version does not use postPadding.
        /// </summary>
        protected virtual void WritePostGenericType(int indexRecord, string postPadding)
        {
            _textWriter.Write(1 < indexRecord ? "]" : "null");
        }

        protected virtual void WriteValue(object value, int level, string postPadding)
        {
            if (value != null)
            {
                if (value is IBinaryReaderWriter || value is ITextReaderWriter)
                {
                    // A nested object is written as a single record, with index 1 and marked both
                    // only and first, one level deeper than the value's own level.
                    WriteOutputInternal(value, level + 1, 1L, true, true);
                }
                else if (value is ICollection c)
                {
                    // The record index starts at 1. Arguments are evaluated left to right, so each
                    // element receives the current i as its index. Then 1 == i++ tests the old
                    // value, which makes only the first element isFirstRecord.
                    var i = 1;
                    var nextLevel = level + 1;

                    foreach (var s in c)
                    {
                        WriteOutputInternal(s, nextLevel, i, false, 1 == i++);
                    }

                    WritePostGenericType(i, postPadding);
                }
                else
                {
                    // Padding is written only before scalar and null values. Nested objects and
                    // collections go straight to WriteOutputInternal without it.
                    if (0 < postPadding.Length) _textWriter.Write(postPadding);

                    try
                    {
                        // level is passed by ref, but only this method's copy of it can change.
                        // The caller's level is unaffected.
                        _textWriter.Write(JsonObject.ConvertObjectToJson(value, ref level, _maxLevel));
                    }
                    catch (Exception x)
                    {
                        // A failed conversion is written as a quoted "ExceptionTypeName:message"
                        // string, so the rest of the output continues.
                        _textWriter.Write(string.Format(CultureInfo.InvariantCulture, "\"{0}:{1}\"", x.GetType().Name, x.Message));
                    }
                }
            }
            else
            {
                if (0 < postPadding.Length) _textWriter.Write(postPadding);
                _textWriter.Write("null");
            }
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Levels above _maxLevel are skipped without writing anything. For example, with _maxLevel
        /// 10, a value at level 11 produces no output. DataReader must be a ReflectionDataReader,
        /// or the cast throws InvalidCastException.
        /// </summary>
        private void WriteOutputInternal(object data, int level, long recordIndex, bool isOnlyRecord, bool isFirstRecord)
        {
            if (!(level > _maxLevel))
            {
                WriteOutput(((ReflectionDataReader)_dataReader).GetDataFormatterParameters(data), data, level, recordIndex, isOnlyRecord, isFirstRecord);
            }
        }

        /// <summary>
        /// Only sets the flag. This class releases no resources itself, and _textWriter is left
        /// open.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                // If you need thread safety, use a lock around these
                // operations, as well as in your methods that use the resource
                _isDisposed = true;
            }
        }

        #endregion Private Methods

        #region Sruct Or Enum Definitions

        public enum OutputFormat
        {
            Standard, Delimited, Json, Binary
        }

        #endregion Sruct Or Enum Definitions
    }

    #region BaseDataFormatterException class

    [Serializable()]
    public class BaseDataFormatterException : Exception
    {
        public BaseDataFormatterException()
        {
        }

        public BaseDataFormatterException(string msg) : base(msg)
        {
        }

        public BaseDataFormatterException(string msg, Exception innerEx) : base(msg, innerEx)
        {
        }
    }

    #endregion BaseDataFormatterException class
}
