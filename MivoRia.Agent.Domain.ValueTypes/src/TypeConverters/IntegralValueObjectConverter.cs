/*
 * Converts a struct T that wraps a numeric primitive P to and from strings, the ten types in
 * AllNumericTypes, P and T. It works by reflection on members T must declare: a public constructor
 * taking P, a public static field named Invalid and a non-public instance method GetValue.
 * Incoming numbers are narrowed to P with Convert before construction, and strings are parsed with
 * P.Parse unless they match Invalid's text. Outgoing numbers come from GetValue converted with
 * Convert.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace MivoRia.Agent.Domain.ValueTypes.TypeConverters
{
    public class IntegralValueObjectConverter<T,P> : TypeConverter
    {
        public IntegralValueObjectConverter()
        {
            // P must be one of the types in AllNumericTypes, so a converter whose P is, for
            // example, string throws here when created.
            if (!PrimitiveTypeIsNumericType)
            {
                throw new InvalidOperationException($"INTERNAL INTEGRITY FAILURE: Disallowed parameter type {nameof(P)}: {PrimitiveType}");
            }
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return IsSupportedConversionType(sourceType)
                ? true : base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return IsSupportedConversionType(destinationType)
                ? true : base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value == null) throw new NotSupportedException("Cannot convert from null value!");

            object resultObj = null;

            // The table is keyed by the exact runtime type. An int therefore reaches
            // ValueTypeFromNumericValue, while unknown types fall back to TypeConverter's own
            // handling.
            if (ConvertFromFunctorTable.TryGetValue(value.GetType(), out Func<object, object> conversionFunctor))
            {
                resultObj = conversionFunctor(value);
            }
            else
            {
                resultObj = base.ConvertFrom(context, culture, value);
            }

            return resultObj;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value == null)
            {
                if (destinationType == typeof(string)) return string.Empty;

                throw new NotSupportedException("Cannot convert null value!");
            }

            object resultObj = null;

            if (ConvertToFunctorTable.TryGetValue(destinationType, out Func<T, object> conversionFunctor))
            {
                // The cast requires value to be a T, so any other type throws InvalidCastException
                // here.
                resultObj = conversionFunctor((T)value);
            }
            else
            {
                resultObj = base.ConvertTo(context, culture, value, destinationType);
            }

            return resultObj;
        }

        protected static object InvokeValueTypeCtor(object arg)
        {
            // T must declare a public instance constructor taking exactly P. Exceptions thrown by
            // that constructor arrive wrapped in TargetInvocationException.
            var ctorInfo = ValueType.GetConstructor(
                BindingFlags.Instance | BindingFlags.Public, null,
                new Type[] { PrimitiveType }, null);

            return ctorInfo.Invoke(new object[] { arg });
        }

        protected static object InvokeValueTypeValueAccessor(T entity)
        {
            // GetValue is found by name among non-public instance methods, so renaming it in T
            // breaks every conversion to a number.
            var methodInfo = ValueType.GetMethod(ValueMethodName, BindingFlags.NonPublic | BindingFlags.Instance);

            return methodInfo.Invoke(entity, null);
        }

        protected static object ValueTypeFromNumericValue(object numberObj)
        {
            object valueObj = null;

            // Convert moves the number to P first: for ConnectionId an int 42 becomes short 42,
            // and an int 40000 throws OverflowException. A double passed to an integral P is
            // rounded, with halves going to the even neighbour.
            if (NumericTypeConversionFunctorTable.TryGetValue(PrimitiveType, out Func<object, object> conversionFunctor))
            {
                valueObj = InvokeValueTypeCtor(conversionFunctor(numberObj));
            }

            return valueObj;
        }

        protected static object ValueTypeFromString(string valueStr)
        {
            // Strings equal to Invalid's ToString text, such as "<ConnectionId.Invalid>", map
            // straight back to Invalid before any parsing is tried.
            if (valueStr == InvalidConst.ToString())
                return InvalidConst;

            try
            {
                // P.Parse(string) uses the current culture. Reflection wraps its FormatException
                // or OverflowException in TargetInvocationException, which the catch unwraps so
                // callers see the original exception type.
                var methodInfo = PrimitiveType.GetMethod("Parse", new Type[] { typeof(string) });
                return InvokeValueTypeCtor(methodInfo.Invoke(null, new object[] { valueStr }));
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        protected static object ValueTypeToNumericValue(T entity)
        {
            // Invalid has no number, so it is rejected here. For types whose Invalid holds zero,
            // such as Timestamp, any zero value is rejected too.
            if (entity.Equals(InvalidConst))
                throw new InvalidCastException("entity equals entity.Invalid");

            // The unboxing cast needs GetValue to return P, or a P? that holds a value.
            return (P)InvokeValueTypeValueAccessor(entity);
        }

        protected bool IsSupportedConversionType(Type conversionType)
        {
            // Instances exist only after the constructor check, so the numeric test here always
            // holds and every type in AllNumericTypes counts as supported.
            return  conversionType == PrimitiveType ||
                    conversionType == ValueType ||
                    (PrimitiveTypeIsNumericType && 
                     AllNumericTypes.Contains(conversionType)) ||
                     SupportedConversionTypes.Contains(conversionType);
        }

        private static T InvalidConst
        {
            // T must declare a public static field named Invalid, which is read by reflection on
            // every access.
            get { return (T)ValueType.GetField(InvalidFieldName).GetValue(null); }
        }

        private static bool PrimitiveTypeIsNumericType { get => AllNumericTypes.Contains(PrimitiveType); }

        private const string InvalidFieldName = "Invalid";
        
        private static readonly Type ValueType = typeof(T);
        private static readonly Type PrimitiveType = typeof(P);

        private static readonly ISet<Type> AllNumericTypes = new HashSet<Type>()
        {
            typeof(byte), typeof(sbyte),
            typeof(short), typeof(ushort),
            typeof(int), typeof(uint),
            typeof(long), typeof(ulong),
            typeof(float), typeof(double),
        };

        /// <summary>
        /// Static fields initialise in declaration order, and this table uses ValueType as a key,
        /// so ValueType must stay declared above it.
        /// </summary>
        private static readonly
            Dictionary<Type, Func<object, object>> ConvertFromFunctorTable =
                new Dictionary<Type, Func<object, object>>()
        {
            { typeof(byte), ValueTypeFromNumericValue },
            { typeof(sbyte), ValueTypeFromNumericValue },
            { typeof(short), ValueTypeFromNumericValue },
            { typeof(ushort), ValueTypeFromNumericValue },
            { typeof(int), ValueTypeFromNumericValue },
            { typeof(uint), ValueTypeFromNumericValue },
            { typeof(long), ValueTypeFromNumericValue },
            { typeof(ulong), ValueTypeFromNumericValue },
            { typeof(float), ValueTypeFromNumericValue },
            { typeof(double), ValueTypeFromNumericValue },
            { ValueType, (object obj_) => obj_ },
            { typeof(string), (object obj_) => ValueTypeFromString((string)obj_) },
        };

        private static readonly
            Dictionary<Type, Func<T, object>> ConvertToFunctorTable = new
                Dictionary<Type, Func<T, object>>()
        {
            { typeof(byte), (T t_) => Convert.ToByte(ValueTypeToNumericValue(t_))},
            { typeof(sbyte), (T t_) => Convert.ToSByte(ValueTypeToNumericValue(t_))},

            { typeof(short), (T t_) => Convert.ToInt16(ValueTypeToNumericValue(t_))},
            { typeof(ushort), (T t_) => Convert.ToUInt16(ValueTypeToNumericValue(t_))},

            { typeof(int), (T t_) => Convert.ToInt32(ValueTypeToNumericValue(t_))},
            { typeof(uint), (T t_) => Convert.ToUInt32(ValueTypeToNumericValue(t_))},

            { typeof(long), (T t_) => Convert.ToInt64(ValueTypeToNumericValue(t_))},
            { typeof(ulong), (T t_) => Convert.ToUInt64(ValueTypeToNumericValue(t_))},

            { typeof(float), (T t_) => Convert.ToSingle(ValueTypeToNumericValue(t_))},
            { typeof(double), (T t_) => Convert.ToDouble(ValueTypeToNumericValue(t_))},

            { ValueType, (T t_) => t_},

            { typeof(string), (T t_) => t_.ToString() },
        };

        private static readonly Dictionary<Type, 
            Func<object, object>> NumericTypeConversionFunctorTable = 
                new Dictionary<Type, Func<object, object>>()
        {
            { typeof(byte), (obj_) => Convert.ToByte(obj_)},
            { typeof(sbyte), (obj_) => Convert.ToSByte(obj_)},

            { typeof(short), (obj_) => Convert.ToInt16(obj_)},
            { typeof(ushort), (obj_) => Convert.ToUInt16(obj_)},

            { typeof(int), (obj_) => Convert.ToInt32(obj_)},
            { typeof(uint), (obj_) => Convert.ToUInt32(obj_)},

            { typeof(long), (obj_) => Convert.ToInt64(obj_)},
            { typeof(ulong), (obj_) => Convert.ToUInt64(obj_)},

            { typeof(float), (obj_) => Convert.ToSingle(obj_)},
            { typeof(double), (obj_) => Convert.ToDouble(obj_)},
        };

        private static readonly ISet<Type> SupportedConversionTypes = new HashSet<Type>()
        {
            typeof(string)
        };

        private const string ValueMethodName = "GetValue";
    }
}
