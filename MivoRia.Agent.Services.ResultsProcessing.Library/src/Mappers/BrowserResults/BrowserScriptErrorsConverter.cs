/*
 * Rebuilds script error records from five parallel lists in a metrics dictionary: line numbers,
 * error codes, messages, URLs and repeat counts. Index i across all five lists describes one
 * error. A missing list, an empty line-number list or any length mismatch returns an empty array
 * instead of a partial result. Entries that carry no information are skipped, and numeric values
 * of mixed runtime types are normalised through ToInt.
 */
using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Foundation.Mapping.Helpers;
using MivoRia.Agent.Foundation.Mapping.Interfaces;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Mappers.BrowserResults;

internal sealed class BrowserScriptErrorsConverter : IValueConverter<IReadOnlyDictionary<string, object>, IReadOnlyList<BrowserScriptErrorResultModel>>
{
    public IReadOnlyList<BrowserScriptErrorResultModel> Convert(IReadOnlyDictionary<string, object> source)
    {
        IReadOnlyList<object>? lineNumbers = (List<object>?)MappingValueExtractor.GetValues(source, "web-browser.results.page.metrics.script-errors.line-numbers.list-numeric");
        IReadOnlyList<object>? errorCodes = (List<object>?)MappingValueExtractor.GetValues(source, "web-browser.results.page.metrics.script-errors.error-codes.list-numeric");
        IReadOnlyList<object>? messages = (List<object>?)MappingValueExtractor.GetValues(source, "web-browser.results.page.metrics.script-errors.messages.list-string");
        IReadOnlyList<object>? urls = (List<object>?)MappingValueExtractor.GetValues(source, "web-browser.results.page.metrics.script-errors.urls.list-string");
        IReadOnlyList<object>? repeatCounts = (List<object>?)MappingValueExtractor.GetValues(source, "web-browser.results.page.metrics.script-errors.count-repeats.list-numeric");

        // All five lists must be the same non-empty length. For example, three line numbers with
        // only two messages returns an empty result.
        if (lineNumbers is null ||
            errorCodes is null ||
            messages is null ||
            urls is null ||
            repeatCounts is null ||
            lineNumbers.Count == 0 ||
            errorCodes.Count != lineNumbers.Count ||
            messages.Count != lineNumbers.Count ||
            urls.Count != lineNumbers.Count ||
            repeatCounts.Count != lineNumbers.Count)
        {
            return Array.Empty<BrowserScriptErrorResultModel>();
        }

        List<BrowserScriptErrorResultModel> scriptErrors = new List<BrowserScriptErrorResultModel>(lineNumbers.Count);
        for (int i = 0; i < lineNumbers.Count; i++)
        {
            int lineNumber = ToInt(lineNumbers[i]);
            int errorCode = ToInt(errorCodes[i]);
            string? message = messages[i] as string;
            string? url = urls[i] as string;

            if (lineNumber == 0 && errorCode == 0 && string.IsNullOrEmpty(message) && string.IsNullOrEmpty(url))
            {
                continue;
            }

            scriptErrors.Add(new BrowserScriptErrorResultModel
            {
                LineNumber = lineNumber,
                ErrorCode = errorCode,
                Message = message,
                Url = url,
                CountRepeats = ToInt(repeatCounts[i])
            });
        }

        return scriptErrors;
    }

    /// <summary>
    /// Long, double and float values are converted in a checked context, so out-of-range values
    /// throw OverflowException. Fractions are rounded with Math.Round's default banker's rounding,
    /// so 2.5 becomes 2 and 3.5 becomes 4. Numeric strings are parsed, and anything else, including
    /// null and unparseable text, becomes 0.
    /// </summary>
    private int ToInt(object value) => value switch
    {
        int i => i,
        long l => checked((int)l),
        double d => checked((int)Math.Round(d)),
        float f => checked((int)Math.Round(f)),
        decimal m => (int)Math.Round(m),
        string s when int.TryParse(s, out int parsed) => parsed,
        _ => 0
    };
}
