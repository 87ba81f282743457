/*
 * Builds HTML fragments as strings: each helper returns markup and writes nothing, so callers join
 * results themselves or let HtmlWriter append them. Most elements come in three forms: a bare
 * opening tag, a wrapping form that puts the given object between the tags, and an End form that
 * closes it. The caller must pair opening and End calls, since nothing tracks nesting. Text
 * arguments are inserted verbatim through string.Format, which is what lets helpers nest, as in
 * Td(Nobr(key)). Block-level output such as body, p, pre, table and a row's closing tag ends with
 * a newline; inline tags do not.
 */
using System;
using System.Text;
using System.Globalization;

namespace MivoRia.Common.Core.Web
{
    public static class HtmlUtility
    {
        /// <summary>
        /// Filler used wherever a cell's text is null, so an empty td or th still holds content;
        /// Space repeats it.
        /// </summary>
        public const string WhiteSpace = "&nbsp;";
        /// <summary>
        /// Alias of WhiteSpace; both compile to the same constant.
        /// </summary>
        public const string Nbsp = WhiteSpace;

        /// <summary>Values of a cell's align attribute.</summary>
        public static class HorizontalAlign { public const string Left = "left", Center = "center", Right = "right"; }
        /// <summary>
        /// TableKeyValueRecord's bool overload prints this for false and AbbreviationYes for true.
        /// </summary>
        public const string AbbreviationNo = "N";
        public const string AbbreviationYes = "Y";

        /// <summary>
        /// Composite format string for a whole head element: {0} is the page title, and every
        /// literal CSS brace is doubled so string.Format leaves a single brace. Any rule added here
        /// must double its braces too, or HtmlBody throws FormatException. HtmlBody concatenates it
        /// into a larger format string, which is how its {1} body placeholder can sit after it.
        /// </summary>
        public readonly static string DefaultHeadFormat =
@"<head>
<title>{0}</title>
<style type=""text/css"">
* {{ font-family: calibri; color: #000; font-size: 12px; }}

a {{ color: #04c }}

input[type=""submit""],
button {{ border: 1px solid black; background-color: #d8d; font-weight: bold; margin: 2px 0 2px 0; padding: 0 5px 0 5px; }}

hr {{ border: 1px solid black; background-color: black; }}

input {{ border: 1px solid black; padding: 0 0 0 0; }}

table {{ border: 2px solid black; }}

td {{ padding: 0 5px 0 5px; vertical-align: top; border: 1px solid black; }}

th {{ padding: 0 5px 0 5px; vertical-align: top; border: 1px solid black; background-color: #48d; }}
</style>
</head>
";
        /// <summary>
        /// Holds the same colour as the th background in DefaultHeadFormat; the two are separate
        /// literals, so changing one leaves the other as it was.
        /// </summary>
        public const string backgroundHeaderDefaultColor = "#48d";

        /// <summary>
        /// href and text go into the tag as given, e.g. Anchor("a.html", 5) gives &lt;a
        /// href="a.html"&gt;5&lt;/a&gt;.
        /// </summary>
        public static string Anchor(string href, object text)
        {
            return string.Format("<a href=\"{0}\">{1}</a>", href, text);
        }

        /// <summary>
        /// Returns only the opening tag, for callers that write the bold content in separate steps
        /// and close with BoldEnd.
        /// </summary>
        public static string Bold() // For convenient purpose
        {
            return "<b>";
        }

        public static string Bold(object text)
        {
            return string.Format("<b>{0}</b>", text);
        }

        public static string BoldEnd()
        {
           return "</b>";
        }

        public static string Body()
        {
            return "<body>" + Environment.NewLine;
        }

        public static string Body(object text)
        {
            // The text follows a line break, but the closing tag comes directly after it, so text
            // that should end its own line must carry its own newline.
            return string.Format("<body>\r\n{0}</body>", text) + Environment.NewLine;
        }

        public static string BodyEnd()
        {
            return "</body>" + Environment.NewLine;
        }

        public static string BodyEndHtmlEnd()
        {
            // Closes both body and html in one call, matching an earlier HtmlBody(title), or Html
            // followed by Body.
            return "</body>\r\n</html>" + Environment.NewLine;
        }

        public static string Br()
        {
            return "<br/>" + Environment.NewLine;
        }

        public static string Center()
        {
            return "<center>";
        }

        public static string Center(object text)
        {
            return string.Format("<center>{0}</center>", text);
        }

        public static string CenterEnd()
        {
            return "</center>";
        }

        public static string Code()
        {
            return "<code>";
        }

        public static string Code(object text)
        {
            return string.Format("<code>{0}</code>", text);
        }

        public static string CodeEnd()
        {
            return "</code>";
        }

        public static string Div()
        {
            return "<div>";
        }

        public static string Div(object text)
        {
            return string.Format("<div>{0}</div>", text);
        }

        public static string DivEnd()
        {
            return "</div>";
        }

        public static string Form(string method = null)
        {
            // A null or whitespace method leaves out the attribute; otherwise it is written
            // unquoted, e.g. Form("post") gives <form method=post>.
            return "<form" + (!string.IsNullOrWhiteSpace(method) ? " method=" + method : string.Empty) + ">";
        }

        public static string FormEnd()
        {
            return "</form>" + Environment.NewLine;
        }

        public static string Head()
        {
            return "<head>" + Environment.NewLine;
        }

        /// <summary>
        /// As in Body(object), the text sits between a line break and the closing tag.
        /// </summary>
        public static string Head(object text)
        {
            return string.Format("<head>\r\n{0}</head>{1}", text, Environment.NewLine);
        }

        public static string HeadEnd()
        {
            return "</head>" + Environment.NewLine;
        }

        public static string Heading()
        {
            return Heading(1);
        }

        /// <summary>
        /// The size is written as given, so Heading(3) gives &lt;h3&gt;, with no range check.
        /// Because an int argument binds to this overload rather than Heading(object), Heading(5)
        /// opens an h5 tag instead of writing the text 5.
        /// </summary>
        public static string Heading(int size)
        {
            return string.Format("<h{0}>", size);
        }

        public static string Heading(object text)
        {
            return Heading(text, 1);
        }

        /// <summary>
        /// The size appears in both tags, e.g. Heading("Totals", 2) gives
        /// &lt;h2&gt;Totals&lt;/h2&gt;.
        /// </summary>
        public static string Heading(object text, int size)
        {
            return string.Format("<h{0}>{1}</h{2}>", size, text, size);
        }

        public static string HeadingEnd()
        {
            return HeadingEnd(1);
        }

        /// <summary>
        /// The size must match the one given to the opening Heading call for the tags to pair.
        /// </summary>
        public static string HeadingEnd(int size)
        {
            return string.Format("</h{0}>", size);
        }

        public static string Hr()
        {
            return "<hr/>" + Environment.NewLine;
        }

        public static string Hr(int size)
        {
            // The size is written unquoted, e.g. Hr(3) gives <hr size=3/> followed by a newline.
            return string.Format("<hr size={0}/>", size) + Environment.NewLine;
        }

        public static string Html()
        {
            return "<html>" + Environment.NewLine;
        }

        public static string Html(object text)
        {
            return string.Format("<html>\r\n{0}</html>", text) + Environment.NewLine;
        }

        public static string HtmlBody()
        {
            return HtmlBody(string.Empty);
        }

        /// <summary>
        /// Wraps DefaultHeadFormat in html and an open body, then fills in the title under the
        /// invariant culture. The page stays open, so content and BodyEndHtmlEnd must follow.
        /// HtmlBody() passes an empty string, giving an empty title element.
        /// </summary>
        public static string HtmlBody(string title)
        {
            return string.Format(CultureInfo.InvariantCulture,
                                 "<html>" + Environment.NewLine +
                                 DefaultHeadFormat +
                                 "<body>" + Environment.NewLine, title);
        }

        /// <summary>
        /// Same prefix as HtmlBody(title), with {1} placed inside the body, so the text lands
        /// between the body tags and the page is closed in one call.
        /// </summary>
        public static string HtmlBody(string title, object text)
        {
            return string.Format(CultureInfo.InvariantCulture,
                                 "<html>" + Environment.NewLine +
                                 DefaultHeadFormat +
                                 "<body>\r\n{1}</body>\r\n</html>" + Environment.NewLine,
                                 title, text);
        }

        public static string HtmlEnd()
        {
            return "</html>" + Environment.NewLine;
        }

        public static string Img(string src)
        {
            return "<img src=\"" + src + "\"/>";
        }

        public static string Input(string type, string name, string value)
        {
            // type is always written; name and value are added only when not null or whitespace,
            // with value quoted and name not. For example, Input("submit", null, "Go") gives
            // <input type=submit value="Go">.
            string attributes = "type=" + type;

            if (!string.IsNullOrWhiteSpace(name))
            {
                attributes += " name=" + name;
            }

            if (!string.IsNullOrWhiteSpace(value))
            {
                attributes += " value=\"" + value + "\"";
            }
            return "<input " + attributes + ">";
        }

        public static string Italic()
        {
            return "<i>";
        }

        public static string Italic(object text)
        {
            return string.Format("<i>{0}</i>", text);
        }

        public static string ItalicEnd()
        {
            return "</i>";
        }

        public static string Label()
        {
            return "<label>";
        }

        public static string Label(object text, string labelFor)
        {
            // A null or whitespace labelFor drops the for attribute, giving a bare <label> around
            // the text.
            string attributes = labelFor != null && !string.IsNullOrWhiteSpace(labelFor) ? " for=" + labelFor : string.Empty;
            return string.Format("<label{0}>{1}</label>", attributes, text);
        }

        public static string LabelEnd()
        {
            return "</label>";
        }

        public static string Li()
        {
            return "<li>";
        }

        public static string Li(object text)
        {
            return string.Format("<li>{0}</li>", text);
        }

        public static string LiEnd()
        {
            return "</li>";
        }

        public static string Link(string rel, string href, string type)
        {
            // All three attributes are always written and quoted; a null argument concatenates as
            // an empty string, leaving an empty attribute such as type="".
            return "<link rel=\"" + rel + "\" href=\"" + href + "\" type=\"" + type + "\">" + Environment.NewLine;
        }

        public static string Nobr()
        {
            return "<nobr>";
        }

        public static string Nobr(object text)
        {
            return string.Format("<nobr>{0}</nobr>", text);
        }

        public static string NobrEnd()
        {
            return "</nobr>";
        }

        public static string Ol()
        {
            return "<ol>";
        }

        public static string Ol(object text)
        {
            return string.Format("<ol>{0}</ol>", text);
        }

        public static string OlEnd()
        {
            return "</ol>";
        }

        public static string Paragraph()
        {
            return "<p>" + Environment.NewLine;
        }

        public static string Paragraph(object text)
        {
            return string.Format("<p>\r\n{0}</p>", text) + Environment.NewLine;
        }

        public static string ParagraphEnd()
        {
            return "</p>" + Environment.NewLine;
        }

        public static string Pre(object text)
        {
            return string.Format("<pre>\r\n{0}</pre>", text) + Environment.NewLine;
        }

        public static string Pre()
        {
            return "<pre>" + Environment.NewLine;
        }

        public static string PreEnd()
        {
            return "</pre>" + Environment.NewLine;
        }

        public static string Script()
        {
            return "<script type=\"text/javascript\">" + Environment.NewLine;
        }

        public static string ScriptEnd()
        {
            return "</script>" + Environment.NewLine;
        }

        public static string ScriptSrc(string src)
        {
            // Writes a complete, empty script element that loads src, so no ScriptEnd call follows
            // it.
            return "<script src=\"" + src + "\" type=\"text/javascript\"></script>" + Environment.NewLine;
        }

        public static string ScriptText(object text)
        {
            return string.Format("<script type=\"text/javascript\">\r\n{0}</script>", text) + Environment.NewLine;
        }


        public static string Space()
        {
            return WhiteSpace;
        }

        /// <summary>
        /// Appends WhiteSpace repeats times: 0 gives an empty string and 3 gives three &amp;nbsp;
        /// entities. The byte parameter caps the count at 255, and the byte counter cannot wrap
        /// because the loop stops once i reaches repeats.
        /// </summary>
        public static string Space(byte repeats)
        {
            StringBuilder builder = new StringBuilder();

            for (byte i = 0; i < repeats; i++)
            {
                builder.Append(WhiteSpace);
            }

            return builder.ToString();
        }

        public static string Span()
        {
            return "<span>";
        }

        public static string Span(object text)
        {
            return string.Format("<span>{0}</span>", text);
        }

        public static string SpanEnd()
        {
            return "</span>";
        }

        public static string Table()
        {
            return "<table>" + Environment.NewLine;
        }

        public static string Table(HtmlWriter html)
        {
            // Reads only the writer's TableCellSpacing into the tag, e.g. a spacing of 0 gives
            // <table cellspacing="0">. The border and padding rules in DefaultHeadFormat's CSS
            // apply when that head is used.
            return string.Format("<table cellspacing=\"{0}\">", html.TableCellSpacing) + Environment.NewLine;
        }

        public static string Table(object text)
        {
            // The wrapping form writes a plain table tag with no cellspacing, whatever any
            // writer's settings are.
            return string.Format("<table>\r\n{0}</table>", text) + Environment.NewLine;
        }

        public static string TableEnd()
        {
            return "</table>" + Environment.NewLine;
        }

        /// <summary>
        /// Builds one header row with two left-aligned th cells titled Key and Value, for tables
        /// filled by TableKeyValueRecord.
        /// </summary>
        public static string TableKeyValueHeader()
        {
            return string.Format(CultureInfo.InvariantCulture,
                                 "{0}{1}{2}{3}",
                                  Tr(),
                                  Th("Key", "left"),
                                  Th("Value", "left"),
                                  TrEnd());
        }

        public static string TableKeyValueRecord(string key, object value)
        {
            // The key is wrapped in nobr so it stays on one line, and a null value becomes &nbsp;
            // through Td. A null key still yields <nobr></nobr>, which is not null, so that cell
            // gets no filler.
            return string.Format(CultureInfo.InvariantCulture,
                                 "{0}{1}{2}{3}",
                                 Tr(),
                                 Td(Nobr(key)),
                                 Td(value),
                                 TrEnd());
        }

        public static string TableKeyValueRecord(string key, object value, string align)
        {
            // Same row as the two-argument form, with align applied only to the value cell.
            return string.Format(CultureInfo.InvariantCulture,
                                 "{0}{1}{2}{3}",
                                 Tr(),
                                 Td(Nobr(key)),
                                 Td(value, align),
                                 TrEnd());
        }

        public static string TableKeyValueRecord(string key, bool value)
        {
            // A compile-time bool picks this overload and prints AbbreviationYes or AbbreviationNo
            // in a plain cell. A bool boxed as object goes to the object overload instead and
            // prints True or False.
            return string.Format(CultureInfo.InvariantCulture,
                                 "{0}{1}{2}{3}",
                                 Tr(),
                                 Td(Nobr(key)),
                                 Td(value ? AbbreviationYes : AbbreviationNo),
                                 TrEnd());
        }

        public static string Td()
        {
            return "<td>";
        }

        public static string Td(bool value)
        {
            // Writes a centred cell holding Y for true and N for false; a bool argument binds here
            // rather than to Td(object).
            return "<td align=\"center\">" + (value ?  "Y" : "N") + "</td>";
        }

        public static string Td(object text)
        {
            // A null text becomes &nbsp; so the cell is never empty; any other object is written
            // through its ToString.
            return string.Format("<td>{0}</td>", text ?? WhiteSpace);
        }

        public static string Td(object text, string bgcolor, bool isBold)
        {
            // With isBold, the text or the filler is wrapped in b tags before going into the cell,
            // e.g. Td(null, "#eee", true) gives <td bgcolor="#eee"><b>&nbsp;</b></td>.
            return string.Format("<td bgcolor=\"{0}\">{1}</td>",
                                 bgcolor,
                                 isBold ? Bold(text ?? WhiteSpace) : (text ?? WhiteSpace));
        }

        public static string Td(object text, string align)
        {
            return string.Format("<td align=\"{0}\">{1}</td>", align, text ?? WhiteSpace);
        }

        public static string TdEnd()
        {
            return "</td>";
        }

        public static string TextArea(object text, int rows, int cols, string id = null)
        {
            // A null or empty id leaves out the id attribute. rows and cols are always written,
            // and a null text gives an empty textarea.
            return string.Format("<textarea{0} rows=\"{1}\" cols=\"{2}\">{3}</textarea>",
                                 !string.IsNullOrEmpty(id) ? " id=\"" + id + "\"" : string.Empty,
                                 rows,
                                 cols,
                                 text);
        }

        public static string Th()
        {
            return "<th>";
        }

        public static string Th(object text, int colspan)
        {
            // colspan is quoted with single quotes, e.g. Th("Total", 2) gives <th
            // colspan='2'>Total</th>.
            return string.Format("<th colspan='{0}'>{1}</th>", colspan, text ?? WhiteSpace);
        }

        public static string Th(object text)
        {
            return string.Format("<th>{0}</th>", text ?? WhiteSpace);
        }

        public static string Th(object text, string align)
        {
            // TableKeyValueHeader uses this overload for its left-aligned cells; null text becomes
            // &nbsp; as in the other th forms.
            return string.Format("<th align=\"{0}\">{1}</th>", align, text ?? WhiteSpace);
        }

        public static string ThEnd()
        {
            return "</th>";
        }

        public static string Tr()
        {
            return "<tr>";
        }

        public static string TrEnd()
        {
            // Only the row's closing tag carries a newline, so each row from Tr through TrEnd sits
            // on one line of output.
            return "</tr>" + Environment.NewLine;
        }

        public static string Ul()
        {
            return "<ul>";
        }

        public static string Ul(object text)
        {
            // Expects already-built list items, e.g. Ul(Li("a") + Li("b")) gives
            // <ul><li>a</li><li>b</li></ul>.
            return string.Format("<ul>{0}</ul>", text);
        }

        public static string UlEnd()
        {
            return "</ul>";
        }

        public static string Underline()
        {
            return "<u>";
        }

        public static string Underline(object text)
        {
            return string.Format("<u>{0}</u>", text);
        }

        public static string UnderlineEnd()
        {
            return "</u>";
        }
    }
}
