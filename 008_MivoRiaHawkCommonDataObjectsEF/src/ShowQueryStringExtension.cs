using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.Internal;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    public static class ShowQueryStringExtension
    {
        public static string ToQueryString<TEntity>(this IQueryable<TEntity> query)
        {
            // Calling Execute builds the query enumerator without iterating it, so no rows are
            // read here.
            var enumerator = query.Provider.Execute<IEnumerable>(query.Expression);
            var enumeratorType = enumerator.GetType();
            // These private field names belong to EF Core internals; if a provider version renames
            // them, GetField returns null and the casts below throw.
            var relationalQueryContextField = enumeratorType.GetField("_relationalQueryContext", BindingFlags.NonPublic | BindingFlags.Instance);
            var dataReaderFactoryField = enumeratorType.GetField("_relationalCommandCache", BindingFlags.NonPublic | BindingFlags.Instance);
            var relationalQueryContext = (RelationalQueryContext)relationalQueryContextField.GetValue(enumerator);
            var dataReaderFactory = (RelationalCommandCache)dataReaderFactoryField.GetValue(enumerator);
            // The command text is generated from the current parameter values, so it reflects this
            // exact query instance.
            var relationalCommand = dataReaderFactory.GetRelationalCommand(relationalQueryContext.ParameterValues);
            return relationalCommand.CommandText;
        }
    }
}
