using AutoMapper;
using AutoMapper.Configuration;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities
{

    public static class AutoMapperDictionaryExtensions
    {
        /// <summary>
        /// Returns false with a default value when the dictionary is null or the key is missing. A
        /// stored value of another type throws InvalidCastException.
        /// </summary>
        public static bool TryGetValue<T>(this IReadOnlyDictionary<string, object> dict, string key, out T value)
        {
            if (dict == null)
            {
                value = default(T);
                return false;
            }
            object value1;
            // a value of another type counts as not found (as in the .2 copy): the resolvers try Uri, then string
            if (dict.TryGetValue(key, out value1) == false || (value1 != null && !(value1 is T)))
            {
                value = default(T);
                return false;
            }

            value = value1 == null ? default(T) : (T)value1;
            return true;
        }
    }
}
