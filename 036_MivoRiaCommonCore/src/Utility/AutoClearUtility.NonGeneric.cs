/*
 * Routes an object to AutoClearUtility<T>.Clear for its runtime type, compiling one delegate per
 * type and caching it for later calls.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace MivoRia.Common.Core.Utility
{
    public static class AutoClearUtility
    {
        public static void Clear(object obj)
        {
            // A null obj throws at GetType; concurrent first calls for one type may each build a
            // delegate, but only one is kept.
            var action=_dictionary.GetOrAdd(obj.GetType(),type =>
            {
                var mi = typeof(AutoClearUtility<>).MakeGenericType(type).GetMethod(nameof(AutoClearUtility<object>.Clear));

                var instParam = Expression.Parameter(typeof(object), "instance");

                var expr=Expression.Lambda<Action<object>>(Expression.Call(
                    mi,
                    Expression.Convert(instParam,type)), instParam);

                return expr.Compile();
            });
            
            action(obj);
        }
        /// <summary>
        /// Keyed by exact runtime type, so each subclass gets its own delegate.
        /// </summary>
        static System.Collections.Concurrent.ConcurrentDictionary<Type, Action<object>> _dictionary=new System.Collections.Concurrent.ConcurrentDictionary<Type, Action<object>>();
    }
}
