/*
 * Keeps a name-keyed registry of monitor queries and provides static helpers that render monitor
 * output. The single instance registers itself under "help", and its own content lists every other
 * registered query. The title helper calls back into that instance to build a dropdown of all
 * registered names. Other helpers render one item, a collection, an enumerable or a dictionary as
 * a header, then content, then a footer; build query links and application URLs; and parse the
 * '|'-separated parameter strings that those links carry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Monitor
{
    public class MonitorQuerySingleton : IMonitorQuery, IMonitorContent
    {
        /// <summary>
        /// Used as the text of the title link back to "./query" when no prefix is given.
        /// </summary>
        public const string DefaultTitlePrefix = "monitor";

        /// <summary>
        /// ParseParameters splits each segment at the first of these characters, so "id,5" parses
        /// the same as "id=5".
        /// </summary>
        private static readonly char[] QueryParamKeyValueDelimiters = new char[] { '=', ',' };
        /// <summary>
        /// Ends the selected monitor name taken from after the title's first colon.
        /// </summary>
        private static readonly char[] TitleSeparators = new char[] { ' ', ':' };
        /// <summary>
        /// Created during type initialization; the constructor's Add(this) places it in its own
        /// registry under "help".
        /// </summary>
        private static MonitorQuerySingleton _instance = new MonitorQuerySingleton();

        /// <summary>
        /// Keyed by MonitorName. Adding a query under a name already present replaces the earlier
        /// query.
        /// </summary>
        private ConcurrentDictionary<string, IMonitorQuery> _dictionaryMonitorQueries = new ConcurrentDictionary<string, IMonitorQuery>();

        /// <summary>
        /// Instance field initializers run before this body, so the dictionary already exists when
        /// Add(this) runs.
        /// </summary>
        protected MonitorQuerySingleton()
        {
            Add(this);
        }

        public static MonitorQuerySingleton Instance
        {
            get { return _instance; }
        }

        public string MonitorName
        {
            get { return "help"; }
        }

        public string MonitorDescription
        {
            get { return "Displays the set of available monitor-queries."; }
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing; a null name makes
        /// ConcurrentDictionary throw ArgumentNullException.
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

        public static IMonitorQuery GetMonitorQuery(string name)
        {
            return _instance[name];
        }

        /// <summary>
        /// Uses the default link prefix, writes the page body and shows the monitor dropdown.
        /// </summary>
        public static string GetMonitorResultsTitle(MonitorFormat format, string title)
        {
            return GetMonitorResultsTitle(format, title, false, null, true);
        }

        public static string GetMonitorResultsTitle(MonitorFormat format, string title, bool skipHtmlBody)
        {
            return GetMonitorResultsTitle(format, title, skipHtmlBody, null, true);
        }

        /// <summary>
        /// Returns an empty string for any format but HTML. Builds "prefix:title" and bolds it with
        /// its markup intact. Unless skipHtmlBody is set, it also strips the tags from a copy to
        /// use as the body heading, and takes the name after the first colon to preselect in the
        /// dropdown.
        /// </summary>
        public static string GetMonitorResultsTitle(MonitorFormat format, string title, bool skipHtmlBody, string titlePrefix, bool displayAnyMonitorList = true)
        {
            if (format != MonitorFormat.Html)
            {
                return string.Empty;
            }

            HtmlWriter writer = new HtmlWriter(128);
            // With a null prefix, the prefix becomes a link to "./query" whose text is "monitor".
            string plainTitle = titlePrefix ?? HtmlUtility.Anchor("./query", DefaultTitlePrefix);
            plainTitle = plainTitle + ":" + title;
            string fullTitle = plainTitle;
            string selectedName = title;

            if (!skipHtmlBody)
            {
                // Each pass removes one "<...>" span. For example, "<b>x</b>:y" becomes "x</b>:y"
                // and then "x:y". Because a found '>' always lies after a '<', tagEnd is then at
                // least 1, so the loop stops only when no '<' remains or no '>' follows it. An
                // unmatched '<' is left in the text.
                int tagStart = plainTitle.IndexOf('<');
                // The '>' is searched for from the first '<', so a '>' before it is kept as text.
                int tagEnd = 0 <= tagStart ? plainTitle.IndexOf('>', tagStart) : -1;
                while (0 < tagEnd)
                {
                    // Joins the text before '<' with the text after '>'. The length checks avoid
                    // Substring calls when the tag is at either end of the string.
                    plainTitle = string.Format(
                        CultureInfo.InvariantCulture,
                        "{0}{1}",
                        0 < tagStart ? plainTitle.Substring(0, tagStart) : string.Empty,
                        tagEnd < plainTitle.Length - 1 ? plainTitle.Substring(tagEnd + 1) : string.Empty);
                    tagStart = plainTitle.IndexOf('<');
                    tagEnd = 0 <= tagStart ? plainTitle.IndexOf('>', tagStart) : -1;
                }

                writer.HtmlBody(plainTitle).Hr();

                // A colon at position 0 is ignored. For "monitor:threads detail", the selected
                // name is "threads". When skipHtmlBody is set, this step is skipped and the raw
                // title is used to match the dropdown entry.
                int colonIndex = plainTitle.IndexOf(':');
                if (0 < colonIndex)
                {
                    selectedName = plainTitle.Substring(colonIndex + 1);
                    int separatorIndex = selectedName.IndexOfAny(TitleSeparators);
                    // A separator at index 0 leaves the whole text after the colon as the name.
                    if (0 < separatorIndex)
                    {
                        selectedName = selectedName.Substring(0, separatorIndex);
                    }
                }
            }

            // Uses fullTitle, so any links in the prefix or title stay clickable.
            writer.Bold(fullTitle).Append("\r\n").Hr();

            // The dropdown appears only when the body is written and requested, and only once the
            // instance has been assigned.
            if (!skipHtmlBody && displayAnyMonitorList && _instance != null)
            {
                writer.Append(_instance.GetSelectAnyMonitorList(format, selectedName));
            }

            return writer.ToString();
        }

        /// <summary>
        /// Emits an HTML key/value table whatever format is passed. Line breaks in the stack trace
        /// become "&lt;br/&gt;" so they show in the page.
        /// </summary>
        public static string GetMonitorException(MonitorFormat format, Exception ex)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Table();
            writer.TableKeyValueHeader();
            writer.TableKeyValueRecord("Exception", ex.GetType().Name);
            writer.TableKeyValueRecord("Message", ex.Message);
            writer.TableKeyValueRecord("Stack-Trace", (ex.StackTrace ?? string.Empty).Replace("\n", "<br/>"));
            writer.TableEnd();
            return writer.ToString();
        }

        /// <summary>
        /// Links to "./query" with the name and parameters inserted into the URL exactly as given.
        /// </summary>
        public static string GetMonitorAnchor(string monitorName, string monitorParameters, object text)
        {
            return HtmlUtility.Anchor(string.Format(CultureInfo.InvariantCulture, "./query?name={0}&parameters={1}", monitorName, monitorParameters), text);
        }

        public static string GetMonitorAnchor(string monitorName, long id)
        {
            return GetMonitorAnchor(monitorName, id, id, null);
        }

        /// <summary>
        /// Builds "id=N" and appends each extra pair after '|'. For example, id 5 with {a:1, b:2}
        /// gives "id=5|a=1|b=2", the form ParseParameters splits. An empty dictionary gives
        /// "id=5|", and ParseParameters skips the trailing empty segment.
        /// </summary>
        public static string GetMonitorAnchor(string monitorName, long id, object text, IDictionary<string, string> parameters = null)
        {
            string monitorParameters = string.Format("id={0}", id);
            if (parameters != null)
            {
                monitorParameters = string.Join("|", new string[]
                {
                    monitorParameters,
                    string.Join("|", parameters.Select(p => p.Key + "=" + p.Value))
                });
            }

            return HtmlUtility.Anchor(string.Format(CultureInfo.InvariantCulture, "./query?name={0}&parameters={1}", monitorName, monitorParameters), text);
        }

        /// <summary>
        /// Links to the query with empty parameters, using its name as the link text.
        /// </summary>
        public static string GetMonitorAnchor(IMonitorQuery monitorQuery)
        {
            return GetMonitorAnchor(monitorQuery.MonitorName, string.Empty, monitorQuery.MonitorName);
        }

        public static string GetMonitorAnchor(IMonitorQuery monitorQuery, string monitorParameters, object text)
        {
            return GetMonitorAnchor(monitorQuery.MonitorName, monitorParameters, text);
        }

        /// <summary>
        /// A null query yields the id as plain invariant-culture text with no link.
        /// </summary>
        public static string GetMonitorAnchor(IMonitorQuery monitorQuery, long id, IDictionary<string, string> parameters = null)
        {
            if (monitorQuery == null)
            {
                return id.ToString(CultureInfo.InvariantCulture);
            }

            return GetMonitorAnchor(monitorQuery.MonitorName, id, id, parameters);
        }

        /// <summary>
        /// A null query yields the text unlinked.
        /// </summary>
        public static string GetMonitorAnchor(IMonitorQuery monitorQuery, long id, string text)
        {
            if (monitorQuery == null)
            {
                return text;
            }

            return GetMonitorAnchor(monitorQuery.MonitorName, id, text, null);
        }

        /// <summary>
        /// For HTML, the key/value table is opened but not closed; GetMonitorFooter supplies the
        /// closing tag.
        /// </summary>
        public static string GetMonitorHeaderKeyValue(MonitorFormat format)
        {
            if (format == MonitorFormat.Html)
            {
                HtmlWriter writer = new HtmlWriter();
                writer.Table().TableKeyValueHeader();
                return writer.ToString();
            }

            if (format == MonitorFormat.Csv)
            {
                return "Key,Value\r\n";
            }

            return string.Empty;
        }

        /// <summary>
        /// JSON goes through AutoMonitorUtility when it reports it can handle the item, and
        /// otherwise through JsonObject. Every other format is the item's header, content and
        /// footer joined in that order.
        /// </summary>
        public static string GetMonitorHeaderContentFooter<T>(MonitorFormat format, T item)
            where T : class, IMonitorHeader, IMonitorContent, IMonitorFooter
        {
            if (format == MonitorFormat.Json)
            {
                if (AutoMonitorUtility.CanHandleJsonFormat(item))
                {
                    return AutoMonitorUtility.GetMonitorContent(item, format);
                }

                return JsonObject.ToJson<T>(item, null, false);
            }

            HtmlWriter writer = new HtmlWriter();
            writer.Append(item.GetMonitorHeader(format));
            writer.Append(item.GetMonitorContent(format));
            writer.Append(item.GetMonitorFooter(format));
            return writer.ToString();
        }

        /// <summary>
        /// Items keep their collection order, and no overrides are used.
        /// </summary>
        public static string GetMonitorHeaderContentFooter<T>(MonitorFormat format, ICollection<T> collection, int count = -1)
            where T : class, IMonitorHeader, IMonitorContent, IMonitorFooter
        {
            return GetMonitorHeaderContentFooter<T>(format, collection, false, count, null, null);
        }

        public static string GetMonitorHeaderContentFooterWithOverride<T>(MonitorFormat format, ICollection<T> collection, Func<T, MonitorFormat, string> getMonitorHeaderOverride, Func<T, MonitorFormat, string> getMonitorContentOverride)
            where T : class, IMonitorHeader, IMonitorContent, IMonitorFooter
        {
            return GetMonitorHeaderContentFooter<T>(format, collection, false, -1, getMonitorHeaderOverride, getMonitorContentOverride);
        }

        /// <summary>
        /// A null collection gives an empty string. In JSON, the overrides are ignored, and count
        /// applies only on the JsonObject path; the AutoMonitorUtility path emits every item. In
        /// other formats, a negative count or one larger than the collection means all items. The
        /// header comes from the first item and the footer from the item at position count-1. For
        /// example, five items with count 3 give the header from item 0, contents for items 0 to 2,
        /// and the footer from item 2. An empty collection produces an empty string with no header
        /// or footer.
        /// </summary>
        public static string GetMonitorHeaderContentFooter<T>(MonitorFormat format, ICollection<T> collection, bool reverseCollection, int count = -1, Func<T, MonitorFormat, string> getMonitorHeaderOverride = null, Func<T, MonitorFormat, string> getMonitorContentOverride = null)
            where T : class, IMonitorHeader, IMonitorContent, IMonitorFooter
        {
            string result = string.Empty;
            if (collection == null)
            {
                return result;
            }

            // LINQ Reverse yields the items last to first.
            IEnumerable<T> items = reverseCollection ? collection.Reverse() : collection;

            if (format == MonitorFormat.Json)
            {
                if (AutoMonitorUtility.CanHandleJsonFormat(typeof(T)))
                {
                    result = "[" + string.Join(",", items.Select(item => AutoMonitorUtility.GetMonitorContent(item, format))) + "]";
                }
                else
                {
                    result = JsonObject.ToJson<T>(items, null, count);
                }

                return result;
            }

            HtmlWriter writer = new HtmlWriter();
            int index = 0;
            int total = collection.Count;
            if (count < 0 || count > total)
            {
                count = total;
            }

            if (count > 0)
            {
                foreach (T item in items)
                {
                    if (index == 0)
                    {
                        // An override that returns null falls back to the item's own header.
                        string header = getMonitorHeaderOverride != null ? getMonitorHeaderOverride(item, format) : null;
                        if (header == null)
                        {
                            header = item.GetMonitorHeader(format);
                        }

                        writer.Append(header);
                    }

                    // An override that returns null falls back to the item's own content.
                    string content = getMonitorContentOverride != null ? getMonitorContentOverride(item, format) : null;
                    if (content == null)
                    {
                        content = item.GetMonitorContent(format);
                    }

                    writer.Append(content);

                    // Post-increment compares the position before advancing, so this fires on the
                    // count-th item, and the break stops output there.
                    if (count - 1 == index++)
                    {
                        writer.Append(item.GetMonitorFooter(format));
                        break;
                    }
                }
            }

            result = writer.ToString();
            return result;
        }

        public static string GetMonitorHeaderContentFooterPivoted<T>(MonitorFormat format, IEnumerable<T> enumerable)
            where T : IMonitorHeaderPivoted, IMonitorContentPivoted, IMonitorFooter
        {
            return GetMonitorHeaderContentFooterPivoted<T>(format, enumerable, false);
        }

        /// <summary>
        /// Writes the header from the first item, the pivoted content for each item, and the footer
        /// from the last item. An empty or null sequence gives an empty string.
        /// </summary>
        public static string GetMonitorHeaderContentFooterPivoted<T>(MonitorFormat format, IEnumerable<T> collection, bool reverseCollection)
            where T : IMonitorHeaderPivoted, IMonitorContentPivoted, IMonitorFooter
        {
            if (collection == null)
            {
                return string.Empty;
            }

            HtmlWriter writer = new HtmlWriter();
            bool headerWritten = false;
            // Tracks the last item so the footer can be written without knowing the count in
            // advance.
            T lastItem = default(T);
            IEnumerable<T> items = !reverseCollection ? collection : collection.Reverse();
            foreach (T item in items)
            {
                if (!headerWritten)
                {
                    writer.Append(item.GetMonitorHeaderPivoted(format));
                    headerWritten = true;
                }

                writer.Append(item.GetMonitorContentPivoted(format));
                lastItem = item;
            }

            if (headerWritten)
            {
                writer.Append(lastItem.GetMonitorFooter(format));
            }

            return writer.ToString();
        }

        /// <summary>
        /// Values are visited in the dictionary's enumeration order. The header comes from the
        /// first value and the footer from the last, and an empty dictionary gives an empty string.
        /// </summary>
        public static string GetMonitorHeaderContentFooter<TKey, TValue>(MonitorFormat format, IDictionary<TKey, TValue> dictionary)
            where TValue : IMonitorHeader, IMonitorContent, IMonitorFooter
        {
            if (dictionary == null)
            {
                return string.Empty;
            }

            HtmlWriter writer = new HtmlWriter();
            int total = dictionary.Count;
            int index = 0;
            foreach (KeyValuePair<TKey, TValue> pair in dictionary)
            {
                TValue value = pair.Value;
                if (index == 0)
                {
                    writer.Append(value.GetMonitorHeader(format));
                }

                writer.Append(value.GetMonitorContent(format));

                if (total - 1 == index++)
                {
                    writer.Append(value.GetMonitorFooter(format));
                }
            }

            return writer.ToString();
        }

        /// <summary>
        /// Same flow as the dictionary overload above, using the pivoted header and content.
        /// </summary>
        public static string GetMonitorHeaderContentFooterPivoted<TKey, TValue>(MonitorFormat format, IDictionary<TKey, TValue> dictionary)
            where TValue : IMonitorHeaderPivoted, IMonitorContentPivoted, IMonitorFooter
        {
            if (dictionary == null)
            {
                return string.Empty;
            }

            HtmlWriter writer = new HtmlWriter();
            int total = dictionary.Count;
            int index = 0;
            foreach (KeyValuePair<TKey, TValue> pair in dictionary)
            {
                TValue value = pair.Value;
                if (index == 0)
                {
                    writer.Append(value.GetMonitorHeaderPivoted(format));
                }

                writer.Append(value.GetMonitorContentPivoted(format));

                if (total - 1 == index++)
                {
                    writer.Append(value.GetMonitorFooter(format));
                }
            }

            return writer.ToString();
        }

        /// <summary>
        /// Opens a table whose header row starts with a keyTitle column. Each value's row begins
        /// with a cell holding its key, followed by the value's content.
        /// </summary>
        public static string GetMonitorHeaderContentFooter<TKey, TValue>(MonitorFormat format, IDictionary<TKey, TValue> dictionary, string keyTitle)
            where TValue : IMonitorHeader, IMonitorContent, IMonitorFooter
        {
            if (dictionary == null)
            {
                return string.Empty;
            }

            HtmlWriter writer = new HtmlWriter();
            int total = dictionary.Count;
            int index = 0;
            foreach (KeyValuePair<TKey, TValue> pair in dictionary)
            {
                TValue value = pair.Value;
                if (index == 0)
                {
                    writer.Table().Tr().Th(keyTitle).Append(value.GetMonitorHeader(format));
                }

                writer.Tr().Td(pair.Key).Append(value.GetMonitorContent(format));

                if (total - 1 == index++)
                {
                    writer.Append(value.GetMonitorFooter(format));
                }
            }

            return writer.ToString();
        }

        /// <summary>
        /// Closes the table opened by the header helpers for HTML, and returns an empty string for
        /// other formats.
        /// </summary>
        public static string GetMonitorFooter(MonitorFormat format)
        {
            if (format != MonitorFormat.Html)
            {
                return string.Empty;
            }

            return HtmlUtility.TableEnd();
        }

        /// <summary>
        /// Writes each element's text with a line break between elements; a null list gives an
        /// empty string.
        /// </summary>
        public static string GetMonitorList<T>(MonitorFormat format, IList<T> list)
        {
            HtmlWriter writer = new HtmlWriter();
            int total = list != null ? list.Count : 0;
            for (int i = 0; i < total; i++)
            {
                if (0 < i)
                {
                    writer.Br();
                }

                writer.Append((object)list[i]);
            }

            return writer.ToString();
        }

        public static string GetApplicationMonitoringUrl(string host, string applicationName, int? applicationPort = null, string linkName = null, string linkParameters = null, string scheme = null)
        {
            string urlScheme = scheme ?? "http://";
            string nameQuery = !string.IsNullOrEmpty(linkName) ? "?name=" + linkName : string.Empty;
            string parametersQuery = !string.IsNullOrEmpty(nameQuery) && !string.IsNullOrEmpty(linkParameters) ? "&parameters=" + linkParameters : string.Empty;
            string servicePath = "/monitorservice";
            string queryPath = "/web" + (urlScheme.Equals("https://") ? "s" : string.Empty) + "/query" + nameQuery + parametersQuery;
            string hostPath;

            if (applicationPort.HasValue)
            {
                hostPath = string.Format("{0}:{1}", host, applicationPort);
            }
            else
            {
                // Without a port, the lower-cased application name gets the prefix from the code
                // unless it equals the one excluded name, and gets "server" appended unless it
                // already ends with it. The service path then gains ".svc".
                applicationName = applicationName?.ToLowerInvariant() ?? string.Empty;
                if (applicationName != "autoinstallpublishing")
                {
                    applicationName = "hawk" + applicationName;
                }

                if (!applicationName.EndsWith("server"))
                {
                    applicationName += "server";
                }

                hostPath = host + "/" + applicationName;
                servicePath += ".svc";
            }

            return urlScheme + hostPath + servicePath + queryPath;
        }

        /// <summary>
        /// Builds the "help" page. The title and dropdown come first, followed by a
        /// Command/Description table filled by GetMonitorContent, and then the table, body and
        /// document are closed.
        /// </summary>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            HtmlWriter writer = new HtmlWriter();
            MonitorFormat format = MonitorFormat.Html;
            writer.Append(GetMonitorResultsTitle(format, MonitorName));
            writer.Table().Tr().Th("Command").Th("Description").TrEnd();
            writer.Append(GetMonitorContent(format));
            writer.TableEnd().BodyEndHtmlEnd();
            return writer.ToString();
        }

        /// <summary>
        /// Adds one row for each registered query except this one, sorted by name with the default
        /// string comparer. Each row holds a link with empty parameters and a description whose
        /// line breaks become "&lt;br/&gt;".
        /// </summary>
        public string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            string ownName = MonitorName;
            foreach (KeyValuePair<string, IMonitorQuery> pair in _dictionaryMonitorQueries.OrderBy(kvp => kvp.Key))
            {
                IMonitorQuery monitorQuery = pair.Value;
                string name = pair.Key;
                if (!ownName.Equals(name))
                {
                    writer.Tr()
                        .Td(HtmlUtility.Nobr(GetMonitorAnchor(name, string.Empty, name)))
                        .Td(monitorQuery.MonitorDescription.Replace("\n", "<br/>"))
                        .TrEnd();
                }
            }

            return writer.ToString();
        }

        /// <summary>
        /// Writes a script and a select list of every registered name, including "help", with the
        /// entry matching title preselected. A null title selects "help". The Go button navigates
        /// to "./query" with the chosen name and empty parameters.
        /// </summary>
        private string GetSelectAnyMonitorList(MonitorFormat format, string title)
        {
            HtmlWriter writer = new HtmlWriter();
            string selectedName = title ?? MonitorName;
            writer.Append("<script type='text/javascript'>\r\n\r\nfunction gotoSelectedMonitor() {\r\n    var ret = 0;\r\n    var element = document.getElementById('command');\r\n    if ((null != element) && (null != element.value))\r\n        window.location='./query?name=' + element.value + '&parameters=';\r\n}\r\n\r\n</script>\r\n");
            writer.Table().Tr().Td().Append("<select id='command' autofocus>\r\n");
            foreach (KeyValuePair<string, IMonitorQuery> pair in _dictionaryMonitorQueries.OrderBy(kvp => kvp.Key))
            {
                string name = pair.Key;
                writer.AppendFormat("<option value='{0}'{1}>{0}</option>{2}", new object[] { name, name.Equals(selectedName) ? " selected" : string.Empty, "\r\n" });
            }

            writer.Append("</select>").TdEnd().Td("<button onclick='gotoSelectedMonitor()'>Go</button>").TrEnd().TableEnd().Hr();
            return writer.ToString();
        }

        /// <summary>
        /// Splits on '|', then splits each segment at its first '=' or ','. Segments whose
        /// delimiter is missing, first or last, such as "k", "=x" or "k=", are dropped. A later
        /// duplicate key overwrites an earlier one, and a value may hold more delimiters. For
        /// example, "id=5|mode,full|a=b=c|bad" gives {id:5, mode:full, a:"b=c"}. The result is
        /// null, not empty, when the input is null or no segment is valid.
        /// </summary>
        public static Dictionary<string, string> ParseParameters(string parameters)
        {
            Dictionary<string, string> result = null;
            if (parameters != null)
            {
                foreach (string parameter in parameters.Split('|'))
                {
                    int delimiterIndex = parameter.IndexOfAny(QueryParamKeyValueDelimiters);
                    if (delimiterIndex > 0 && delimiterIndex < parameter.Length - 1)
                    {
                        string key = parameter.Substring(0, delimiterIndex);
                        string value = parameter.Substring(delimiterIndex + 1);
                        if (result == null)
                        {
                            result = new Dictionary<string, string>();
                        }

                        result[key] = value;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Rejects a null query. A query whose name is already registered replaces the earlier
        /// entry, and a null MonitorName makes the dictionary throw.
        /// </summary>
        public void Add(IMonitorQuery monitor)
        {
            if (monitor == null)
            {
                throw new ArgumentNullException(nameof(monitor));
            }

            _dictionaryMonitorQueries[monitor.MonitorName] = monitor;
        }
    }
}
