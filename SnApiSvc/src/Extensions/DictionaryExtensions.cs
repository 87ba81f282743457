using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Hawk.Agent.Service.Api.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Formats each item with format ({0} = key, {1} = value) and joins the results, for
        /// example "{0}=\"{1}\" " gives a="1" b="2" .
        /// </summary>
        public static string ItemsToString<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, string format)
        {
            return dictionary == null ? "" : string.Concat(dictionary.Select(item => string.Format(format, item.Key, item.Value)));
        }
    }
}
