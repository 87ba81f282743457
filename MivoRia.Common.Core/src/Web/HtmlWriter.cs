/*
 * Accumulates an HTML document in one StringBuilder through chained calls. Each method asks
 * HtmlUtility for the matching markup, appends it and returns the same writer, so calls read like
 * writer.Tr().Td(a).Td(b).TrEnd(). Nothing checks that opening and End calls pair up: the order of
 * calls is the order of the output. Besides the buffer, the only state is the table settings,
 * which Table() hands to HtmlUtility by passing the writer itself. ToString returns the text built
 * so far, and Clear empties it for reuse.
 */
using System;
using System.Text;
using System.Globalization;

namespace MivoRia.Common.Core.Web
{
    public class HtmlWriter
    {
        /// <summary>
        /// The three table settings default to 1; of these, the code here reads only
        /// TableCellSpacing, through Table().
        /// </summary>
        private byte _tableBorder = 1;
        private byte _tableCellSpacing = 1;
        private byte _tableCellPadding = 1;

        /// <summary>
        /// Single buffer that every method appends to. The constructor creates it and it is never
        /// replaced; Clear only shortens it.
        /// </summary>
        private StringBuilder _data;

        /// <summary>
        /// Characters written so far, e.g. 7 after one Br() on Windows, where the newline is two
        /// characters.
        /// </summary>
        public int Length { get { return _data.Length; } }

        public byte TableBorder { get { return _tableBorder; } set { _tableBorder = value; } }
        public byte TableCellPadding { get { return _tableCellPadding; } set { _tableCellPadding = value; } }
        /// <summary>
        /// Must be set before Table() to take effect, since the value is copied into the tag when
        /// Table() runs.
        /// </summary>
        public byte TableCellSpacing { get { return _tableCellSpacing; } set { _tableCellSpacing = value; } }

        public const string FormatHtml = "html";
        /// <summary>
        /// Alias of HtmlUtility.WhiteSpace, the filler placed in cells whose text is null.
        /// </summary>
        public const string HtmlNonBreakingSpace = HtmlUtility.WhiteSpace;

        /// <summary>Values of a cell's align attribute (Td(text, align)).</summary>
        public static class TdAlign { public const string Left = HtmlUtility.HorizontalAlign.Left, Center = HtmlUtility.HorizontalAlign.Center, Right = HtmlUtility.HorizontalAlign.Right; }
        /// <summary>
        /// Same three values as TdAlign, which itself mirrors HtmlUtility.HorizontalAlign, so any
        /// of the three classes can feed an align argument.
        /// </summary>
        public static class TextAlign { public const string Left = TdAlign.Left, Center = TdAlign.Center, Right = TdAlign.Right; }

        //----------------------------------------------------------------------
        public HtmlWriter() : this (string.Empty, 1024) { }

        /// <summary>
        /// Starts empty with the given capacity; the parameterless form uses 1024.
        /// </summary>
        public HtmlWriter(int capacity) : this(string.Empty, capacity) { }

        /// <summary>
        /// Preloads text with room for about twice its length, e.g. "abc" gives capacity 7. A null
        /// text throws NullReferenceException when its Length is read, before the buffer exists.
        /// </summary>
        public HtmlWriter(string text) : this(text, 1 + (text.Length * 2)) { }

        public HtmlWriter(string text, int capacity)
        {
            // capacity sets only the initial allocation; later appends grow the builder as needed.
            _data = new StringBuilder(text, capacity);
        }

        //----------------------------------------------------------------------
        public override string ToString()
        {
            // Returns the text as a new string; the buffer stays intact, so further calls keep
            // appending to it.
            return _data.ToString();
        }

        public void Clear()
        {
            // Setting Length to 0 empties the text but keeps the same builder; table settings are
            // not reset.
            _data.Length = 0;
        }

        public HtmlWriter Anchor(string href, object text)
        {
            _data.Append(HtmlUtility.Anchor(href, text));
            return this;
        }

        public HtmlWriter Append(object text)
        {
            // Appends the object's text with no tag, which is how prebuilt markup or plain text
            // joins the stream; StringBuilder.Append(object) writes nothing for null.
            _data.Append(text);
            return this;
        }

        public HtmlWriter AppendFormat(string format, params object[] args)
        {
            // Formats under the invariant culture, so 1.5 is written as 1.5 whatever the thread
            // culture; literal braces in format must be doubled.
            _data.AppendFormat(CultureInfo.InvariantCulture, format, args);
            return this;
        }

        public HtmlWriter Bold()
        {
            _data.Append(HtmlUtility.Bold());
            return this;
        }

        public HtmlWriter Bold(object text)
        {
            _data.Append(HtmlUtility.Bold(text));
            return this;
        }

        public HtmlWriter BoldEnd()
        {
            _data.Append(HtmlUtility.BoldEnd());
            return this;
        }

        public HtmlWriter Body()
        {
            _data.Append(HtmlUtility.Body());
            return this;
        }

        public HtmlWriter Body(object text)
        {
            _data.Append(HtmlUtility.Body(text));
            return this;
        }

        public HtmlWriter BodyEnd()
        {
            _data.Append(HtmlUtility.BodyEnd());
            return this;
        }

        public HtmlWriter BodyEndHtmlEnd()
        {
            _data.Append(HtmlUtility.BodyEndHtmlEnd());
            return this;
        }

        public HtmlWriter Br()
        {
            _data.Append(HtmlUtility.Br());
            return this;
        }

        public HtmlWriter Center()
        {
            _data.Append(HtmlUtility.Center());
            return this;
        }

        public HtmlWriter Center(object text)
        {
            _data.Append(HtmlUtility.Center(text));
            return this;
        }

        public HtmlWriter CenterEnd()
        {
            _data.Append(HtmlUtility.CenterEnd());
            return this;
        }

        public HtmlWriter Code()
        {
            _data.Append(HtmlUtility.Code());
            return this;
        }

        public HtmlWriter Code(object text)
        {
            _data.Append(HtmlUtility.Code(text));
            return this;
        }

        public HtmlWriter CodeEnd()
        {
            _data.Append(HtmlUtility.CodeEnd());
            return this;
        }

        public HtmlWriter Div()
        {
            _data.Append(HtmlUtility.Div());
            return this;
        }

        public HtmlWriter Div(object text)
        {
            _data.Append(HtmlUtility.Div(text));
            return this;
        }

        public HtmlWriter DivEnd()
        {
            _data.Append(HtmlUtility.DivEnd());
            return this;
        }

        public HtmlWriter Form(string method = null)
        {
            _data.Append(HtmlUtility.Form(method));
            return this;
        }

        public HtmlWriter FormEnd()
        {
            _data.Append(HtmlUtility.FormEnd());
            return this;
        }

        public HtmlWriter Head()
        {
            _data.Append(HtmlUtility.Head());
            return this;
        }

        public HtmlWriter Head(object text)
        {
            _data.Append(HtmlUtility.Head(text));
            return this;
        }

        public HtmlWriter HeadEnd()
        {
            _data.Append(HtmlUtility.HeadEnd());
            return this;
        }

        public HtmlWriter Heading()
        {
            // Delegates with size 1, so the bare form opens an h1 and pairs with HeadingEnd().
            return Heading(1);
        }

        public HtmlWriter Heading(int size)
        {
            // An int argument binds here rather than to Heading(object), so Heading(2) opens an h2
            // tag instead of writing the text 2.
            _data.Append(HtmlUtility.Heading(size));
            return this;
        }

        public HtmlWriter Heading(object text)
        {
            return Heading(text, 1);
        }

        public HtmlWriter Heading(object text, int size)
        {
            _data.Append(HtmlUtility.Heading(text, size));
            return this;
        }

        public HtmlWriter HeadingEnd()
        {
            return HeadingEnd(1);
        }

        public HtmlWriter HeadingEnd(int size)
        {
            // Pass the same size given to the opening Heading call.
            _data.Append(HtmlUtility.HeadingEnd(size));
            return this;
        }

        public HtmlWriter Hr()
        {
            _data.Append(HtmlUtility.Hr());
            return this;
        }

        public HtmlWriter Hr(int size)
        {
            _data.Append(HtmlUtility.Hr(size));
            return this;
        }

        public HtmlWriter Html()
        {
            _data.Append(HtmlUtility.Html());
            return this;
        }

        public HtmlWriter Html(object text)
        {
            _data.Append(HtmlUtility.Html(text));
            return this;
        }

        public HtmlWriter HtmlBody()
        {
            // Opens html, head and body in one step with an empty title; close the page with
            // BodyEndHtmlEnd.
            _data.Append(HtmlUtility.HtmlBody());
            return this;
        }

        public HtmlWriter HtmlBody(string title)
        {
            _data.Append(HtmlUtility.HtmlBody(title));
            return this;
        }

        public HtmlWriter HtmlBody(string title, object text)
        {
            // Writes a complete page, so no End call follows.
            _data.Append(HtmlUtility.HtmlBody(title, text));
            return this;
        }

        public HtmlWriter HtmlEnd()
        {
            _data.Append(HtmlUtility.HtmlEnd());
            return this;
        }

        public HtmlWriter Img(string src)
        {
            _data.Append(HtmlUtility.Img(src));
            return this;
        }

        public HtmlWriter Input(string type, string name = null, string value = null)
        {
            // name and value default to null, which omits them, so Input("submit") gives <input
            // type=submit>.
            _data.Append(HtmlUtility.Input(type, name, value));
            return this;
        }

        public HtmlWriter Italic()
        {
            _data.Append(HtmlUtility.Italic());
            return this;
        }

        public HtmlWriter Italic(object text)
        {
            _data.Append(HtmlUtility.Italic(text));
            return this;
        }

        public HtmlWriter ItalicEnd()
        {
            _data.Append(HtmlUtility.ItalicEnd());
            return this;
        }

        public HtmlWriter Label(object text, string labelFor = null)
        {
            // With labelFor left null, the label has no for attribute.
            _data.Append(HtmlUtility.Label(text, labelFor));
            return this;
        }

        public HtmlWriter Li()
        {
            _data.Append(HtmlUtility.Li());
            return this;
        }

        public HtmlWriter Li(object text)
        {
            _data.Append(HtmlUtility.Li(text));
            return this;
        }

        public HtmlWriter LiEnd()
        {
            _data.Append(HtmlUtility.LiEnd());
            return this;
        }

        public HtmlWriter Link(string rel, string href, string type)
        {
            _data.Append(HtmlUtility.Link(rel, href, type));
            return this;
        }

        public HtmlWriter Nobr()
        {
            _data.Append(HtmlUtility.Nobr());
            return this;
        }

        public HtmlWriter Nobr(object text)
        {
            _data.Append(HtmlUtility.Nobr(text));
            return this;
        }

        public HtmlWriter NobrEnd()
        {
            _data.Append(HtmlUtility.NobrEnd());
            return this;
        }

        public HtmlWriter Ol()
        {
            _data.Append(HtmlUtility.Ol());
            return this;
        }

        public HtmlWriter Ol(object text)
        {
            _data.Append(HtmlUtility.Ol(text));
            return this;
        }

        public HtmlWriter OlEnd()
        {
            _data.Append(HtmlUtility.OlEnd());
            return this;
        }

        public HtmlWriter Paragraph()
        {
            _data.Append(HtmlUtility.Paragraph());
            return this;
        }

        public HtmlWriter Paragraph(object text)
        {
            _data.Append(HtmlUtility.Paragraph(text));
            return this;
        }

        public HtmlWriter ParagraphEnd()
        {
            _data.Append(HtmlUtility.ParagraphEnd());
            return this;
        }

        public HtmlWriter Pre()
        {
            _data.Append(HtmlUtility.Pre());
            return this;
        }

        public HtmlWriter Pre(object text)
        {
            _data.Append(HtmlUtility.Pre(text));
            return this;
        }

        public HtmlWriter PreEnd()
        {
            _data.Append(HtmlUtility.PreEnd());
            return this;
        }

        public HtmlWriter Script()
        {
            _data.Append(HtmlUtility.Script());
            return this;
        }

        public HtmlWriter ScriptEnd()
        {
            _data.Append(HtmlUtility.ScriptEnd());
            return this;
        }

        public HtmlWriter ScriptSrc(string src)
        {
            // Writes a whole script element, so no ScriptEnd call follows.
            _data.Append(HtmlUtility.ScriptSrc(src));
            return this;
        }

        public HtmlWriter ScriptText(object text)
        {
            _data.Append(HtmlUtility.ScriptText(text));
            return this;
        }

        public HtmlWriter Space()
        {
            _data.Append(HtmlUtility.Space());
            return this;
        }

        public HtmlWriter Space(byte repeats)
        {
            // Appends repeats copies of &nbsp;, and none for 0.
            _data.Append(HtmlUtility.Space(repeats));
            return this;
        }

        public HtmlWriter Span()
        {
            _data.Append(HtmlUtility.Span());
            return this;
        }

        public HtmlWriter Span(object text)
        {
            _data.Append(HtmlUtility.Span(text));
            return this;
        }

        public HtmlWriter SpanEnd()
        {
            _data.Append(HtmlUtility.SpanEnd());
            return this;
        }

        public HtmlWriter Table()
        {
            // Passes this writer so HtmlUtility.Table can read TableCellSpacing; with the default
            // of 1, the tag is <table cellspacing="1">.
            _data.Append(HtmlUtility.Table(this));
            return this;
        }

        public HtmlWriter Table(object text)
        {
            // The wrapping form ignores the writer's table settings and writes a plain table tag.
            _data.Append(HtmlUtility.Table(text));
            return this;
        }

        public HtmlWriter TableEnd()
        {
            _data.Append(HtmlUtility.TableEnd());
            return this;
        }

        public HtmlWriter TableKeyValueHeader()
        {
            // Pairs with TableKeyValueRecord calls inside a Table() ... TableEnd() block.
            _data.Append(HtmlUtility.TableKeyValueHeader());
            return this;
        }

        public HtmlWriter TableKeyValueRecord(string key, object value)
        {
            _data.Append(HtmlUtility.TableKeyValueRecord(key, value));
            return this;
        }

        public HtmlWriter TableKeyValueRecord(string key, object value, string align)
        {
            _data.Append(HtmlUtility.TableKeyValueRecord(key, value, align));
            return this;
        }

        public HtmlWriter TableKeyValueRecord(string key, bool value)
        {
            // Chosen only when the argument is typed bool; a boxed bool goes to the object
            // overload and prints True or False.
            _data.Append(HtmlUtility.TableKeyValueRecord(key, value));
            return this;
        }

        public HtmlWriter Td()
        {
            _data.Append(HtmlUtility.Td());
            return this;
        }

        public HtmlWriter Td(bool value)
        {
            // Writes a centred cell with Y or N.
            _data.Append(HtmlUtility.Td(value));
            return this;

        }

        public HtmlWriter Td(object text, string backgroundcolor, bool isBold)
        {
            // With isBold, the text, or &nbsp; for null, is wrapped in b tags inside a cell with
            // the given bgcolor.
            _data.Append(HtmlUtility.Td(text, backgroundcolor, isBold));
            return this;
        }

        public HtmlWriter Td(object text)
        {
            // A null text becomes &nbsp;.
            _data.Append(HtmlUtility.Td(text));
            return this;
        }

        public HtmlWriter Td(object text, string align)
        {
            _data.Append(HtmlUtility.Td(text, align));
            return this;
        }

        public HtmlWriter TdEnd()
        {
            _data.Append(HtmlUtility.TdEnd());
            return this;
        }

        public HtmlWriter TextArea(object text, int rows, int cols, string id = null)
        {
            // id defaults to null, which leaves out the id attribute.
            _data.Append(HtmlUtility.TextArea(text, rows, cols, id));
            return this;
        }

        public HtmlWriter Th()
        {
            _data.Append(HtmlUtility.Th());
            return this;
        }

        public HtmlWriter Th(object text, int colspan)
        {
            // colspan is written in single quotes.
            _data.Append(HtmlUtility.Th(text, colspan));
            return this;
        }

        public HtmlWriter Th(object text)
        {
            _data.Append(HtmlUtility.Th(text));
            return this;
        }

        public HtmlWriter Th(object text, string align)
        {
            _data.Append(HtmlUtility.Th(text, align));
            return this;
        }

        public HtmlWriter ThEnd()
        {
            _data.Append(HtmlUtility.ThEnd());
            return this;
        }

        public HtmlWriter Tr()
        {
            // Tr writes no newline and TrEnd does, so each row ends its own line.
            _data.Append(HtmlUtility.Tr());
            return this;
        }

        public HtmlWriter TrEnd()
        {
            _data.Append(HtmlUtility.TrEnd());
            return this;
        }

        public HtmlWriter Ul()
        {
            _data.Append(HtmlUtility.Ul());
            return this;
        }

        public HtmlWriter Ul(object text)
        {
            // Expects already-built li markup as text, such as the output of HtmlUtility.Li.
            _data.Append(HtmlUtility.Ul(text));
            return this;
        }

        public HtmlWriter UlEnd()
        {
            _data.Append(HtmlUtility.UlEnd());
            return this;
        }

        public HtmlWriter Underline()
        {
            _data.Append(HtmlUtility.Underline());
            return this;
        }

        public HtmlWriter Underline(object text)
        {
            _data.Append(HtmlUtility.Underline(text));
            return this;
        }

        public HtmlWriter UnderlineEnd()
        {
            _data.Append(HtmlUtility.UnderlineEnd());
            return this;
        }
    }
}
