using AutoMapper;
using System.Reflection;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities
{
    internal static class AutoMapperMappingExpressionExtensions
    {
        /// <summary>
        /// Configures mapping expresion to ignore all existing destination members.
        /// </summary>
        /// <typeparam name="TSource">Source type.</typeparam>
        /// <typeparam name="TDestination">Destination type.</typeparam>
        /// <param name="expr">Mapping expression.</param>
        /// <returns></returns>
        public static IMappingExpression<TSource, TDestination> IgnoreAllMembers<TSource, TDestination>(this IMappingExpression<TSource, TDestination> expr)
        {
            // Only public properties are ignored, because GetProperties with no arguments returns
            // public members only; members mapped after this call can override the ignore.
            foreach (PropertyInfo prop in typeof(TDestination).GetProperties())
            {
                expr.ForMember(prop.Name, o => o.Ignore());
            }
            return expr;
        }
    }
}
