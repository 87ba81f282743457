/*
 * Read-only view of a dimension filter: string patterns with their Regex forms, a set of numbers,
 * a boolean, a bit mask, restricted-IP entries and a dictionary from long keys to sets of longs.
 * Every member is get-only, so callers cannot replace these members through the interface.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MivoRia.Common.Interfaces.Orchestra
{
    public interface IOrchestraDimensionFilter
    {
        bool AcceptNullFilter { get; }

        long BitFlagFilter { get; }

        bool? BooleanFilter { get; }

        Dictionary<long, HashSet<long>> DictionaryFilterLabelKeyValues { get; }

        bool HasFiltersOrAcceptNullFilter { get; }
        bool HasNumericFilters { get; }

        bool HasStringFilters { get; }
        bool IsFilterExclude { get; }

        bool IsFilterOnly { get; }

        bool IsFilterQueryString { get; }

        bool IsRegexCaseInsensitive { get; }

        List<IOrchestraRestrictedIPData> ListFilterRestrictedIPData { get; }
        List<string> ListFilterPatterns { get; }

        List<Regex> ListFilterPatternsRegex { get; }
        int RegexBitFlags { get; }

        HashSet<double> SetFilterNumerics { get; }
        bool TreatAsReplacementFilter { get; }
    }
}
