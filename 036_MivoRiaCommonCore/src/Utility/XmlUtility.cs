using System;
using System.Globalization;
using System.Xml;

namespace MivoRia.Common.Core.Utility
{
    /// <summary>
    /// XML read/write helpers of the data objects: child elements hold values as invariant text, attributes likewise.
    /// </summary>
    public static class XmlUtility
    {
        /// <summary>The child element called name, or null.</summary>
        public static XmlNode GetXmlNodeForReading(this XmlNode parent, string key)
        {
            // The indexer gives the first child element of that name; a null parent gives null.
            return parent?[key];
        }

        /// <summary>
        /// Appends a new child element sectionHeader. With clear an existing child of that name is replaced;
        /// without it repeated children (list items) are kept.
        /// </summary>
        public static XmlNode GetXmlNodeForWriting(this XmlNode parent, XmlDocument document, string sectionHeader, bool clear = false)
        {
            // Only the first child of that name is removed; any further ones stay.
            if (clear && parent[sectionHeader] is XmlNode existing)
            {
                parent.RemoveChild(existing);
            }
            XmlElement element = document.CreateElement(sectionHeader);
            parent.AppendChild(element);
            return element;
        }

        public static XmlNode GetXmlNodeForWritingValue(this XmlNode parent, XmlDocument document, string nodeName, object value)
        {
            XmlNode node = GetXmlNodeForWriting(parent, document, nodeName, false);
            node.InnerText = ToXmlText(value);
            return node;
        }

        public static XmlAttribute GetXmlAttributeForReading(this XmlNode node, string name)
        {
            return node?.Attributes?[name];
        }

        public static XmlAttribute GetXmlAttributeForWritingValue(this XmlNode node, XmlDocument document, string name, object value)
        {
            XmlAttribute attribute = document.CreateAttribute(name);
            attribute.Value = ToXmlText(value);
            node.Attributes.Append(attribute);
            return attribute;
        }

        public static string ToXmlText(object value)
        {
            switch (value)
            {
                // Null is written as empty text, which the throwing readers below reject on the
                // way back.
                case null: return string.Empty;
                case bool b: return b ? "true" : "false";
                // DateTime is tested before IFormattable because it is IFormattable too. The "o"
                // round-trip form is read back by GetXmlNodeDateTime with RoundtripKind, so the
                // Kind survives.
                case DateTime dt: return dt.ToString("o", CultureInfo.InvariantCulture);
                // Invariant culture, so a value written under any culture parses again with the
                // invariant readers below (e.g. 1.5, never "1,5").
                case IFormattable formattable: return formattable.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        /// <summary>
        /// An attribute gives its Value and an element its InnerText. A null node gives null, which
        /// the Parse readers reject with ArgumentNullException.
        /// </summary>
        private static string Text(XmlNode node) => node is XmlAttribute attribute ? attribute.Value : node?.InnerText;

        public static string GetXmlNodeString(this XmlNode node) => Text(node);
        /// <summary>
        /// The Parse readers throw on missing text, on a bad format, and on values out of range,
        /// e.g. "300" as a byte.
        /// </summary>
        public static byte GetXmlNodeByte(this XmlNode node) => byte.Parse(Text(node), NumberStyles.Integer, CultureInfo.InvariantCulture);
        public static short GetXmlNodeShort(this XmlNode node) => short.Parse(Text(node), NumberStyles.Integer, CultureInfo.InvariantCulture);
        public static ushort GetXmlNodeUShort(this XmlNode node) => ushort.Parse(Text(node), NumberStyles.Integer, CultureInfo.InvariantCulture);
        public static int GetXmlNodeInt(this XmlNode node) => int.Parse(Text(node), NumberStyles.Integer, CultureInfo.InvariantCulture);
        public static uint GetXmlNodeUInt(this XmlNode node) => uint.Parse(Text(node), NumberStyles.Integer, CultureInfo.InvariantCulture);
        public static long GetXmlNodeLong(this XmlNode node) => long.Parse(Text(node), NumberStyles.Integer, CultureInfo.InvariantCulture);
        public static float GetXmlNodeFloat(this XmlNode node) => float.Parse(Text(node), NumberStyles.Float, CultureInfo.InvariantCulture);
        public static double GetXmlNodeDouble(this XmlNode node) => double.Parse(Text(node), NumberStyles.Float, CultureInfo.InvariantCulture);
        public static bool GetXmlNodeBool(this XmlNode node) => bool.Parse(Text(node));
        public static DateTime GetXmlNodeDateTime(this XmlNode node) => DateTime.Parse(Text(node), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);

        // throwOnError false: 0 when the text is missing or does not parse
        public static byte GetXmlNodeByte(this XmlNode node, bool throwOnError) => throwOnError ? node.GetXmlNodeByte() : byte.TryParse(Text(node), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : (byte)0;
        /// <summary>
        /// TryParse also gives 0 for values out of range, so "40000" reads as 0 here, not as an
        /// error.
        /// </summary>
        public static short GetXmlNodeShort(this XmlNode node, bool throwOnError) => throwOnError ? node.GetXmlNodeShort() : short.TryParse(Text(node), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : (short)0;
        public static int GetXmlNodeInt(this XmlNode node, bool throwOnError) => throwOnError ? node.GetXmlNodeInt() : int.TryParse(Text(node), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;
        public static long GetXmlNodeLong(this XmlNode node, bool throwOnError) => throwOnError ? node.GetXmlNodeLong() : long.TryParse(Text(node), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0L;
        // defaultValue when the text is missing or does not parse
        public static float GetXmlNodeFloat(this XmlNode node, float defaultValue) => float.TryParse(Text(node), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

        /// <summary>Writes obj to fileName with the XmlSerializer (see CreateSerializer).</summary>
        public static void Serialize<T>(T obj, string fileName)
        {
            using var stream = System.IO.File.Create(fileName);
            CreateSerializer(typeof(T)).Serialize(stream, obj);
        }

        /// <summary>
        /// XmlSerializer of type that leaves out the public members of its base classes that carry no XML attribute
        /// (the job and runtime state of e.g. a Job-derived control object); the type's own members are written as declared.
        /// </summary>
        private static System.Xml.Serialization.XmlSerializer CreateSerializer(Type type)
        {
            var overrides = new System.Xml.Serialization.XmlAttributeOverrides();
            // The walk stops at object. The type's own members are never overridden.
            for (Type baseType = type.BaseType; null != baseType && typeof(object) != baseType; baseType = baseType.BaseType)
            {
                const System.Reflection.BindingFlags Declared = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly;
                foreach (var member in System.Linq.Enumerable.Concat<System.Reflection.MemberInfo>(baseType.GetProperties(Declared), baseType.GetFields(Declared)))
                {
                    // Any attribute from System.Xml.Serialization keeps the member as declared,
                    // XmlIgnore included.
                    if (!System.Linq.Enumerable.Any(member.GetCustomAttributes(true), a => a.GetType().Namespace == "System.Xml.Serialization"))
                    {
                        // Overrides are keyed by the declaring base type and member name, so
                        // same-named members of other classes are not affected.
                        overrides.Add(baseType, member.Name, new System.Xml.Serialization.XmlAttributes { XmlIgnore = true });
                    }
                }
            }
            return new System.Xml.Serialization.XmlSerializer(type, overrides);
        }

        /// <summary>Reads a T written by Serialize from fileName.</summary>
        public static T Deserialize<T>(string fileName)
        {
            using var stream = System.IO.File.OpenRead(fileName);
            return (T)CreateSerializer(typeof(T)).Deserialize(stream);
        }

        /// <summary>The document's XML text, indented two spaces per level.</summary>
        public static string FormatOutput(this XmlDocument document)
        {
            var xmlText = new System.Text.StringBuilder();
            // The writer must be disposed before ToString, because text still held in its buffer
            // is written only on flush.
            using (var writer = XmlWriter.Create(xmlText, new XmlWriterSettings { Indent = true, IndentChars = "  " }))
            {
                document.Save(writer);
            }
            return xmlText.ToString();
        }

        /// <summary>Parses XML text as is (no DTD processing); preserveWhitespace keeps the layout for writing back.</summary>
        public static XmlDocument ParseXmlRaw(string text, bool preserveWhitespace, bool throwOnError)
        {
            // With XmlResolver null, no external DTD or entity is fetched while loading.
            var document = new XmlDocument { PreserveWhitespace = preserveWhitespace, XmlResolver = null };
            try
            {
                document.LoadXml(text);
            }
            catch (XmlException) when (!throwOnError)
            {
                // Only malformed XML (XmlException) becomes null; other exceptions still
                // propagate.
                return null;
            }
            return document;
        }

        /// <summary>
        /// Groups: 1 is an end tag's name; 2 a start tag's name; 3 its attribute text, where quoted
        /// values may hold '&gt;'; 4 the '/' of "&lt;x/&gt;". Comments, "&lt;!...&gt;" and
        /// "&lt;?...&gt;" match with no name group and are dropped.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex RegexHtmlToken = new System.Text.RegularExpressions.Regex(
            @"<!--.*?-->|<![^>]*>|<\?[^>]*>|</\s*([A-Za-z][\w:\-]*)[^>]*>|<([A-Za-z][\w:\-]*)((?:[^>""']|""[^""]*""|'[^']*')*?)(/?)>",
            System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.Compiled);
        /// <summary>
        /// The value is in group 2 (double quotes), 3 (single quotes) or 4 (unquoted).
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex RegexHtmlAttribute = new System.Text.RegularExpressions.Regex(
            @"([^\s=/""'<>]+)(?:\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+)))?", System.Text.RegularExpressions.RegexOptions.Compiled);
        private static readonly string[] HtmlVoidElements = { "area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "track", "wbr" };
        /// <summary>
        /// A new start tag closes an open one of the same name only when that one is innermost.
        /// "&lt;li&gt;a&lt;li&gt;b" gives two sibling li elements, but
        /// "&lt;li&gt;&lt;b&gt;a&lt;li&gt;" nests.
        /// </summary>
        private static readonly string[] HtmlSelfClosingSiblings = { "option", "li", "p", "tr", "td", "th" };

        /// <summary>
        /// Reads HTML as an XmlDocument the way a browser would: element and attribute names lower case, void elements empty,
        /// unclosed elements closed by their parent's end tag or the end of text, stray end tags ignored, script/style kept as text,
        /// comments and doctype dropped, entities decoded. The elements hang under one root element "html".
        /// </summary>
        public static XmlDocument ParseXmlRawUsingHtmlRules(string html)
        {
            var document = new XmlDocument { XmlResolver = null };
            XmlElement root = document.CreateElement("html");
            document.AppendChild(root);
            // open is the stack of elements that take children. Index 0 is the root, which is
            // never removed.
            var open = new System.Collections.Generic.List<XmlElement> { root };
            int position = 0;
            // Null input gives a document with just an empty "html" root.
            html ??= string.Empty;
            void AddText(int end)
            {
                // Text between tags is entity-decoded and kept, whitespace-only runs included.
                if (end > position)
                {
                    open[open.Count - 1].AppendChild(document.CreateTextNode(System.Net.WebUtility.HtmlDecode(html.Substring(position, end - position))));
                }
            }
            for (var token = RegexHtmlToken.Match(html); token.Success; token = token.NextMatch())
            {
                // Tokens the regex found inside script/style content lie before position and are
                // skipped.
                if (token.Index < position)
                {
                    continue; // inside script/style text
                }
                AddText(token.Index);
                // position moves past the token before any branch, so dropped tokens leave no text
                // behind.
                position = token.Index + token.Length;
                if (token.Groups[1].Success)
                {
                    string endName = token.Groups[1].Value.ToLowerInvariant();
                    int index = open.FindLastIndex(e => e.Name == endName);
                    // -1 (no open element of that name) and 0 (the root, i.e. "</html>") are
                    // ignored. Otherwise everything opened after the match closes with it:
                    // "<div><span>x</div>" closes the span too.
                    if (0 < index)
                    {
                        open.RemoveRange(index, open.Count - index);
                    }
                    continue;
                }
                if (!token.Groups[2].Success)
                {
                    continue;
                }
                string name = token.Groups[2].Value.ToLowerInvariant();
                if ("html" == name)
                {
                    // Nested html start tags and their attributes are dropped; their content goes
                    // to the current element.
                    continue;
                }
                if (Array.IndexOf(HtmlSelfClosingSiblings, name) >= 0 && open[open.Count - 1].Name == name)
                {
                    open.RemoveAt(open.Count - 1);
                }
                XmlElement element;
                try
                {
                    // ':' becomes '-', so "o:p" turns into an element "o-p" without a namespace. A
                    // name that is still not an NCName drops the tag and its attributes, while its
                    // content stays in the current parent.
                    element = document.CreateElement(XmlConvert.VerifyNCName(name.Replace(':', '-')));
                }
                catch (XmlException)
                {
                    continue;
                }
                foreach (System.Text.RegularExpressions.Match attribute in RegexHtmlAttribute.Matches(token.Groups[3].Value))
                {
                    string attributeName = attribute.Groups[1].Value.ToLowerInvariant();
                    // An attribute without a value takes its own name as the value, e.g.
                    // disabled="disabled".
                    string value = attribute.Groups[2].Success ? attribute.Groups[2].Value : attribute.Groups[3].Success ? attribute.Groups[3].Value
                        : attribute.Groups[4].Success ? attribute.Groups[4].Value : attributeName;
                    try
                    {
                        // Attribute names that are not valid NCNames are skipped silently; a
                        // repeated name keeps the last value.
                        element.SetAttribute(XmlConvert.VerifyNCName(attributeName.Replace(':', '-')), System.Net.WebUtility.HtmlDecode(value));
                    }
                    catch (XmlException)
                    {
                    }
                }
                open[open.Count - 1].AppendChild(element);
                if ("script" == name || "style" == name)
                {
                    // Content runs raw, without entity decoding, up to the first "</script" or
                    // "</style" in any case, or to the end of the text. These elements are never
                    // pushed on open, so their end tag is then ignored as stray.
                    int end = html.IndexOf("</" + name, position, StringComparison.OrdinalIgnoreCase);
                    end = 0 > end ? html.Length : end;
                    element.AppendChild(document.CreateTextNode(html.Substring(position, end - position)));
                    position = end;
                }
                else if (0 == token.Groups[4].Length && 0 > Array.IndexOf(HtmlVoidElements, name))
                {
                    open.Add(element);
                }
            }
            // This picks up text after the last tag.
            AddText(html.Length);
            return document;
        }
    }
}
