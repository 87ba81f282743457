/*
 * Converts a value type T to and from its string form. Strings equal to Invalid's text become
 * Invalid; other strings are passed to T's public constructor that takes one string. Char arrays
 * are first turned into a string, and ConvertTo uses ToString. T must declare a public static
 * field named Invalid and that string constructor, both reached by reflection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace MivoRia.Agent.Domain.ValueTypes.TypeConverters
{
    public class StringValueObjectConverter<T> : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return (sourceType != null) &&
                   (((sourceType == typeof(string)) ||
                    ConvertFromFunctorTable.ContainsKey(sourceType) ||
                    (sourceType == ValueType)) || base.CanConvertFrom(context, sourceType));
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return ((destinationType == typeof(string)) ||
                    (destinationType == ValueType)) ? true : base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value == null) throw new NotSupportedException("Cannot convert from null value!");

            if (value.GetType() == typeof(string))
            {
                // value.Equals compares the string with Invalid's ToString text, so that text
                // yields the Invalid instance rather than a new T.
                if (value.Equals(InvalidConst.ToString()))
                    return InvalidConst;

                // Activator.CreateInstance calls T's constructor taking one string, and exceptions
                // thrown inside it arrive wrapped in TargetInvocationException.
                return Activator.CreateInstance(ValueType, (string)value);
            }
            else if (ConvertFromFunctorTable.TryGetValue(value.GetType(), out Func<object, object> functor))
            {
                // The functor builds a string, so the recursive call lands in the string branch
                // above.
                return ConvertFrom(context, culture, functor(value));
            }
            else if (value.GetType() == ValueType)
            {
                return value;
            }
            else
            {
                return base.ConvertFrom(context, culture, value);
            }
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value == null)
            {
                // Null converts to an empty string, and to no other type.
                if (destinationType == typeof(string)) return string.Empty;

                throw new NotSupportedException("Cannot convert null value!");
            }

            if (destinationType == typeof(string))
            {
                // Any non-null value is turned into text with its own ToString, without checking
                // that it is a T.
                return value.ToString();
            }
            else if (destinationType == ValueType)
            {
                return value;
            }
            else
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }

        private static T InvalidConst { get { return (T)ValueType.GetField(InvalidFieldName).GetValue(null); } }

        private const string InvalidFieldName = "Invalid";
        
        private static readonly Dictionary<Type, Func<object, object>> ConvertFromFunctorTable = new Dictionary<Type, Func<object, object>>()
        {
            { typeof(char[]), (object t_) => new string((char[])t_)},
            { typeof(IReadOnlyList<char>), (object t_) => new string(((IReadOnlyList<char>)t_).ToArray())},
            { typeof(IList<char>), (object t_) => new string(((IList<char>)t_).ToArray())},
        };
        
        private static readonly Type ValueType = typeof(T);
    }
}
