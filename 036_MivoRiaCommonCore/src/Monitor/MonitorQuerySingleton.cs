/*
 * Keeps one process-wide registry of monitor queries keyed by name, and offers static helpers that
 * render monitor output, mostly as HTML through HtmlWriter, with CSV and JSON in a few places. A
 * static field initializer creates the single instance, and its constructor registers that
 * instance as the "help" query. Other queries are added with Add, where a later add replaces an
 * earlier one of the same name, and are found by the indexer or GetMonitorQuery. The title helper
 * calls back into the instance to build a drop-down that navigates to ./query?name=..., and the
 * anchor helpers build the same URL with pipe-separated key=value parameters that ParseParameters
 * splits back into a dictionary. The header/content/footer helpers write one header before the
 * first item, content for each item and a footer after the last.
 */
using System;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MivoRia.Common.Core.Monitor
{
    /// <summary>
    /// Acts both as the registry and as the "help" query itself, whose content is the sorted list
    /// of every other registered query.
    /// </summary>
    public class MonitorQuerySingleton : IMonitorQuery, IMonitorContent
    {
        public const string DefaultTitlePrefix = "monitor";
        public const string NonBreakingSpace = HtmlUtility.WhiteSpace;

        #region Public methods

        /// <summary>
        /// Goes through the instance indexer, so an unknown name yields null rather than an
        /// exception; a null name makes ConcurrentDictionary throw ArgumentNullException.
        /// </summary>
        public static IMonitorQuery GetMonitorQuery(string name)
        {
            return _instance[name];
        }

        public static string GetMonitorResultsTitle(MonitorFormat format, string title)
        {
            return GetMonitorResultsTitle(format, title, false, null);
        }

        public static string GetMonitorResultsTitle(MonitorFormat format, string title, bool skipHtmlBody)
        {
            return GetMonitorResultsTitle(format, title, skipHtmlBody, null);
        }

        /// <summary>
        /// Only Html produces output; every other format returns an empty string. The default
        /// prefix is an anchor to ./query whose text is "monitor", so the title "orders 12" becomes
        /// "&lt;a ...&gt;monitor&lt;/a&gt;:orders 12".
        /// </summary>
        public static string GetMonitorResultsTitle(MonitorFormat format, string title, bool skipHtmlBody, string titlePrefix, bool displayAnyMonitorList = true)
        {
            switch (format)
            {
                case MonitorFormat.Html:
                {
                    var results = new HtmlWriter(128);
                    var prefix = titlePrefix ?? HtmlUtility.Anchor("./query", DefaultTitlePrefix);
                    var monitorTitle = prefix + ":" + title;
                    var fullMonitorTitle = monitorTitle;
                    // With a body, the tag-free text becomes the page title, and the part after
                    // the first ':' up to the first space or ':' picks the entry that the
                    // drop-down preselects; "monitor:orders 12" gives "orders".
                    if (!skipHtmlBody)
                    {
                        // strip the html tags from the page title
                        int start, pos;
                        // Removes each first '<'...'>' pair until none remain; e.g. "<a
                        // href='x'>monitor</a>:help" becomes "monitor:help". The loop stops when no
                        // '>' follows the next '<'.
                        for (; (0 <= (start = monitorTitle.IndexOf('<'))) && (0 < (pos = monitorTitle.IndexOf('>', start))); )
                            monitorTitle = $"{(0 < start ? monitorTitle.Substring(0, start) : string.Empty)}{(pos < monitorTitle.Length - 1 ? monitorTitle.Substring(pos + 1) : string.Empty)}";
                        results.HtmlBody(monitorTitle).Hr();
                        pos = monitorTitle.IndexOf(':');
                        if (0 < pos)
                        {
                            title = monitorTitle.Substring(pos + 1);
                            pos = title.IndexOfAny(TitleSeparators);
                            if (0 < pos) title = title.Substring(0, pos); // trim any title trailing info
                        }
                    }
                    // The bold heading uses the untouched title, so the prefix stays a clickable
                    // link while the page title holds plain text.
                    results.Bold(fullMonitorTitle).Append("\r\n").Hr();
                    // The drop-down is written only together with an HTML body, because its script
                    // and select need a page to live in.
                    if (!skipHtmlBody && displayAnyMonitorList && (_instance != null))
                        results.Append(_instance.GetSelectAnyMonitorList(format, title));
                    return results.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Ignores the format and always writes an HTML key/value table; newlines in the stack
        /// trace become &lt;br/&gt; so each frame shows on its own line.
        /// </summary>
        public static string GetMonitorException(MonitorFormat format, Exception ex)
        {
            var results = new HtmlWriter();
            results.Table();
            results.TableKeyValueHeader();
            results.TableKeyValueRecord("Exception", ex.GetType().Name);
            results.TableKeyValueRecord("Message", ex.Message);
            results.TableKeyValueRecord("Stack-Trace", ex.StackTrace.Replace("\n", "<br/>"));
            results.TableEnd();
            return results.ToString();
        }

        /// <summary>
        /// Both the name and the parameters go into the query string exactly as given.
        /// </summary>
        public static string GetMonitorAnchor(string monitorName, string monitorParameters, object text)
        {
            return
                HtmlUtility.Anchor(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "./query?name={0}&parameters={1}", monitorName, monitorParameters),
                    text);
        }

        /// <summary>
        /// Uses the id as the link text as well as the id parameter.
        /// </summary>
        public static string GetMonitorAnchor(
            string monitorName, long id)
        {
            return GetMonitorAnchor(monitorName, id, id, null);
        }

        /// <summary>
        /// Builds the pipe-separated form that ParseParameters reads back: id 5 with {mode: full}
        /// gives "id=5|mode=full". An empty dictionary gives "id=5|", whose empty trailing segment
        /// ParseParameters skips.
        /// </summary>
        public static string GetMonitorAnchor(
            string monitorName, long id, object text,
            IDictionary<string, string> parameters = null)
        {
            var semiColonParameters = $"id={id}";
            if (null != parameters) 
                semiColonParameters = string.Join("|", new[] { semiColonParameters, string.Join("|", parameters.Select(p => $"{p.Key}={p.Value}").ToArray()) });
            return
                HtmlUtility.Anchor(
                string.Format(
                    CultureInfo.InvariantCulture,
                    "./query?name={0}&parameters={1}", monitorName, semiColonParameters),
                text);
        }

        public static string GetMonitorAnchor(IMonitorQuery monitorQuery)
        {
            return GetMonitorAnchor(monitorQuery.MonitorName, string.Empty, monitorQuery.MonitorName);
        }

        public static string GetMonitorAnchor(IMonitorQuery monitorQuery, string monitorParameters, object text)
        {
            return GetMonitorAnchor(monitorQuery.MonitorName, monitorParameters, text);
        }

        /// <summary>
        /// The priority attribute makes a call such as (query, id, null) bind here rather than to
        /// the object-text overload, so the link text is the id. A null query yields the id as
        /// plain invariant-culture text with no link.
        /// </summary>
        [System.Runtime.CompilerServices.OverloadResolutionPriority(1)] // (query, id, null) means no parameters
        public static string GetMonitorAnchor(IMonitorQuery monitorQuery, long id,
            IDictionary<string, string> parameters = null)
        {
            return (null != monitorQuery)
                ? GetMonitorAnchor(monitorQuery.MonitorName, id, id, parameters)
                : id.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// With no query there is nothing to link to, so the text's own string is returned, or null
        /// when the text is null.
        /// </summary>
        public static string GetMonitorAnchor(IMonitorQuery monitorQuery, long id, object text)
        {
            return (null != monitorQuery) ? GetMonitorAnchor(monitorQuery.MonitorName, id, text) : text?.ToString();
        }

        /// <summary>
        /// The Html case opens a table and writes its key/value header row; the caller must close
        /// it later, for example with GetMonitorFooter.
        /// </summary>
        public static string GetMonitorHeaderKeyValue(MonitorFormat format)
        {
            switch (format)
            {
                case MonitorFormat.Html:
                {
                    var results = new HtmlWriter();
                    results.Table().TableKeyValueHeader();
                    return results.ToString();
                }
                case MonitorFormat.CSV:
                {
                    return "Key,Value\r\n";
                }
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Every format except Json falls into the default branch and gets header, content and
        /// footer joined. Json uses AutoMonitorUtility when it reports it can serialize this item,
        /// and JsonObject.ToJson otherwise.
        /// </summary>
        public static string GetMonitorHeaderContentFooter<T>(MonitorFormat format, T item) 
            where T : class, IMonitorHeader, IMonitorContent, IMonitorFooter
        {
            switch (format)
            {
                default:
                {
                    var results = new HtmlWriter();
                    results.Append(item.GetMonitorHeader(format));
                    results.Append(item.GetMonitorContent(format));
                    results.Append(item.GetMonitorFooter(format));
                    return results.ToString();
                }
                case MonitorFormat.Json:
                {
                    if (AutoMonitorUtility.CanHandleJsonFormat(item) != AutoMonitorUtility.JsonSerializationType.None)
                        return AutoMonitorUtility.GetMonitorContent(item, format);
                    return JsonObject.ToJson(item);
                }
            }
        }

        /// <summary>
        /// Same as the main list overload with no reversal and no overrides.
        /// </summary>
        public static string GetMonitorHeaderContentFooter<T>(MonitorFormat format, ICollection<T> collection,
            int count = -1)
            where T : class, IMonitorHeader, IMonitorContent, IMonitorFooter
        {
            return GetMonitorHeaderContentFooter(format, collection, false, count);
        }

        /// <summary>
        /// Lets the caller replace the header and content of each item while keeping the item's own
        /// footer.
        /// </summary>
        public static string GetMonitorHeaderContentFooterWithOverride<T>(MonitorFormat format,
            ICollection<T> collection, Func<T, MonitorFormat, string> getMonitorHeaderOverride,
            Func<T, MonitorFormat, string> getMonitorContentOverride)
            where T : class, IMonitorHeader, IMonitorContent, IMonitorFooter
        {
            return GetMonitorHeaderContentFooter(format, collection, false, -1, getMonitorHeaderOverride,
                getMonitorContentOverride);
        }

        /// <summary>
        /// Returns an empty string for a null collection. In the default branch a negative count or
        /// one above the size means all items, and a count of zero writes nothing. With 5 items and
        /// count 2, the output is the header and content of item 1, then the content and footer of
        /// item 2, and the loop stops there.
        /// </summary>
        public static string GetMonitorHeaderContentFooter<T>(MonitorFormat format, ICollection<T> collection,
            bool reverseCollection, int count = -1, Func<T, MonitorFormat, string> getMonitorHeaderOverride = null, 
            Func<T, MonitorFormat, string> getMonitorContentOverride = null)
            where T : class, IMonitorHeader, IMonitorContent, IMonitorFooter
        {
            var results = string.Empty;
            if (null != collection)
            {
                // Reversal only changes the order of enumeration; the count limit and
                // header/footer placement still apply to the first and last items enumerated.
                var enumerable = (!reverseCollection)
                    ? (IEnumerable<T>) collection
                    : collection.Reverse();
                switch (format)
                {
                    default:
                        {
                            var htmlWriter = new HtmlWriter();
                            var i = 0;
                            var total = collection.Count;
                            if ((count < 0) || (count > total)) count = total;
                            if (0 < count)
                            {
                                foreach (var item in enumerable)
                                {
                                    // An override is used only when it is given and returns
                                    // non-null; otherwise the ?? falls back to the item's own
                                    // header or content.
                                    if (0 == i)
                                        // only header once (only works when we are using specific collection's header)
                                        htmlWriter.Append(getMonitorHeaderOverride?.Invoke(item, format) ??
                                                          item.GetMonitorHeader(format));
                                    htmlWriter.Append(getMonitorContentOverride?.Invoke(item, format)
                                                      ?? item.GetMonitorContent(format));
                                    // The post-increment compares i before raising it, so the
                                    // footer follows the content of the count-th item.
                                    if (count - 1 == i++)
                                        htmlWriter.Append(
                                            item.GetMonitorFooter(format)); // hope that footer always identical
                                    // Stops the enumeration once count items are written, so any
                                    // further items are never touched.
                                    if (count <= i) break;
                                }
                            }
                            results = htmlWriter.ToString();
                            break;
                        }
                    case MonitorFormat.Json:
                        {
                            // Unlike the single-item overload, this checks the declared type T
                            // instead of each instance. On this path count is ignored and every
                            // item is serialized; only the JsonObject.ToJson path receives count.
                            if (AutoMonitorUtility.CanHandleJsonFormat(typeof(T)) != AutoMonitorUtility.JsonSerializationType.None)
                                results = @"[" +
                                          string.Join(",",
                                              enumerable.Select(item => AutoMonitorUtility.GetMonitorContent(item, format)))
                                          +
                                          @"]";
                            else
                                results = JsonObject.ToJson(enumerable, null, count);
                            break;
                        }
                }
            }
            return results;
        }

        public static string GetMonitorHeaderContentFooterPivoted<T>(MonitorFormat format, IEnumerable<T> enumerable)
            where T : IMonitorHeaderPivoted, IMonitorContentPivoted, IMonitorFooter
        {
            return GetMonitorHeaderContentFooterPivoted<T>(format, enumerable, false);
        }

        /// <summary>
        /// A null sequence gives an empty string, and so does an empty one, because added stays
        /// false and no footer is written. The header comes from the first member and the footer
        /// from the last one seen, which item holds after the loop.
        /// </summary>
        public static string GetMonitorHeaderContentFooterPivoted<T>(MonitorFormat format, IEnumerable<T> collection,
            bool reverseCollection)
            where T : IMonitorHeaderPivoted, IMonitorContentPivoted, IMonitorFooter
        {
            if (null == collection) return string.Empty;
            var htmlWriter = new HtmlWriter();
            var added = false;
            T item = default(T);
            var enumerable = (!reverseCollection)
                ? collection
                : collection.Reverse();
            foreach (var member in enumerable)
            {
                if (!added)
                {
                    htmlWriter.Append(member.GetMonitorHeaderPivoted(format));
                    added = true;
                }
                htmlWriter.Append(member.GetMonitorContentPivoted(format));
                item = member;
            }
            if (added)
                htmlWriter.Append(item.GetMonitorFooter(format)); // hope that footer always identical
            return htmlWriter.ToString();
        }

        /// <summary>
        /// Follows the dictionary's own enumeration order; the footer is written when the running
        /// index reaches Count - 1, so an empty dictionary writes nothing.
        /// </summary>
        public static string GetMonitorHeaderContentFooter<TKey, TValue>(MonitorFormat format,
            IDictionary<TKey, TValue> dictionary)
            where TValue : IMonitorHeader, IMonitorContent, IMonitorFooter
        {
            if (null == dictionary) return string.Empty;
            var htmlWriter = new HtmlWriter();
            TValue member;
            int total = dictionary.Count, i = 0;
            foreach (KeyValuePair<TKey, TValue> kvp in dictionary)
            {
                member = kvp.Value;
                if (0 == i)
                    // only header once (only works when we are using specific collection's header)
                    htmlWriter.Append(member.GetMonitorHeader(format));
                htmlWriter.Append(member.GetMonitorContent(format));
                if (total - 1 == i++)
                    htmlWriter.Append(member.GetMonitorFooter(format)); // hope that footer always identical
            }
            return htmlWriter.ToString();
        }

        /// <summary>
        /// The pivoted form of the dictionary renderer, with the same first-header and last-footer
        /// placement.
        /// </summary>
        public static string GetMonitorHeaderContentFooterPivoted<TKey, TValue>(MonitorFormat format,
            IDictionary<TKey, TValue> dictionary)
            where TValue : IMonitorHeaderPivoted, IMonitorContentPivoted, IMonitorFooter
        {
            if (null == dictionary) return string.Empty;
            var htmlWriter = new HtmlWriter();
            TValue member;
            int total = dictionary.Count, i = 0;
            foreach (KeyValuePair<TKey, TValue> kvp in dictionary)
            {
                member = kvp.Value;
                if (0 == i)
                    // only header once (only works when we are using specific collection's header)
                    htmlWriter.Append(member.GetMonitorHeaderPivoted(format));
                htmlWriter.Append(member.GetMonitorContentPivoted(format));
                if (total - 1 == i++)
                    htmlWriter.Append(member.GetMonitorFooter(format)); // hope that footer always identical
            }
            return htmlWriter.ToString();
        }

        /// <summary>
        /// Opens a table and starts the header row with a keyTitle cell, then starts each content
        /// row with a cell holding the key, so the key column lines up with the member's header and
        /// content that follow on the same row.
        /// </summary>
        public static string GetMonitorHeaderContentFooter<TKey, TValue>(MonitorFormat format,
            IDictionary<TKey, TValue> dictionary, string keyTitle)
            where TValue : IMonitorHeader, IMonitorContent, IMonitorFooter
        {
            if (null == dictionary) return string.Empty;
            var htmlWriter = new HtmlWriter();
            TValue member;
            int total = dictionary.Count, i = 0;
            foreach (KeyValuePair<TKey, TValue> kvp in dictionary)
            {
                member = kvp.Value;
                if (0 == i)
                    // only header once (only works when we are using specific collection's header)
                    htmlWriter.Table().Tr().Th(keyTitle).Append(member.GetMonitorHeader(format));
                htmlWriter.Tr().Td(kvp.Key).Append(member.GetMonitorContent(format));
                if (total - 1 == i++)
                    htmlWriter.Append(member.GetMonitorFooter(format)); // hope that footer always identical
            }
            return htmlWriter.ToString();
        }

        /// <summary>
        /// Closes the table that GetMonitorHeaderKeyValue or a header opened; other formats need no
        /// closing text.
        /// </summary>
        public static string GetMonitorFooter(MonitorFormat format)
        {
            switch (format)
            {
                case MonitorFormat.Html:
                    return HtmlUtility.TableEnd();
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Appends items in list order with a Br between neighbours; a null or empty list gives an
        /// empty string.
        /// </summary>
        public static string GetMonitorList<T>(MonitorFormat format, IList<T> list)
        {
            var results = new HtmlWriter();
            int total = (null != list) ? list.Count : 0;
            if (0 < total)
            {
                for (var i = 0; i < total; i++)
                {
                    if (0 < i) results.Br();
                    results.Append(list[i]);
                }
            }
            return results.ToString();
        }

        public static string GetApplicationMonitoringUrl(string host, string applicationName, int? applicationPort = null,
            string linkName = null, string linkParameters = null, string scheme = null)
        {
            var schemeUrl = scheme ?? "http://";
            // Parameters are only appended when a name is present, since "&parameters=" without
            // "?name=" would form an invalid query string.
            linkName = (!string.IsNullOrEmpty(linkName)) ? "?name=" + linkName : string.Empty;
            var linkParams = (string.IsNullOrEmpty(linkName) || string.IsNullOrEmpty(linkParameters))
                ? string.Empty
                : "&parameters=" + linkParameters;
            var servicePath = "/monitorservice";
            var monitorQueryPage = $"/web{(schemeUrl.Equals("https://") ? "s" : string.Empty)}/query{linkName}{linkParams}";
            string serviceHostPort;
            if (applicationPort.HasValue)
            {
                serviceHostPort = $"{host}:{applicationPort}";
            }
            else
            {
                // The name is lower-cased, then prefixed with "hawk" unless it is exactly
                // "autoinstallpublishing", and suffixed with "server" unless it already ends with
                // it.
                applicationName = applicationName?.ToLowerInvariant() ?? string.Empty;
                if (applicationName != "autoinstallpublishing") applicationName = "hawk" + applicationName;
                if (!applicationName.EndsWith("server")) applicationName += "server";
                serviceHostPort = host + "/" + applicationName;
                servicePath += ".svc";
            }
            var serviceUrl = schemeUrl + serviceHostPort + servicePath + monitorQueryPage;
            return serviceUrl;
        }

        #endregion

        #region IMonitorQuery Members

        /// <summary>
        /// Ignores parameters and the response context, and writes a complete HTML page: title with
        /// drop-down, a two-column table, one row per other query, and the closing table, body and
        /// html tags.
        /// </summary>
        public string GetMonitorResults(IDictionary<string, string> parameters,
            IMonitorQueryResponseContext responseContext)
        {
            var results = new HtmlWriter();
            var format = MonitorFormat.Html;
            results.Append(GetMonitorResultsTitle(format, MonitorName));
            results.Table().Tr().Th("Command").Th("Description").TrEnd();
            results.Append(GetMonitorContent(format));
            results.TableEnd().BodyEndHtmlEnd();
            return results.ToString();
        }

        /// <summary>
        /// Rows are always HTML whatever the format, sorted by name, and the help query leaves
        /// itself out; newlines in descriptions become &lt;br/&gt;.
        /// </summary>
        public string GetMonitorContent(MonitorFormat format)
        {
            var results = new HtmlWriter();
            IMonitorQuery monitorQuery = null;
            var name = MonitorName;
            foreach (var kvp in _dictionaryMonitorQueries.OrderBy(kvp => kvp.Key))
            {
                monitorQuery = kvp.Value;
                name = kvp.Key;
                if (!MonitorName.Equals(name))
                {
                    results.Tr().Td(HtmlUtility.Nobr(MonitorQuerySingleton.GetMonitorAnchor(name, string.Empty, name)))
                        .Td(monitorQuery.MonitorDescription.Replace("\n", "<br/>")).TrEnd();
                }
            }
            return results.ToString();
        }

        #endregion

        #region IMonitorContent Members

        /// <summary>
        /// Exposes the instance created once by the static field initializer.
        /// </summary>
        public static MonitorQuerySingleton Instance => _instance;

        public string MonitorName => "help";

        public string MonitorDescription => "Displays the set of available monitor-queries.";

        #endregion

        #region Public methods

        /// <summary>
        /// TryGetValue leaves the out value null when the name is missing, so callers must check
        /// for null.
        /// </summary>
        public IMonitorQuery this[string name]
        {
            get
            {
                IMonitorQuery monitorQuery;
                _dictionaryMonitorQueries.TryGetValue(name, out monitorQuery);
                return monitorQuery;
            }
        }

        /// <summary>
        /// The drop-down preselects the current title, or "help" when the title is null. The script
        /// reads the selected value and navigates to ./query with that name and empty parameters.
        /// </summary>
        private string GetSelectAnyMonitorList(MonitorFormat format, string title)
        {
            var hw = new HtmlWriter();
            var currentName = (title ?? MonitorName);
            hw.Append("<script type='text/javascript'>\r\n\r\nfunction gotoSelectedMonitor() {\r\n    var ret = 0;\r\n    var element = document.getElementById('command');\r\n    if ((null != element) && (null != element.value))\r\n        window.location='./query?name=' + element.value + '&parameters=';\r\n}\r\n\r\n</script>\r\n");
            hw.Table().Tr().Td().Append("<select id='command' autofocus>\r\n");
            string key;
            foreach (var kvp in _dictionaryMonitorQueries.OrderBy(kvp => kvp.Key))
            {
                key = kvp.Key;
                hw.AppendFormat("<option value='{0}'{1}>{0}</option>{2}", key,
                    (key.Equals(currentName)) ? " selected" : string.Empty, "\r\n");
            }
            hw.Append("</select>").TdEnd().Td("<button onclick='gotoSelectedMonitor()'>Go</button>").TrEnd().TableEnd().Hr();
            return hw.ToString();
        }

        /// <summary>
        /// Splits on '|' and cuts each segment at its first '=' or ','; a segment with no
        /// delimiter, a delimiter in first place or one in last place is skipped. "id=5|a,b=c|x="
        /// gives {id: 5, a: b=c}. A later duplicate key overwrites an earlier one, and the result
        /// is null, not empty, when the input is null or holds no valid pair.
        /// </summary>
        public static Dictionary<string, string> ParseParameters(string parameters)
        {
            Dictionary<string, string> parameterCollection = null;
            if (null != parameters)
            {
                var separators = ('|');
                var split = parameters.Split(separators);
                int pos;
                string key, value;
                foreach (var s in split)
                {
                    if (0 < (pos = s.IndexOfAny(QueryParamKeyValueDelimiters)) && pos < s.Length - 1)
                    {
                        key = s.Substring(0, pos);
                        value = s.Substring(pos + 1);
                        if (null == parameterCollection) parameterCollection = new Dictionary<string, string>();
                        parameterCollection[key] = value;
                    }
                }
            }
            return parameterCollection;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Keys by MonitorName, so adding a second query with the same name replaces the first; the
        /// concurrent dictionary allows adds from several threads.
        /// </summary>
        public void Add(IMonitorQuery monitor)
        {
            if (null == monitor)
                throw new ArgumentNullException(DefaultTitlePrefix);
            _dictionaryMonitorQueries[monitor.MonitorName] = monitor;
        }

        #endregion

        #region data

        /// <summary>
        /// Either character splits a parameter segment into key and value, and only the first one
        /// found counts.
        /// </summary>
        private static readonly char[] QueryParamKeyValueDelimiters = { '=', ',' };
        /// <summary>
        /// Ends the monitor name inside a title, so trailing details such as an id are not used to
        /// pick the drop-down entry.
        /// </summary>
        private static readonly char[] TitleSeparators = {' ', ':'};
        /// <summary>
        /// Created when the type is initialized, which registers the help query before any caller
        /// can add others.
        /// </summary>
        private static MonitorQuerySingleton _instance = new MonitorQuerySingleton();
        private readonly ConcurrentDictionary<string, IMonitorQuery> _dictionaryMonitorQueries = 
            new ConcurrentDictionary<string, IMonitorQuery>();

        #endregion

        /// <summary>
        /// The dictionary field initializer runs before this body, so Add can store the instance
        /// under "help" here.
        /// </summary>
        protected MonitorQuerySingleton()
        {
            Add(this);
        }
    }

    /// <summary>A query's anchor to one of its records, called on the query (e.g. a feeder job's Instance).</summary>
    public static class MonitorQueryExtensions
    {
        /// <summary>
        /// A null text picks the dictionary overload with no parameters, so the link text is the
        /// id; the cast is needed to choose that overload rather than the object-text one.
        /// </summary>
        public static string GetMonitorAnchor(this IMonitorQuery monitorQuery, long id, object text = null)
        {
            return null == text ? MonitorQuerySingleton.GetMonitorAnchor(monitorQuery, id, (IDictionary<string, string>)null) : MonitorQuerySingleton.GetMonitorAnchor(monitorQuery, id, text);
        }
    }
}
