/*
 * Builds one compiled delegate per closed type T, in the static constructor, and Clear(T) only
 * invokes it. The delegate resets every member whose AutoMemberAttribute has DoClear set, in the
 * order ReflectionUtility.GetMembers returns them. A reference-type member whose attribute has
 * RndHasValuePercentage of 100 and whose type has a public parameterless Clear() is cleared in
 * place when it is non-null. Every other marked member is assigned a default: a zeroed value for
 * value types, an empty string for such strings, and null for other reference types.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.Utility
{
    /// <summary>
    /// Creates and caches clear action (using only members marked for auto-clear)
    /// 
    /// NOTE: for reference-type members with a public 'Clear()' method, calls that method instead
    /// </summary>
    public static class AutoClearUtility<T>
    {
        /// <summary>
        /// Static fields of a generic class are separate for each closed type, so each T gets its
        /// own delegate, built once.
        /// </summary>
        private static Action<T> _clear;

        static AutoClearUtility()
        {
            // Build a clear expression for each member marked for auto-clear in the type
            //
            var instance = Expression.Parameter(typeof(T), "instance");
            // Collects one statement per marked member; they run in sequence inside the compiled
            // block.
            var exprs = new List<Expression>();

            var members = ReflectionUtility.GetMembers(typeof(T));
            foreach (var mr in members)
            {
                // A member counts only when it has the attribute and DoClear is true; the out
                // value is read again further down.
                bool isAutoClearMember = mr.HasCustomAttribute<AutoMemberAttribute>(out var autoMemberAttr)
                                    && autoMemberAttr.DoClear;

                if (isAutoClearMember)
                {
                    var memberType = mr.MemberType;

                    // True only for reference types with RndHasValuePercentage equal to 100, so
                    // value types never take the Clear() path below.
                    bool isNullable = !memberType.IsValueType && autoMemberAttr.RndHasValuePercentage == 100;

                    // Uses the property when the member has one, and the field otherwise.
                    var memberAccessExpr = Expression.MakeMemberAccess(
                        instance,
                        ((MemberInfo)mr.PropertyInfo ?? mr.FieldInfo));

                    // if memberType has a Clear() method it will be called to clear it

                    if (isNullable)
                    {
                        // Only public instance methods are searched, inherited ones included;
                        // Array.Find returns the first method named Clear with no parameters, or
                        // null.
                        var clearMethods = memberType.GetMethods(
                            BindingFlags.Public | BindingFlags.Instance);
                        var allMethodsClear = Array.Find(clearMethods, z => z.Name == "Clear" && z.GetParameters().Length == 0);
                        if (allMethodsClear != null)
                        {
                            // Emits "if (member != null) member.Clear();" so the existing object
                            // is kept and emptied, and a null member stays null.
                            exprs.Add(
                                Expression.IfThen(
                                    Expression.NotEqual(
                                        Expression.Constant(null),
                                        memberAccessExpr
                                        ),
                                    Expression.Call(
                                        memberAccessExpr,
                                        allMethodsClear
                                    )
                                )
                            );
                            // Skips the default-value assignment below for members cleared through
                            // Clear().
                            continue;
                        }
                    }

                    Expression memberDefaultValueExpr;

                    if (memberType.IsValueType)
                    {
                        // Activator.CreateInstance gives a zeroed instance for a value type, and
                        // null for a Nullable<X>, which makes this constant untyped.
                        memberDefaultValueExpr = Expression.Constant(Activator.CreateInstance(memberType));
                        // Nullable.GetUnderlyingType returns null or the underlying type, never
                        // memberType itself, so the Convert is applied to every value type; for
                        // int? it turns the untyped null constant into a typed int? null.
                        if (Nullable.GetUnderlyingType(memberType) != memberType)
                            memberDefaultValueExpr = Expression.Convert(memberDefaultValueExpr, memberType);
                    }
                    else if (isNullable && memberType == typeof(string))
                    {
                        // null string random gen is always meant to not be null
                        memberDefaultValueExpr = Expression.Constant(string.Empty);
                    }
                    else
                    {
                        // The null constant is converted to the member's type so that the
                        // assignment's types match.
                        memberDefaultValueExpr = Expression.Convert(
                            Expression.Constant(null),
                            memberType);
                    }

                    exprs.Add(
                        Expression.Assign(
                            Expression.MakeMemberAccess(
                                instance,
                                ((MemberInfo)mr.PropertyInfo ?? mr.FieldInfo)),
                            memberDefaultValueExpr)
                    );
                }
            }

            // Compiles the statements into an Action<T> whose single parameter is the instance
            // being cleared.
            _clear = Expression.Lambda<Action<T>>(
                Expression.Block(exprs),
                instance)
            .Compile();
        }

        /// <summary>
        /// Clears the marked members of a given item
        /// </summary>
        /// <param name="item"></param>
        public static void Clear(T item) => _clear(item);
    }
}
