using System;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// A specialization of the base type to cater to data fields that are represented as variable length in the database.
    /// Common examples include strings, byte[] etc.
    /// </summary>
    public abstract class VariableLengthData : BaseData
    {
        /// <summary>
        /// The max length is the num characters in a string type or the number of bytes in a binary field etc.
        /// It will be used in conjunction with the correct database type to come up with the column descriptor that
        /// can be used in a DDL statement.
        /// </summary>
        protected int _maxLength;

        /// <summary>
        /// One, Two or Four
        /// </summary>
        public enum VariableLengthBytes
        {
            /// <summary>
            /// A one-byte length prefix, for a MaxLength from 1 to 255.
            /// </summary>
            One,
            /// <summary>
            /// A two-byte length prefix, for a MaxLength from 256 to 65535.
            /// </summary>
            Two,
            /// <summary>
            /// A four-byte length prefix. This is also used when no positive maximum is given.
            /// </summary>
            Four
        }
        public VariableLengthBytes VarLengthBytes
        {
            get { return _varLenBytes; }
        }

        /// <summary>
        /// The max length is the num characters in a string type or the number of bytes in a binary field etc.
        /// When this value is set, it is used to set the value for the VarLengthBytes.
        /// If this value is [1,255],then one byte variable length fields can be used in the database.
        /// If the value is greater than that, then the 16 bits are used [256, 65,535] to define the odd nature of variable length fields.
        /// If the value is greater than that, then the 32 bits are used to define the odd nature of variable length fields.
        /// </summary>
        public int MaxLength
        {
            get { return _maxLength; }
            // Setting the length always recomputes the prefix size, so the two values never
            // disagree. For example, 255 gives One, 256 gives Two, 65535 gives Two and 65536 gives
            // Four.
            protected set
            {
                _maxLength = value;
                if (_maxLength > 0)
                {
                    if (_maxLength <= Byte.MaxValue)
                        _varLenBytes = VariableLengthBytes.One;
                    else if (_maxLength <= UInt16.MaxValue)
                        _varLenBytes = VariableLengthBytes.Two;
                    else
                        _varLenBytes = VariableLengthBytes.Four;

                }
                else
                    _varLenBytes = VariableLengthBytes.Four;
            }
        }
        /// <summary>
        /// The number of bytes in a varchar definition.
        /// </summary>
        protected VariableLengthBytes _varLenBytes = VariableLengthBytes.Four;

        /// <summary>
        /// This class has private fields that need to be initialized.
        /// </summary>
        /// <param name="maxLength">
        /// The max length is the num characters in a string type or the number of bytes in a binary field etc.
        /// It will be used in conjunction with the correct database type to come up with the column descriptor that
        /// can be used in a DDL statement.
        /// Not to be confused with FieldLength which is specific to Binary Fields;
        /// </param>
        /// <param name="value"></param>
        /// <param name="valueType"></param>
        protected VariableLengthData(int maxLength, object value, Type valueType)
            : base(value, valueType)
        {
            // This goes through the property rather than the field so that the prefix size is
            // derived from the maximum. Before this line runs, the field initializer leaves it at
            // Four.
            MaxLength = maxLength;
        }
    }
}
