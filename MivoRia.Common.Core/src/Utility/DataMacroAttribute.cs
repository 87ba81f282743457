/*
 * Builds, for a type T, a dictionary from lower-cased macro names to compiled delegates that read
 * a property marked with DataMacroAttribute and return its value as a string. InitializeMacros
 * reflects over T's public properties, takes the attribute's Name or else the property name, and
 * compiles one expression tree per property. DateTime and nullable DateTime values go through two
 * private helpers found by reflection, which format through DateTimeUtility. Other value types
 * call their parameterless ToString, and reference types give null when the value is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MivoRia.Common.Shared;

namespace MivoRia.Common.Core.Utility {
    public class DataMacroAttribute : Attribute {
        public string Name { get; set; }

        public DataMacroAttribute() {}

        public DataMacroAttribute(string name) {
            Name = name;
        }

#pragma warning disable CA1062
        public static Dictionary<string, Func<T, string>> InitializeMacros<T>() {
            // The helpers are looked up by name as static non-public methods, so renaming either
            // one leaves the matching variable null and the expression build below fails.
            var handleDateTime = typeof(DataMacroAttribute).GetMethod("HandleDateTime", BindingFlags.Static | BindingFlags.NonPublic);
            var handleDateTimeNullable = typeof(DataMacroAttribute).GetMethod("HandleDateTimeNullable", BindingFlags.Static | BindingFlags.NonPublic);

            var macros = new Dictionary<string, Func<T, string>>();
            // Properties without the attribute are dropped, and an attribute whose Name is null
            // falls back to the property's own name.
            var properties = typeof(T)
                    .GetProperties()
                    .Select(p => (property: p, attribute: Attribute.GetCustomAttribute(p, typeof(DataMacroAttribute)) as DataMacroAttribute))
                    .Where(propertyAttribute => propertyAttribute.attribute != null)
                    .Select(propertyAttribute => (property: propertyAttribute.property, name: propertyAttribute.attribute.Name ?? propertyAttribute.property.Name));

            foreach ((var property, var name) in properties) {
                Type propertyType = property.PropertyType;
                var getMethod = property.GetGetMethod();
                var toStringMethod = propertyType.GetMethods(BindingFlags.Instance | BindingFlags.Public)
                        .First(m => m.Name == "ToString" && m.GetParameters().Length == 0);
                Func<T, string> func;
                var instance = Expression.Parameter(typeof(T), "instance");
                if (propertyType == typeof(DateTime)) {
                    Expression body = Expression.Call(handleDateTime, Expression.Call(instance, getMethod));
                    func = Expression.Lambda<Func<T, string>>(body, instance).Compile();
                } else if (propertyType == typeof(DateTime?)) {
                    Expression body = Expression.Call(handleDateTimeNullable, Expression.Call(instance, getMethod));
                    func = Expression.Lambda<Func<T, string>>(body, instance).Compile();
                } else if (propertyType.IsValueType) {
                    var body = Expression.Call(Expression.Call(instance, getMethod), toStringMethod);
                    func = Expression.Lambda<Func<T, string>>(body, instance).Compile();
                } else {
                    // The getter result is stored once in a block variable, and the block returns
                    // null instead of calling ToString on a null reference.
                    LabelTarget labelTarget = Expression.Label(typeof(string));
                    LabelExpression nullReturnLabel = Expression.Label(labelTarget, Expression.Constant(null, typeof(string)));
                    var propertyValue = Expression.Parameter(propertyType, "propertyValue");
                    var assignment = Expression.Assign(propertyValue, Expression.Call(instance, getMethod));
                    Expression toStringCall = Expression.Call(propertyValue, toStringMethod);
                    ConditionalExpression conditional = Expression.IfThenElse(Expression.Equal(propertyValue, Expression.Constant(null, propertyType)), Expression.Return(labelTarget, Expression.Constant(null, typeof(string))), Expression.Return(labelTarget, toStringCall));
                    var block = Expression.Block(new[] {propertyValue}, assignment, conditional, nullReturnLabel);
                    func = Expression.Lambda<Func<T, string>>(block, instance).Compile();
                }

                // Keys are lower-cased and written through the indexer, so two properties
                // resolving to the same name, such as "Id" and "ID", do not throw; the later one
                // silently replaces the earlier.
                macros[name.ToLower()] = func;
            }

            return macros;
        }
#pragma warning restore CA1062

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0051:Remove unused private members", Justification = "Used by reflection")]
        private static string HandleDateTime(DateTime timestamp) {
            return DateTimeUtility.GetString(timestamp, DateTimeUtility.Format.YYYYMMDDHHMISS);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0051:Remove unused private members", Justification = "Used by reflection")]
        private static string HandleDateTimeNullable(DateTime? timestamp) {
            // A missing value gives null, matching what the reference-type branch returns for a
            // null property.
            if (!timestamp.HasValue)
                return null;
            return HandleDateTime(timestamp.Value);
        }
    }
}
