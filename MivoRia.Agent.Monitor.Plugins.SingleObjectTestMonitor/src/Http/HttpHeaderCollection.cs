/*
 * Keeps HTTP request headers in two lists, one for the transaction and one for the current step,
 * and answers lookups that combine them. A header with a null ChildRegex is a root-level header. A
 * header with a regex applies to child hosts. Step headers follow a HeaderType cycle driven by the
 * caller. They are added as New, ConsolidateStepLevelData turns them Applicable, and the next
 * ClearPreviousStepData drops them. GetHeaderValue sees only Applicable headers and prefers step
 * values. Cookie headers from both levels are merged cookie by cookie.
 */
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Http;

internal class HttpHeaderCollection : IHttpHeaderCollection
{
    public HttpHeaderCollection(IReadOnlyDictionary<string, string> headers)
    {
        foreach (var header in headers)
        {
            // Constructor headers become root-level transaction headers of type New. Nothing in
            // this class changes the type of transaction headers, and GetHeaderValue and
            // GetConsolidatedCookieValue require Applicable. So these headers show up through
            // GetAllHeaders but not through those lookups.
            TransactionRequestHeaders.Add(new HttpHeader(header.Key, header.Value, null, HeaderType.New));
        }
    }

    private List<HttpHeader> StepRequestHeaders { get; set; } = new();

    private List<HttpHeader> TransactionRequestHeaders { get; set; } = new();

    public bool AddHostHeader(string value)
    {
        var existingHostHeader = StepRequestHeaders.Find(header => header.Name.Equals("Host", StringComparison.InvariantCultureIgnoreCase));
        // Any Host header counts, whatever its regex or HeaderType. The step list is searched
        // first, then the transaction list.
        existingHostHeader ??= TransactionRequestHeaders.Find(header => header.Name.Equals("Host", StringComparison.InvariantCultureIgnoreCase));

        if (existingHostHeader is not null)
        {
            // Host header already exists - do nothing.
            return false;
        }

        // Add Host header at the step level.
        StepRequestHeaders.Add(new HttpHeader("Host", value, null, HeaderType.New));
        return true;
    }

    /// <summary>
    /// For non-Cookie headers, a step header with the same name (ignoring case) and the same regex
    /// pattern is replaced, whatever its HeaderType.
    /// </summary>
    public void AddToStep(HttpHeader httpHeader)
    {
        // The below `if` block would not be needed if HttpHeaderCollection was a dictionary (hashmap); allowing duplicate headers.
        if (!httpHeader.Name.Equals("Cookie", StringComparison.InvariantCultureIgnoreCase)) StepRequestHeaders.Remove(httpHeader.Name, httpHeader.ChildRegex);
        // Cookie headers are appended beside earlier ones. GetConsolidatedCookieValue and
        // GetAllHeaders later combine them.
        StepRequestHeaders.Add(httpHeader);
    }

    public void AddToTransaction(HttpHeader httpHeader)
    {
        // Unlike AddToStep, Cookie gets no exception here. A transaction header with the same name
        // and regex pattern is always replaced.
        TransactionRequestHeaders.Remove(httpHeader.Name, httpHeader.ChildRegex);
        TransactionRequestHeaders.Add(httpHeader);
    }

    /// <summary>
    /// This must be called by the Monitor before starting the processing of a new step.
    /// </summary>
    public void ClearPreviousStepData()
    {
        // Remove the temporary HttpHeaders added to the step level, if any
        StepRequestHeaders.RemoveAll(header => header.HeaderType == HeaderType.Applicable);

        // Mark the remaining headers as applicable
        foreach (var header in StepRequestHeaders)
        {
            // Only headers that were still New survive the removal above. A header added after
            // ConsolidateStepLevelData therefore stays for one more step as Applicable, and the
            // following call removes it.
            header.HeaderType = HeaderType.Applicable;
        }
    }

    /// <summary>
    /// This must be called by the Monitor before starting the processing of a new transaction.
    /// </summary>
    public void ClearTransactionLevelData()
    {
        TransactionRequestHeaders.Clear();
    }

    /// <summary>
    /// This must be called by the Monitor at the end of a step processing.
    /// </summary>
    public void ConsolidateStepLevelData()
    {
        // Mark the new HttpHeaders at step level as applicable
        foreach (var header in StepRequestHeaders.Where(hdr => hdr.HeaderType == HeaderType.New))
        {
            // Headers that are already Applicable keep that state. The next ClearPreviousStepData
            // removes every header that is Applicable at that moment.
            header.HeaderType = HeaderType.Applicable;
        }
    }

    /// <summary>
    /// Gets the list of headers at combined step and transaction levels, for the specified host.
    /// </summary>
    /// <param name="hostLevel"> Indicates if the step is for a Root resource or ChildResource. </param>
    /// <param name="nonHttpHeaders"> Set to Exclude if non-HTTP headers should be excluded from the result. </param>
    /// <returns> Applicable set of step and transaction headers. </returns>

    public List<HttpHeader> GetAllHeaders(HostLevel hostLevel, NonHttpHeaders nonHttpHeaders)
    {
        // Root keeps only null-regex headers. Child level keeps every header that has a regex,
        // without matching it against a host. HeaderType is not checked. Clone copies the matches
        // as New, so the merge below can change values without touching the stored transaction
        // headers.
        var transactionHeaders = TransactionRequestHeaders
                                  .FindAll(header =>
                                  {
                                      if (hostLevel == HostLevel.Root ? header.ChildRegex is null : header.ChildRegex is not null)
                                      {
                                          if (nonHttpHeaders != NonHttpHeaders.Exclude)
                                              return true;

                                          // Excluded names are those in Constants.NonHttpHeaders,
                                          // compared ignoring case.
                                          return !Constants.NonHttpHeaders.Any(name => header.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                                      }
                                      return false;
                                  })
                                  .Clone();

        foreach (var stepHeader in StepRequestHeaders.FindAll(header =>
        {
            if (hostLevel == HostLevel.Root ? header.ChildRegex is null : header.ChildRegex is not null)
            {
                if (nonHttpHeaders != NonHttpHeaders.Exclude)
                    return true;

                return !Constants.NonHttpHeaders.Any(name => header.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            }
            return false;
        }))
        {
            // Matching is by name only, ignoring ChildRegex. At child level, same-named headers
            // with different regexes therefore collapse into one entry.
            var existingTransactionHeader = transactionHeaders.Find(txHeader => txHeader.Name.Equals(stepHeader.Name, StringComparison.InvariantCultureIgnoreCase));
            if (existingTransactionHeader is null)
            {
                // A copy of the step header is added, so a later merge into it leaves stored step
                // data untouched.
                transactionHeaders.Add(new HttpHeader(stepHeader.Name, stepHeader.Value, stepHeader.ChildRegex, stepHeader.HeaderType));
            }
            else
            {
                // Example: transaction Cookie "a=1; b=2" plus step Cookie "b=3" gives cookies a=1
                // and b=3, joined by "; ". For any other name, the step value replaces the
                // transaction value.
                existingTransactionHeader.Value = stepHeader.Name.Equals("Cookie", StringComparison.InvariantCultureIgnoreCase) ?
                    ConcatenateCookieValues(existingTransactionHeader.Value, stepHeader.Value):
                    stepHeader.Value;
            }
        }
        return transactionHeaders;
    }

    public string GetHeaderValue(string headerName, HostLevel hostLevel, string hostNameOrAddress)
    {
        // Every matching Applicable Cookie header is collected at both levels. The transaction
        // value is passed first, so a step cookie with the same name wins in
        // ConcatenateCookieValues.
        if (string.Equals(headerName, "Cookie", StringComparison.InvariantCultureIgnoreCase))
        {
            var transactionCookieValue = TransactionRequestHeaders.GetConsolidatedCookieValue(hostLevel, hostNameOrAddress);
            var stepCookieValue = StepRequestHeaders.GetConsolidatedCookieValue(hostLevel, hostNameOrAddress);
            return ConcatenateCookieValues(transactionCookieValue, stepCookieValue);
        }

        // The first Applicable step match wins. Otherwise the transaction match is used, and null
        // is returned when neither level matches.
        return StepRequestHeaders.GetHeaderValue(headerName, hostLevel, hostNameOrAddress) ??
            TransactionRequestHeaders.GetHeaderValue(headerName, hostLevel, hostNameOrAddress);
    }

    public HttpHeader GetStepHeader(string headerName, Common.Shared.SafeRegex.Regex childRegex, HeaderType headerType)
    {
        // Name (ignoring case), regex pattern and HeaderType must all match. List.Find returns
        // null when nothing does.
        return StepRequestHeaders.GetHeader(headerName, childRegex, headerType);
    }

    public HttpHeader GetTransactionHeader(string headerName, Common.Shared.SafeRegex.Regex childRegex, HeaderType headerType)
    {
        return TransactionRequestHeaders.GetHeader(headerName, childRegex, headerType);
    }

    public bool RemoveHostHeader()
    {
        // Only the step list is searched, and only the first Host header found is removed. A
        // transaction-level Host header stays in place and the method returns false.
        var existingHostHeader = StepRequestHeaders.Find(header => header.Name.Equals("Host", StringComparison.InvariantCultureIgnoreCase));
        if (existingHostHeader is null)
        {
            // Host header does not exist - do nothing.
            return false;
        }

        // Remove the Host header from the step level.
        _ = StepRequestHeaders.Remove(existingHostHeader);
        return true;
    }

    private static string ConcatenateCookieValues(string transactionCookieValue, string stepCookieValue)
    {
        // Two blank inputs give null. Otherwise the result can still be an empty string, for
        // example for ";", which splits into no entries.
        if (string.IsNullOrWhiteSpace(transactionCookieValue)
            && string.IsNullOrWhiteSpace(stepCookieValue))
        {
            return null;
        }

        // The default comparer treats cookie names case-sensitively. A later name overwrites an
        // earlier one, which is why the step value is added second.
        var cookies = new Dictionary<string, string>();
        SplitCookiesAndPopulateDictionary(cookies, transactionCookieValue);
        SplitCookiesAndPopulateDictionary(cookies, stepCookieValue);

        var sb = new StringBuilder();
        foreach (var cookie in cookies)
        {
            if (sb.Length != 0)
            {
                sb.Append($"{';'}{' '}");
            }

            var nvp = new string[]
            {
                cookie.Key,
                cookie.Value
            };
            // Writes name=value. A cookie without '=' comes out as "name=" because its stored
            // value is empty.
            sb.AppendJoin('=', nvp);
        }
        return sb.ToString();
    }

    private static string[] SplitCookies(string cookieValue)
    {
        // Null input returns null, which the caller skips. Empty pieces between consecutive
        // semicolons are dropped.
        return cookieValue?.Split(';', StringSplitOptions.RemoveEmptyEntries);
    }

    private static void SplitCookiesAndPopulateDictionary(Dictionary<string, string> cookies, string cookieValue)
    {
        var cookieArray = SplitCookies(cookieValue);
        if (cookieArray is not null)
        {
            foreach (var cookie in cookieArray)
            {
                if (!string.IsNullOrWhiteSpace(cookie))
                {
                    var nvp = cookie.Split('=', 2);
                    // Splitting at the first '=' only keeps values that contain '='. For example,
                    // "t=a=b" gives name t and value a=b. Name and value are both trimmed.
                    cookies[nvp[0].Trim()] = nvp.Length > 1 ? nvp[1].Trim() : string.Empty;
                }
            }
        }
    }
}

internal static class HttpHeaderExtensions
{
    public static List<HttpHeader> Clone(this List<HttpHeader> httpHeadersList)
    {
        var httpHeaders = new List<HttpHeader>();

        foreach (var header in httpHeadersList)
        {
            // Every copy gets HeaderType New, whatever the type of the source header.
            httpHeaders.Add(new HttpHeader(header.Name, header.Value, header.ChildRegex, HeaderType.New));
        }

        return httpHeaders;
    }

    public static string GetConsolidatedCookieValue(this List<HttpHeader> httpHeadersList, HostLevel hostLevel, string hostNameOrAddress)
    {
        // Root level takes only null-regex Cookie headers. Child level takes those whose regex
        // matches the host. Both levels require Applicable.
        var cookieHeaders = httpHeadersList.FindAll(header => header.Name.Equals("Cookie", StringComparison.InvariantCultureIgnoreCase) && ((hostLevel == HostLevel.Root) ? (header.ChildRegex is null) : (header.ChildRegex?.IsMatch(hostNameOrAddress) ?? false)) && (header.HeaderType == HeaderType.Applicable));
        // FindAll returns an empty list rather than null, so the count decides. Values are joined
        // with "; " without removing duplicate names; ConcatenateCookieValues does that later.
        if (cookieHeaders is not null && cookieHeaders.Count > 0)
        {
            var sb = new StringBuilder();
            foreach (var cookieHeader in cookieHeaders)
            {
                if (sb.Length > 0)
                {
                    sb.Append($"{';'}{' '}");
                }

                sb.Append(cookieHeader.Value);
            }

            return sb.ToString();
        }
        return null;
    }

    public static HttpHeader GetHeader(this List<HttpHeader> httpHeadersList, string headerName, Regex childRegex, HeaderType headerType)
    {
        return httpHeadersList.Find(header => header.Name.Equals(headerName, StringComparison.InvariantCultureIgnoreCase) && AreRegexPatternsEqual(header.ChildRegex, childRegex) && header.HeaderType == headerType);
    }

    public static string GetHeaderValue(this List<HttpHeader> httpHeadersList, string headerName, HostLevel hostLevel, string hostNameOrAddress)
    {
        // A null regex matches only at Root level. A regex that matches the host qualifies at
        // either level, unlike GetConsolidatedCookieValue, which keeps Root to null-regex headers.
        var httpHeader = httpHeadersList.Find(header => header.Name.Equals(headerName, StringComparison.InvariantCultureIgnoreCase) && ((header.ChildRegex?.IsMatch(hostNameOrAddress) ?? hostLevel == HostLevel.Root)) && (header.HeaderType == HeaderType.Applicable));
        return httpHeader?.Value;
    }

    public static int Remove(this List<HttpHeader> httpHeadersList, string headerName, Regex childRegex)
    {
        // Returns the number of headers removed. HeaderType is ignored.
        return httpHeadersList.RemoveAll(header => header.Name.Equals(headerName, StringComparison.InvariantCultureIgnoreCase) && AreRegexPatternsEqual(header.ChildRegex, childRegex));
    }

    private static bool AreRegexPatternsEqual(Regex childRegex1, Regex childRegex2)
    {
        var pattern1 = childRegex1?.ToString() ?? null;
        var pattern2 = childRegex2?.ToString() ?? null;
        // Patterns are compared as their ToString strings. Two null regexes count as equal, while
        // null and non-null do not.
        return pattern1 == pattern2;
        }
}
