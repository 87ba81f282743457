/*
 * BaseData holds a single boxed value together with the Type that value is expected to have, and
 * it is the common base of the per-type holders that CreateData builds. Subclasses supply cloning
 * and reading from binary, database and text sources, plus binary writing. The base adds database
 * binding, type validation and string conversion on top of the shared _value field.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Data
{
    /// <summary>
    ///    Represent the in-memory attribute of a database element (column name = data type) without any normalization.
    /// </summary>
    public abstract partial class BaseData : ICloneable
    {
        /// <summary>
        /// These spellings are the only names that SetDataTypeFromName recognises. Changing one
        /// changes which names map to which DataType.
        /// </summary>
        public const string DataTypeBinary = "byte[]";
        public const string DataTypeBool = "bool";
        public const string DataTypeBoolNullable = "bool?";
        public const string DataTypeByte = "byte";
        public const string DataTypeByteNullable = "byte?";
        public const string DataTypeChar = "char";
        public const string DataTypeDateTime = "DateTime";
        public const string DataTypeDateTimeNullable = "DateTime?";
        public const string DataTypeDecimal = "decimal";
        public const string DataTypeDecimalNullable = "decimal?";
        public const string DataTypeDouble = "double";
        public const string DataTypeDoubleNullable = "double?";
        public const string DataTypeFloat = "float";
        public const string DataTypeFloatNullable = "float?";
        public const string DataTypeInt = "int";
        public const string DataTypeIntNullable = "int?";
        public const string DataTypeLong = "long";
        public const string DataTypeLongNullable = "long?";
        public const string DataTypeSByte = "sbyte";
        public const string DataTypeSByteNullable = "sbyte?";
        public const string DataTypeShort = "short";
        public const string DataTypeShortNullable = "short?";
        public const string DataTypeString = "string";
        public const string DataTypeStringContainer = "string[]";
        public const string DataTypeUInt = "uint";
        public const string DataTypeUIntNullable = "uint?";
        public const string DataTypeULong = "ulong";
        public const string DataTypeULongNullable = "ulong?";
        public const string DataTypeUShort = "ushort";
        public const string DataTypeUShortNullable = "ushort?";

        /// <summary>
        /// Protected so subclasses' Read methods can store into it directly. Null stands for no
        /// value.
        /// </summary>
        protected object _value = null;

        /// <summary>
        /// Assigned only in the constructor and exposed read-only, so a holder's expected type is
        /// fixed for its lifetime.
        /// </summary>
        private Type _valueType;

        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public Type ValueType
        {
            get { return _valueType; }
        }

        /// <summary>
        /// Virtual so a subclass can supply a different value for binding. BindNullable reads this
        /// property, not Value.
        /// </summary>
        public virtual object ValueNullable
        {
            get { return _value; }
        }

        public abstract object Clone();
        public abstract void ReadBinary(BinaryReader reader);
        public abstract void ReadDB(DbDataReader reader, int index);
        public abstract void ReadDBNullable(DbDataReader reader, int index);
        public abstract void ReadText(string text);
        public abstract void WriteBinary(BinaryWriter writer);

        protected BaseData(object value, Type valueType)
        {
            _value = value;
            _valueType = valueType;
        }

        /// <summary>
        /// Copies _value as it is, so a null value is not turned into DBNull here, unlike in
        /// BindNullable.
        /// </summary>
        public virtual void Bind(DbParameter parameter)
        {
            parameter.Value = _value;
        }

        public void BindNullable(DbParameter parameter)
        {
            // ValueNullable is read twice, so an override is evaluated twice for each bind.
            parameter.Value = (ValueNullable == null) ? DBNull.Value : ValueNullable;
        }

        /// <summary>
        /// The base ignores the value and increment flag. Only subclasses that override this do any
        /// work.
        /// </summary>
        public virtual void Condense(object value, bool increment)
        {
            // Do nothing.
        }

        /// <summary>
        /// Checks for exact Type equality, not assignability, so a value of a subclass of
        /// _valueType fails. A null value always passes.
        /// </summary>
        public virtual void Validate()
        {
            object valueUsed = _value;

            if ((null != valueUsed) && (false == valueUsed.GetType().Equals(_valueType)))
            {
                throw new BaseDataException(String.Format(CultureInfo.InvariantCulture, "Validate failed, expected type '{0}'.", _valueType.Name));
            }
        }

        public override string ToString()
        {
            // Returns null, not an empty string, when no value is held.
            return _value == null ? null : _value.ToString();
        }
    }
}
