/*
 * Holds helper types nested in SyntheticNodeTest: a matcher that compiles a child host pattern
 * into a regex and tests child URLs against it, a token/id pair, a node address/id record, and a
 * protobuf list wrapper. For the matcher, the constructor parses the pattern once and sets flags
 * for scheme, port, segment count, capturing group and query. Prepare then scans the request
 * headers, noting macros and taking out block and delay entries. IsMatch uses both sets of flags
 * to rebuild just enough of a child URL to test against the regex. NodeToNodeInfo serializes
 * through BSON and through string-keyed or byte-keyed JSON dictionaries, can randomize itself, and
 * renders HTML monitor rows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Runners;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Node;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.Node;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public partial class SyntheticNodeTest : BaseVersionedData, ICloneable, IComparable<SyntheticNodeTest>, IDataValidator, IEquatable<SyntheticNodeTest>, IInstantTestDefinition
    {
        private partial class RegexRequestHeaders : IComparable<RegexRequestHeaders>
        {
            /// <summary>
            /// Matches a backslash followed by a question mark in the pattern text, meaning the
            /// pattern spells out an escaped query-string separator.
            /// </summary>
            private static readonly Regex RegexPatternHasQueryString = new Regex(@"\\\?", RegexOptions.Compiled);
            /// <summary>
            /// Matches a host segment such as "host:8080": characters other than a colon, then a
            /// colon and digits.
            /// </summary>
            private static readonly Regex RegexPatternHostHasPort = new Regex(@"^[^:]+:\d+", RegexOptions.Compiled);
            /// <summary>
            /// Matches macros like "${hostrequestpath}" or "${ HostRequestUrl }" in header values,
            /// since whitespace is allowed and case is ignored.
            /// </summary>
            private static readonly Regex RegexPatternHostRequestMacro = new Regex(@"\${\s*hostrequest(authority|host|path|pathandquery|query|url)\s*}", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            private static readonly Regex RegexPatternGroup = new Regex(@"\(([^\)]+)\)", RegexOptions.Compiled);
            private static readonly Regex RegexPatternStartsWithHttpOrHttps = new Regex(@"^(\^?https?[\.:]\\?/\\?/)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            /// <summary>
            /// Bounds applied through Validate to the delay header value once it parses as an
            /// integer.
            /// </summary>
            private static readonly ConfigParameterIntegerLimits RequestDelayMSecLimits = new ConfigParameterIntegerLimits(0, 0, 30000);

            public RegexRequestHeaders(String childHostPattern, IList<FeederAssociatedRequestHeaderFlyweight> listRequestHeaders)
            {
                // The untrimmed pattern is kept for CompareTo, while the local copy below gets its
                // scheme and trailing slashes removed.
                _childHostPattern = childHostPattern;
                // The list is stored as given, not copied, so Prepare's removals change the
                // caller's list.
                _listRequestHeaders = listRequestHeaders;

                if (!String.IsNullOrEmpty(childHostPattern))
                {
                    Match regexMatch = RegexPatternStartsWithHttpOrHttps.Match(childHostPattern);
                    String regexScheme = null;
                    if (regexMatch.Success)
                    {
                        _hasScheme = true;
                        regexScheme = regexMatch.Groups[1].ToString();
                        childHostPattern = childHostPattern.Substring(regexScheme.Length);
                    }

                    // Trailing slashes are dropped so that "host:8080/api/" and "host:8080/api"
                    // split into the same segments.
                    while (0 < childHostPattern.Length && childHostPattern[childHostPattern.Length - 1].Equals('/'))
                    {
                        childHostPattern = childHostPattern.Substring(0, childHostPattern.Length - 1);
                    }

                    // A pattern that is only a scheme still gets a regex, because the scheme alone
                    // is enough for IsMatch to work with.
                    if (_hasScheme || 0 < childHostPattern.Length)
                    {
                        try
                        {
                            String expression = String.Format(CultureInfo.InvariantCulture, "{0}{1}", _hasScheme ? regexScheme : String.Empty, childHostPattern);
                            _regexChildHostPattern = StringUtility.OptimizeRegularExpression(expression);
                            // Splitting "host:8080/api" gives ["host:8080", "api"], so
                            // _countSegments is 2; IsMatch later takes that many segments from the
                            // child URL.
                            var segments = childHostPattern.Split('/');
                            _countSegments = segments.Length;

                            if (0 < _countSegments)
                            {
                                // Only the first segment holds the host, so only that segment is
                                // checked for a port.
                                _hasPort = RegexPatternHostHasPort.Match(segments[0]).Success;
                                if (_countSegments > 1)
                                {
                                    // Only the first path segment is searched for a parenthesized
                                    // group.
                                    var s = segments[1];
                                    regexMatch = RegexPatternGroup.Match(s);
                                    if (regexMatch.Success)
                                    {
                                        s = regexMatch.Groups[1].ToString();
                                        // A group such as "(\d+)" sets the flag, but "(?:a|b)"
                                        // does not, because it starts with "?:". When the flag is
                                        // set, IsMatch compares the whole URL and returns the last
                                        // group's text.
                                        _hasNestedGroup = (s.IndexOf("?:", StringComparison.Ordinal) != 0);
                                    }
                                }
                            }
                            // The query check runs on the full expression, including the scheme.
                            _hasQueryString = RegexPatternHasQueryString.Match(expression).Success;
                        }
                        catch (Exception ) { }
                    }
                }
            }

            /// <summary>
            /// Orders patterns with more segments first, then longer patterns first, then by
            /// case-insensitive text; e.g. "a.com/x/y" (3 segments) sorts before "a.com/x" (2). A
            /// null pattern counts as empty.
            /// </summary>
            public Int32 CompareTo(RegexRequestHeaders other)
            {
                int compare = other._countSegments.CompareTo(_countSegments);
                if (compare == 0)
                {
                    String thisPattern = _childHostPattern ?? String.Empty;
                    String otherPattern = other._childHostPattern ?? String.Empty;
                    compare = otherPattern.Length.CompareTo(thisPattern.Length);
                    if (compare == 0)
                    {
                        compare = String.Compare(thisPattern, otherPattern, StringComparison.OrdinalIgnoreCase);
                    }
                }
                return compare;
            }

            public void Prepare()
            {
                // Only this flag is reset here; _hasRequestBlock and _requestDelayMSec keep values
                // from an earlier call. The flag is set when any HostRequestMacro header matches.
                _hasHostRequestMacros = false;
                Int32 count = _listRequestHeaders.Count;
                FeederAssociatedRequestHeaderFlyweight header;
              
                // Removing an entry moves the next one into slot i, so i-- and --count keep the
                // loop on that entry; for [Block, Delay, Macro] both removals happen at index 0
                // and Macro is still visited. Header types not listed below stay in the list.
                for (Int32 i = 0; i < count; i++)
                {
                    header = _listRequestHeaders[i];

                    switch ((AvailableRequestHeaderType)header.RequestHeaderTypeId)
                    {
                        case AvailableRequestHeaderType.HostRequestMacro:
                            // The |= collects over all headers, so one matching macro header is
                            // enough and later headers cannot clear it.
                            _hasHostRequestMacros |= RegexPatternHostRequestMacro.Match(header.RequestValue).Success;
                            break;

                        case AvailableRequestHeaderType.RequestBlock:
                            _hasRequestBlock = true;
                            _listRequestHeaders.RemoveAt(i--);
                            --count;
                            break;

                        case AvailableRequestHeaderType.RequestDelayMSec:
                            // When the value does not parse, TryParse still writes 0 to the field
                            // through the out parameter, so the delay becomes 0; either way the
                            // header is removed below.
                            if (int.TryParse(header.RequestValue, out _requestDelayMSec))
                            {
                                _requestDelayMSec = RequestDelayMSecLimits.Validate(_requestDelayMSec);
                            }
                            _listRequestHeaders.RemoveAt(i--);
                            --count;
                            break;
                    }
                }
            }

            /// <summary>
            /// Convenience overload for callers that only want the yes/no result.
            /// </summary>
            public Boolean IsMatch(String childUrl)
            {
                String matchingHostSegments = null;
                return IsMatch(childUrl, ref matchingHostSegments);
            }

            /// <summary>
            /// matchingHostSegments is written only on a successful, non-block match, so otherwise
            /// it keeps the caller's earlier value.
            /// </summary>
            public Boolean IsMatch(String childUrl, ref String matchingHostSegments)
            {
                Boolean isMatch = false;
                if (_regexChildHostPattern != null)
                {
                    String url;
                    Match regexMatch;
                    // In block mode the regex is tested against the full child URL; otherwise only
                    // its host is used.
                    String childHost = _hasRequestBlock ? childUrl : UrlUtility.GetHostFromUrl(childUrl);
                    Boolean hostPatternOnly = IsHostPatternOnly;

                    // Compare against only host segments
                    if (hostPatternOnly || _hasRequestBlock)
                    {
                        regexMatch = _regexChildHostPattern.Match(childHost);
                        if (regexMatch.Success)
                        {
                            isMatch = true;
                            // A block match reports success but leaves matchingHostSegments
                            // unchanged.
                            if (!_hasRequestBlock)
                            {
                                matchingHostSegments = childHost;
                            }
                        }
                    }

                    // Compare against more than just host (req to req; endpoint to endpoint)
                    else if (!hostPatternOnly)
                    {
                        StringBuilder urlBuilder = new StringBuilder();

                        // Macros, a capturing group or a query string can refer to any part of the
                        // URL, so any of them forces comparison against the whole path and query.
                        Boolean compareEntireUrl = _hasHostRequestMacros || _hasNestedGroup || _hasQueryString;
                        // Segment-by-segment comparison is used only when the pattern had a path,
                        // meaning more than one segment.
                        Boolean compareByPath = !compareEntireUrl && 1 < _countSegments;
                        String[] segments = compareByPath ? UrlUtility.GetSegmentsFromUrl(childUrl) : null;
                        var segmentCount = (segments != null) ? segments.Length : 0;

                        // The scheme is added back only when the pattern starts with one, so a
                        // pattern without a scheme is tested against a URL without one.
                        if (_hasScheme)
                        {
                            urlBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}://", UrlUtility.GetSchemeFromUrl(childUrl));
                        }

                        urlBuilder.Append(childHost);
                        // The port is appended only when the pattern's host segment names one;
                        // otherwise the host alone is compared.
                        if (_hasPort)
                        {
                            urlBuilder.AppendFormat(CultureInfo.InvariantCulture, ":{0}", UrlUtility.GetPortFromUrl(childUrl));
                        }

                        if (compareEntireUrl)
                        {
                            urlBuilder.Append(UrlUtility.GetPathAndQueryFromUrl(childUrl));
                        }
                        else if (compareByPath && segmentCount >= _countSegments)
                        {
                            // Takes the same number of child segments as the pattern has (segments
                            // 1 to _countSegments - 1) and trims trailing slashes, as the
                            // constructor did for the pattern. If the child URL has fewer
                            // segments, only scheme, host and port go into the tested string.
                            urlBuilder.Append("/");
                            for (int i = 1; i < _countSegments; i++)
                            {
                                urlBuilder.Append(segments[i]);
                            }
                            while (0 < urlBuilder.Length && urlBuilder[urlBuilder.Length - 1].Equals('/'))
                            {
                                urlBuilder.Remove(urlBuilder.Length - 1, 1);
                            }
                        }

                        url = urlBuilder.ToString();
                        regexMatch = _regexChildHostPattern.Match(url);
                        if (regexMatch.Success)
                        {
                            isMatch = true;
                            // Without a capturing group the rebuilt URL is reported; with one, the
                            // text of the last group is reported instead.
                            if (!_hasNestedGroup)
                            {
                                matchingHostSegments = url;
                            }
                            else
                            {
                                matchingHostSegments = regexMatch.Groups[regexMatch.Groups.Count - 1].ToString();
                            }
                        }
                    }
                }
                return isMatch;
            }
        }

        /// <summary>
        /// Token/id pair serialized by data-contract serialization through its two DataMember
        /// properties.
        /// </summary>
        [DataContract]
        public class InsightPair
        {
            private int _id;
            private string _token;

            [DataMember]
            public int Id { get { return _id; } set { _id = value; } }
            [DataMember]
            public string Token { get { return _token; } set { _token = value; } }

            public InsightPair(string token, int id)
            {
                _id = id;
                _token = token;
            }
        }

        /// <summary>
        /// Node address and id record that can be serialized in three forms, compared, cloned,
        /// randomized and shown on the monitor pages.
        /// </summary>
        [CPDataContract(33)]
        public class NodeToNodeInfo : IBinaryReaderWriter, ICloneable, IEquatable<NodeToNodeInfo>, IJsonReaderWriterByteDictionary, IJsonReaderWriterDictionary, IMonitorContentPivoted, IRandomize
        {
            public const string ClassName = "NodeToNodeInfo";

            /// <summary>
            /// Randomize passes these to RandomizeUtility together with the caller's parameter
            /// dictionary; the key constants below identify them.
            /// </summary>
            private static readonly RandomizeParameter RandomizeAddress = new EnglishStringRandomizeParameter(RandomizeAddressKey, 8, 24);
            private static readonly RandomizeParameter RandomizeNodeId = new RandomizeParameter(RandomizeNodeIdKey, 1, 1000);
            public const string RandomizeAddressKey = "NodeToNodeInfo.Address";
            public const string RandomizeNodeIdKey = "NodeToNodeInfo.NodeId";

            /// <summary>
            /// Byte keys are shared by the CPMember attributes and the byte-keyed dictionary Read
            /// and Write, so changing one breaks reading stored data.
            /// </summary>
            private const byte ByteKeyAddress = 1;
            private const byte ByteKeyNodeId = 2;

            /// <summary>
            /// Single-letter keys used only by the string-keyed dictionary Read and Write.
            /// </summary>
            private const string JsonKeyAddress = "A";
            private const string JsonKeyNodeId = "N";

            [CPMember(ByteKeyAddress, Max = 255)]
            public String Address { get; set; }

            [CPMember(ByteKeyNodeId, Min = 1)]
            public Int32 NodeId { get; set; }

            public Int32 DictionaryCapacity => 3;


            public NodeToNodeInfo()
            {
            }

            /// <summary>
            /// The Int16 id widens to the Int32 property without loss.
            /// </summary>
            public NodeToNodeInfo(Int16 nodeId, String address)
            {
                Address = address;
                NodeId = nodeId;
            }

            /// <summary>
            /// Copies both properties; Clone relies on this constructor.
            /// </summary>
            public NodeToNodeInfo(NodeToNodeInfo copyFrom)
            {
                Address = copyFrom.Address;
                NodeId = copyFrom.NodeId;
            }

            public Object Clone()
            {
                return new NodeToNodeInfo(this);
            }

            /// <summary>
            /// Two instances are equal when NodeId matches and Address matches by ordinal string
            /// comparison; two null addresses also count as equal.
            /// </summary>
            public Boolean Equals(NodeToNodeInfo other)
            {
                Boolean isEquivalent = NodeId.Equals(other.NodeId) && String.Equals(Address, other.Address);
                return isEquivalent;
            }

            public void Read(BinaryReader r)
            {
                // The binary form is BSON read by JsonObject, with this object passed as the
                // dictionary reader.
                JsonObject.ReadBson((IJsonReaderDictionary)this, r, true);
            }

            public void Read(IDictionary<string, JsonObject> r)
            {
                var read = new JsonDeserializer(r);
                Address = read.GetString(JsonKeyAddress);
                // The string-keyed and byte-keyed readers fill the same two properties and differ
                // only in their key type.
                NodeId = read.GetInt(JsonKeyNodeId);
            }

            public void Read(IDictionary<byte, JsonObject> r)
            {
                var read = new JsonByteDeserializer(r);
                Address = read.GetString(ByteKeyAddress);
                NodeId = read.GetInt(ByteKeyNodeId);
            }

            public void Write(BinaryWriter w)
            {
                // Writes BSON through JsonObject with this object as the dictionary writer,
                // matching Read(BinaryReader).
                JsonObject.WriteBson((IJsonWriterDictionary)this, w, true, 4);
            }

            public void Write(IDictionary<string, JsonObject> w)
            {
                var write = new JsonSerializationBuilder(w);
                write.AddEntry(JsonKeyAddress, Address);
                write.AddEntry(JsonKeyNodeId, NodeId);
            }

            public void Write(IDictionary<byte, JsonObject> w)
            {
                var write = new JsonSerializationByteBuilder(w);
                write.AddEntry(ByteKeyAddress, Address);
                write.AddEntry(ByteKeyNodeId, NodeId);
            }

            public void Randomize(IDictionary<string, RandomizeParameter> parameters)
            {
                Address = RandomizeUtility.RandomString(parameters, RandomizeAddress);
                NodeId = RandomizeUtility.RandomInt(parameters, RandomizeNodeId);
            }

            /// <summary>
            /// Produces one table row for the pivoted view; GetMonitorHeaderPivoted opens the table
            /// and header row that these rows follow.
            /// </summary>
            public string GetMonitorContentPivoted(MonitorFormat format)
            {
                var body = new HtmlWriter();
                body.Tr()
                        .Td(Address)
                        .Td(NodeId, "right")
                        .Td()
                        ;
                return body.ToString();
            }

            public string GetMonitorContent(MonitorFormat format)
            {
                var body = new HtmlWriter();
                // The node id is rendered as a monitor anchor tied to
                // FeederSyntheticLocationJob.Instance rather than as plain text.
                body.TableKeyValueRecord("Address", Address)
                    .TableKeyValueRecord("Node-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, NodeId));
                return body.ToString();
            }

            public string GetMonitorHeaderPivoted(MonitorFormat format)
            {
                var header = new HtmlWriter();
                header.Table()
                    .Tr()
                        .Th("Address")
                        .Th("Node-ID")
                        .TrEnd()
                        ;
                return header.ToString();
            }

            public string GetMonitorHeader(MonitorFormat format)
            {
                // Header and footer come from the shared monitor helper, so the key/value view
                // uses the common layout.
                return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
            }

            public string GetMonitorFooter(MonitorFormat format)
            {
                return MonitorQuerySingleton.GetMonitorFooter(format);
            }
        }


        /// <summary>
        /// Protobuf wrapper that carries a list of tests as field 1.
        /// </summary>
        [ProtoContract]
        public class ListSyntheticNodeTest
        {
            [ProtoMember(1)]
            public IList<SyntheticNodeTest> Items
            {
                get;
                set;
            }
        }
    }
}
