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
            // EF Core 5+ builds the SQL text (with its parameter declarations) itself; the
            // reflection over its internal enumerator that EF Core 3.1 needed no longer applies.
            return EntityFrameworkQueryableExtensions.ToQueryString(query);
        }
    }
}
