using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace MivoRia.Agent.Domain.ValueTypes.TypeConverters
{
    /// <summary>
    /// This type converter supports conversion to/from "value" type from/to any of the numeric types or strings
    /// The "Value" struct "GetValue()" member is used to transport its "encapsulated" value
    /// </summary>
    /// <typeparam name="T">The "Value" struct type that encapsulates the value</typeparam>
    /// <typeparam name="P">The "Value" encapsulated type, restricted to the numeric types</typeparam>
    public partial class IntegralValueObjectConverter<T, P> : TypeConverter
    {
        // The value-type being "wrapped"
        private static readonly Type ValueType = typeof(T);

        // The primitive type field in the Value struct
        private static readonly Type PrimitiveType = typeof(P);

        /// <summary>
        /// Name of field in the "Value" struct that specifically tags "invalid" instances
        /// </summary>
        private const string InvalidFieldName = "Invalid";

        /// <summary>
        /// Name of member method of the "Value" struct that provides access to its primitive type
        /// </summary>
        private const string ValueMethodName = "GetValue";

        /// <summary>
        /// Decimal is absent, so a Value struct wrapping Decimal is rejected by the constructor and
        /// Decimal is never offered as a conversion type.
        /// </summary>
        private static readonly ISet<Type> AllNumericTypes = new HashSet<Type>()
        {
            typeof(System.Byte), typeof(System.SByte), typeof(System.Int16), typeof(System.UInt16), typeof(System.Int32),
            typeof(System.UInt32), typeof(System.Int64), typeof(System.UInt64), typeof(System.Single), typeof(System.Double)
        };

        /// <summary>
        /// Convert various types to the "Value" struct type
        /// Crucially, this dictionary must contain the compile-time-detectable Type values
        /// </summary>
        private static readonly Dictionary<Type, Func<Object, Object>> ConvertFromFunctorTable = new Dictionary<Type, Func<Object, Object>>
        {
            { typeof(System.Byte), ValueTypeFromNumericValue },
            { typeof(System.SByte), ValueTypeFromNumericValue },
            { typeof(System.Int16), ValueTypeFromNumericValue },
            { typeof(System.UInt16), ValueTypeFromNumericValue },
            { typeof(System.Int32), ValueTypeFromNumericValue },
            { typeof(System.UInt32), ValueTypeFromNumericValue },
            { typeof(System.Int64), ValueTypeFromNumericValue },
            { typeof(System.UInt64), ValueTypeFromNumericValue },
            { typeof(System.Single), ValueTypeFromNumericValue },
            { typeof(System.Double), ValueTypeFromNumericValue },
            { ValueType, obj_ => obj_ },
            { typeof(System.String), obj_ => ValueTypeFromString((System.String) obj_) }
        };

        /// <summary>
        /// Convert the "Value" struct type to various type
        /// Crucially, this dictionary must contain the compile-time-detectable Type values
        /// </summary>
        private static readonly Dictionary<Type, Func<T, Object>> ConvertToFunctorTable = new Dictionary<Type, Func<T, Object>>
        {
            { typeof(System.Byte), t_ => System.Convert.ToByte(ValueTypeToNumericValue(t_)) },
            { typeof(System.SByte), t_ => System.Convert.ToSByte(ValueTypeToNumericValue(t_)) },
            { typeof(System.Int16), t_ => System.Convert.ToInt16(ValueTypeToNumericValue(t_)) },
            { typeof(System.UInt16), t_ => System.Convert.ToUInt16(ValueTypeToNumericValue(t_)) },
            { typeof(System.Int32), t_ => System.Convert.ToInt32(ValueTypeToNumericValue(t_)) },
            { typeof(System.UInt32), t_ => System.Convert.ToUInt32(ValueTypeToNumericValue(t_)) },
            { typeof(System.Int64), t_ => System.Convert.ToInt64(ValueTypeToNumericValue(t_)) },
            { typeof(System.UInt64), t_ => System.Convert.ToUInt64(ValueTypeToNumericValue(t_)) },
            { typeof(System.Single), t_ => System.Convert.ToSingle(ValueTypeToNumericValue(t_)) },
            { typeof(System.Double), t_ => System.Convert.ToDouble(ValueTypeToNumericValue(t_)) },
            { ValueType, t_ => t_ },
            { typeof(System.String), t_ => t_.ToString() }
        };

        /// <summary>
        /// Convert numeric types from/to primitives 
        /// Crucially, this dictionary must contain the compile-time-detectable Type values
        /// </summary>
        private static readonly Dictionary<Type, Func<Object, Object>> NumericTypeConversionFunctorTable = new Dictionary<Type, Func<Object, Object>>
        {
            { typeof(System.Byte), obj_ => System.Convert.ToByte(obj_) },
            { typeof(System.SByte), obj_ => System.Convert.ToSByte(obj_) },
            { typeof(System.Int16), obj_ => System.Convert.ToInt16(obj_) },
            { typeof(System.UInt16), obj_ => System.Convert.ToUInt16(obj_) },
            { typeof(System.Int32), obj_ => System.Convert.ToInt32(obj_) },
            { typeof(System.UInt32), obj_ => System.Convert.ToUInt32(obj_) },
            { typeof(System.Int64), obj_ => System.Convert.ToInt64(obj_) },
            { typeof(System.UInt64), obj_ => System.Convert.ToUInt64(obj_) },
            { typeof(System.Single), obj_ => System.Convert.ToSingle(obj_) },
            { typeof(System.Double), obj_ => System.Convert.ToDouble(obj_) }
        };

       
        /// <summary>
        /// These are all the types that this converter can handle
        /// </summary>
        private static readonly ISet<Type> SupportedConversionTypes = new HashSet<Type>() { typeof(System.String) };

        /// <summary>
        /// The invalid value must be contained in the "Value" struct specific tag, determined statically
        /// </summary>
        private static T InvalidConst => (T)ValueType.GetField(InvalidFieldName).GetValue(null);

        /// <summary>
        /// Return true if the primitive type of our value struct is numeric
        /// </summary>
        private static bool PrimitiveTypeIsNumericType => AllNumericTypes.Contains(PrimitiveType);

        /// <summary>
        /// Constructor enforces value class constraints for compatible primitive type
        /// </summary>
        public IntegralValueObjectConverter()
        {
            // A P outside AllNumericTypes fails with InvalidOperationException when the converter
            // is created, not at each conversion.
            if(!PrimitiveTypeIsNumericType)
                throw new System.InvalidOperationException(String.Format("INTERNAL INTEGRITY FAILURE: Disallowed parameter type {0}: {1}", nameof(P), PrimitiveType));
        }

        /// <summary>
        /// Return true if source type can be converted to the "Value" struct type
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Handle!
            if (IsSupportedConversionType(sourceType))
                return true;

            // Fall through to base class
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Return true if the "Value" struct type can be converted to the destination type 
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Handle!
            if (IsSupportedConversionType(destinationType))
                return true;

            // Fall through to base class
            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Convert a supported source type to the "Value" struct type
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Primitive check
            if (value == null)
                throw new System.NotSupportedException("Cannot convert from null value!");
            
            // The result 
            Object convertedTo = null;

            // Look for the "from" value
            Func<Object, Object> convertF = null;
            // Lookup uses the exact runtime type, so only the listed numerics, T itself and String
            // are handled here; anything else goes to the base class, which throws
            // NotSupportedException. Numbers are converted to P with Convert, so out-of-range
            // input throws OverflowException.
            if (ConvertFromFunctorTable.TryGetValue(value.GetType(), out convertF))
                convertedTo = convertF(value);
            else
                // Fall through to base class
                convertedTo = base.ConvertFrom(context, culture, value);

            // The result is a boxed T. ValueTypeFromNumericValue yields null only when P has no
            // table entry, and the constructor check rules that out.
            return convertedTo;
        }

        /// <summary>
        /// Convert the "Value" struct type to a supported destination type
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Typical constraints
            if (value == null)
            {
                // A null source becomes an empty string; every other destination throws.
                if (destinationType == typeof(System.String))
                    return String.Empty;
                else
                    throw new System.NotSupportedException("Cannot convert null value!");
            }
            
            // The result target instance
            Object convertedTo = null;

            // Try to convert to target type 
            Func<T, Object> convertF = null;
            // value must be a boxed T or the cast throws InvalidCastException. Numeric
            // destinations read GetValue: an empty Nullable boxes to null and Convert.ToXxx(null)
            // returns 0, so such an Invalid becomes 0. Convert rounds to even when narrowing a
            // floating value to an integer, e.g. 2.5 to Int32 gives 2. The String destination uses
            // T.ToString, so Invalid yields its tag, and ValueTypeFromString maps that tag back.
            if (ConvertToFunctorTable.TryGetValue(destinationType, out convertF))
                convertedTo = convertF((T)value);
            else
                // Fall through to base class
                convertedTo = base.ConvertTo(context, culture, value, destinationType);

            return convertedTo;
        } 
        
        /// <summary>
        /// Take an opaque object instance and return a new Value object
        /// </summary>
        protected static Object InvokeValueTypeCtor(Object arg)
        {
            // T must have a public instance constructor taking exactly P. GetConstructor does not
            // match through widening, so arg must already be a P (see ValueTypeFromNumericValue).
            // Exceptions thrown by the constructor arrive wrapped in TargetInvocationException.
            return ValueType.GetConstructor(
                BindingFlags.Instance | BindingFlags.Public,
                null,
                new System.Type[] { PrimitiveType },
                null
                ).Invoke(new Object[] { arg });
        }

        /// <summary>
        /// Invoke the non-public value accessor of the "Value" struct through reflection
        /// </summary>
        protected static Object InvokeValueTypeValueAccessor(T entity)
        {
            // GetValue is found by name with NonPublic binding. It must stay a non-public,
            // parameterless instance method, or GetMethod returns null and the Invoke call throws
            // NullReferenceException.
            return ValueType.GetMethod(ValueMethodName, System.Reflection.BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(entity, null);
        }

        /// <summary>
        /// Take an numeric object and make a value instance, or return null if we can't
        /// </summary>
        protected static Object ValueTypeFromNumericValue(Object numberObj)
        {
            // The result Value instance
            Object valueTypeInstance = null;

            // Get truncated/extended object instance
            Func<Object, Object> convertF = null;
            // Convert to exactly P first, because the constructor lookup is by exact type. For
            // example, Int32 5 for Timestamp becomes Int64 5L, while Int32 40000 for ConnectionId
            // (Int16) throws OverflowException.
            if (NumericTypeConversionFunctorTable.TryGetValue(PrimitiveType, out convertF))
                valueTypeInstance = InvokeValueTypeCtor(convertF(numberObj));

            // Return Value instance or null
            return valueTypeInstance;
        }

        /// <summary>
        /// Take a string value potentially representing either the "Invalid" tag or a valid integer numeric value and return the appropriate "Value" instance
        /// </summary>
        protected static Object ValueTypeFromString(System.String valueStr)
        {
            // Invalid?
            if (valueStr == InvalidConst.ToString())
                return InvalidConst;

            // The invalid tag is tested first because it would not parse. P.Parse(String) uses the
            // current culture. A string such as "0" for Timestamp builds a value equal to
            // Timestamp.Invalid.
            try
            {
                // Defer to systems primitive conversion and then ctor. There are no static conversions for the targeted types
                return InvokeValueTypeCtor(
                    PrimitiveType.GetMethod(
                    "Parse",
                    new Type[] { typeof(System.String) })
                    .Invoke(null, new Object[] { valueStr }));
            }
            catch (TargetInvocationException xcpt)
            {
                // Rethrow the FormatException or OverflowException from Parse itself, so callers
                // do not see the reflection wrapper.
                throw xcpt.InnerException;
            }
        }

        /// <summary>
        /// Return true if the type can be converted from/to the "Value" struct type
        /// </summary>
        protected bool IsSupportedConversionType(Type conversionType)
        {
            // P and T always convert. Other numerics are accepted because the constructor already
            // guarantees P is numeric.
            if (conversionType == PrimitiveType || conversionType == ValueType)
                return true;
            else
                if (PrimitiveTypeIsNumericType && AllNumericTypes.Contains(conversionType))
                    return true;

            // Only String remains; any other type falls to the base class.
            return SupportedConversionTypes.Contains(conversionType);
        }
    }
}
