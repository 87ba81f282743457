using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace MivoRia.Agent.Domain.ValueTypes.TypeConverters
{
    /// <summary>
    /// This type converter supports conversion to/from "value" type from/to string only
    /// The "Value" struct "ToString()" member is used to transport its "encapsulated" value
    /// </summary>
    /// <typeparam name="T">The "Value" struct type</typeparam>
    public class StringValueObjectConverter<T> : TypeConverter
    {
        // "Value" struct contained value
        private static readonly Type ValueType = typeof(T);

        /// <summary>
        /// Name of field in the "Value" struct that specifically tags "invalid" instances
        /// </summary>
        private const string InvalidFieldName = "Invalid";

        /// <summary>
        /// "Convert to string" operator is from char collections and char array
        /// </summary>
        private static readonly Dictionary<Type, Func<Object, Object>> ConvertFromFunctorTable  = new Dictionary<Type, Func<Object, Object>>()
        {
            { typeof(char[]), t_ => new String((char[]) t_) },
            { typeof(IReadOnlyList<char>), t_ => new String(((IReadOnlyList<char>)t_).ToArray()) },
            { typeof(IList<char>), t_ => new String(((IList<char>)t_).ToArray()) }
        };

        /// <summary>
        /// Reference "Value" struct instance with fields in the "Invalid" state
        /// </summary>
        private static T InvalidConst => (T)ValueType.GetField(InvalidFieldName).GetValue(null);

        /// <summary>
        /// Answer the question as to whether type converter can convert value of "source type" to the "Value" struct type
        /// </summary>
        public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
        {
            // Default test
            if (sourceType == null)
                return false;

            // Implicit conversions
            if (sourceType == typeof(String))
                return true;

            // Explicit conversions
            if (ConvertFromFunctorTable.ContainsKey(sourceType))
                return true;

            // String can be converted directly to or from "Value" struct type
            if (sourceType == ValueType)
                return true;

            // Base Type doesn't support conversion from "sourceType" in this particular case ... or at all
            return base.CanConvertFrom( context, sourceType );
        }

        /// <summary>
        /// Answer the question as to whether type converter can convert from the "Value" struct type to the destination type
        /// Only string conversions are supported
        /// </summary>
        public override bool CanConvertTo( ITypeDescriptorContext context, Type destinationType )
        {
            // Only String and T are offered as destinations, matching what ConvertTo handles.
            if (destinationType == typeof(String))
                return true;

            if (destinationType == ValueType)
                return true;

            return base.CanConvertTo( context, destinationType );
        }

        /// <summary>
        /// Attempt to convert value into "Actual" value of "Value" struct type
        /// </summary>
        public override object ConvertFrom( ITypeDescriptorContext context, CultureInfo culture, object value )
        {
            // Default test
            if (value == null)
                throw new System.NotSupportedException("Cannot convert from null value!");

            // Source "value" is a string
            if (value.GetType() == typeof(String))
                // Is it the expected invalid value?
                return value.Equals(InvalidConst.ToString()) ?
                    InvalidConst :
                    // Legal string, to "Value" struct type 
                    Activator.CreateInstance(ValueType, (String)value);

            // Explicit conversions
            Func<Object, Object> convertFunc = null;
            // Matched on the exact runtime type of value, so a source converts here only if its
            // GetType() equals a key.
            if (ConvertFromFunctorTable.TryGetValue(value.GetType(), out convertFunc))
                return ConvertFrom( context, culture, convertFunc(value) );

            // Source "value" is already of the destination type
            if (value.GetType() == ValueType)
                return value;

            // Otherwise convert using the base object type ... which does not support our types
            return base.ConvertFrom( context, culture, value );  
        }
        /// <summary>
        /// Attempt to convert the "Value" struct type into the destination type
        /// </summary>
        public override object ConvertTo( ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType )
        {
            // Default test
            if (value == null)
            {
                // A null source becomes an empty string; any other destination throws.
                if (destinationType == typeof(System.String))
                    return string.Empty;
                else
                    throw new System.NotSupportedException("Cannot convert null value!");
            }

            // ToString carries the value. Invalid yields its tag, which ConvertFrom compares
            // against to return Invalid. Any other string is passed to a public T(String)
            // constructor, so the pair round-trips.
            if (destinationType == typeof( System.String ))
                // Get the string value from the "Value" struct type
                return value.ToString();

            // Already a T; returned as is.
            if (destinationType == ValueType)
                // Nothing to do
                return value;

            // Everything falls through to base type, which does not support our types
            return base.ConvertTo( context, culture, value, destinationType );
        }
    }
}
