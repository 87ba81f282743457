/*
 * Nested helper types of SyntheticNodeTest: a regex-based matcher that pairs a child host or URL
 * pattern with request headers, a serializable node address and id record, a token and id pair,
 * and a list wrapper for protobuf persistence. A RegexRequestHeaders is built from a pattern and a
 * header list, then Prepare pulls block and delay control headers out of that list, and IsMatch
 * tests child URLs against the pattern. CompareTo orders instances so that patterns with more path
 * segments come first. NodeToNodeInfo moves the same two values through binary, BSON and two JSON
 * dictionary forms, plus randomization and monitor HTML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared;
using MivoRia.Common.Shared.SafeRegex;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
using Regex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	#region RegexRequestHeaders class

	/// <summary>
	/// Helper class providing precompiled performant
	/// regex pattern matching, also initialing ordering.
	/// </summary>
	public partial class SyntheticNodeTest
	{
		private partial class RegexRequestHeaders : IComparable<RegexRequestHeaders>
		{
			private const string RegexSourceFileName = "/home/builduser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Common/BackEndDataObjects/SyntheticNode/SyntheticNodeTest.cs";

			/// <summary>
			/// Matches a literal backslash followed by a question mark, an escaped query-string
			/// separator in the user pattern; when found, IsMatch tests the URL's path and query,
			/// not its segments.
			/// </summary>
			private static readonly Regex RegexPatternHasQueryString = new Regex(@"\\\?", RegexOptions.Compiled, RegexSourceFileName, "RegexPatternHasQueryString", 65);
			/// <summary>
			/// True for a first segment with an explicit port, e.g. "host:8080" but not "host";
			/// IsMatch then appends the URL's port to the test string.
			/// </summary>
			private static readonly Regex RegexPatternHostHasPort = new Regex(@"^[^:]+:\d+", RegexOptions.Compiled, RegexSourceFileName, "RegexPatternHostHasPort", 66);
			/// <summary>
			/// Detects ${hostrequest...} macros in custom header values, case-insensitive and
			/// allowing spaces inside the braces, e.g. "${ HostRequestPath }".
			/// </summary>
			private static readonly Regex RegexPatternHostRequestMacro = new Regex(@"\${\s*hostrequest(authority|host|path|pathandquery|query|url)\s*}", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexSourceFileName, "RegexPatternHostRequestMacro", 67);
			/// <summary>
			/// Captures the text inside the first parenthesized group of the second pattern
			/// segment.
			/// </summary>
			private static readonly Regex RegexPatternGroup = new Regex(@"\(([^\)]+)\)", RegexOptions.Compiled, RegexSourceFileName, "RegexPatternGroup", 68);
			private static readonly Regex RegexPatternStartsWithHttpOrHttps = new Regex(@"^(\^?https?[\.:]\\?/\\?/)", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexSourceFileName, "RegexPatternStartsWithHttpOrHttps", 69);

			private static readonly ConfigParameterIntegerLimits RequestDelayMSecLimits = new ConfigParameterIntegerLimits(0, 0, 30000);

			public RegexRequestHeaders(string childHostPattern, IList<FeederAssociatedRequestHeaderFlyweight> listRequestHeaders)
			{
				_childHostPattern = childHostPattern;
				_listRequestHeaders = listRequestHeaders;
				// A null or empty pattern leaves the regex null and _countSegments 0, so IsMatch
				// returns false and CompareTo sorts it after every pattern with segments.
				var endsWithNonHost = string.IsNullOrEmpty(childHostPattern);
				if (!endsWithNonHost)
				{
					Match matchScheme = RegexPatternStartsWithHttpOrHttps.Match(childHostPattern);
					string schemePrefix = null;
					if (matchScheme.Success)
					{
						_hasScheme = true;
						schemePrefix = matchScheme.Groups[1].ToString();
						childHostPattern = childHostPattern.Substring(schemePrefix.Length);
					}
					// Trailing slashes are stripped so "a/b/" and "a/b" give the same segment
					// count; the length check stops the loop on an empty string.
					while (0 < childHostPattern.Length && childHostPattern[childHostPattern.Length - 1].Equals('/'))
					{
						childHostPattern = childHostPattern.Substring(0, childHostPattern.Length - 1);
					}
					if (_hasScheme || 0 < childHostPattern.Length)
					{
						// Exceptions here are swallowed; if building the regex throws,
						// _regexChildHostPattern stays null and IsMatch returns false for every
						// URL.
						try
						{
							var scheme = string.Format(CultureInfo.InvariantCulture, "{0}{1}", _hasScheme ? schemePrefix : string.Empty, childHostPattern);
							// Pattern dynamically constructed from persisted user input from .Net application, optimization scheme chosen is not exposed to a griefing optimization process. 
							_regexChildHostPattern = StringUtility.OptimizeRegularExpression(scheme, RegexOptions.None, true);
							// Segments are counted on the scheme-less pattern, so segment 0 is the
							// host, possibly with a port.
							var segments = childHostPattern.Split('/');
							_countSegments = segments.Length;
							if (0 < _countSegments)
							{
								_hasPort = RegexPatternHostHasPort.Match(segments[0]).Success;
								if (_countSegments > 1)
								{
									string patternSegment = segments[1];
									matchScheme = RegexPatternGroup.Match(patternSegment);
									if (matchScheme.Success)
									{
										patternSegment = matchScheme.Groups[1].ToString();
										// IndexOf returns -1 when "?:" is absent, so "(\d+)" sets
										// the flag and only a group starting with "?:", such as
										// "(?:a|b)", clears it.
										_hasNestedGroup = 0 != patternSegment.IndexOf("?:", StringComparison.Ordinal);
									}
								}
							}
							_hasQueryString = RegexPatternHasQueryString.Match(scheme).Success;
						}
						catch (Exception)
							// Prevent griefing crash due to badly formed regex pattern 
						{
						}
					}
				}
			}

			/// <summary>
			/// Orders by more segments first, then longer raw pattern first, then case-insensitive
			/// ordinal text. Example: "a.com/x/y" precedes "a.com/x", which precedes "a.com".
			/// </summary>
			public int CompareTo(RegexRequestHeaders other)
			{
				var comparison = other._countSegments.CompareTo(_countSegments);
				if (comparison == 0)
				{
					// Null patterns compare as empty strings.
					var stringTargetHostPattern = _childHostPattern ?? string.Empty;
					var stringOtherHostPattern = other._childHostPattern ?? string.Empty;
					comparison = stringOtherHostPattern.Length.CompareTo(stringTargetHostPattern.Length);
					if (comparison == 0)
					{
						comparison = string.Compare(stringTargetHostPattern, stringOtherHostPattern, StringComparison.OrdinalIgnoreCase);
					}
				}
				return comparison;
			}

			/// <summary>
			/// Must run before IsMatch, whose request-block and macro branches read the flags set
			/// here. Removals change the list given to the constructor, because only its reference
			/// was stored.
			/// </summary>
			public void Prepare()
			{
				// Only the macro flag is reset; _hasRequestBlock and _requestDelayMSec keep values
				// from an earlier call.
				_hasHostRequestMacros = false;
				var count = _listRequestHeaders.Count;
				FeederAssociatedRequestHeaderFlyweight requestHeader;
				for (var i = 0; i < count; i++)
				{
					requestHeader = _listRequestHeaders[i];
					switch ((AvailableRequestHeaderType)requestHeader.RequestHeaderTypeId)
					{
						case AvailableRequestHeaderType.CustomHeader:
							_hasHostRequestMacros |= RegexPatternHostRequestMacro.Match(requestHeader.RequestValue).Success;
							break;
						case AvailableRequestHeaderType.RequestBlock:
							_hasRequestBlock = true;
							// Decrementing i and count makes the element shifted into slot i be
							// visited next. Example: [Block, Custom] removes index 0, i becomes
							// -1, the loop steps to 0 and checks Custom.
							_listRequestHeaders.RemoveAt(i--);
							count--;
							break;
						case AvailableRequestHeaderType.RequestDelay:
							// On failure TryParse writes 0 into the field, so non-numeric text
							// sets the delay to 0; only parsed values go through the limits.
							if (int.TryParse(requestHeader.RequestValue, out _requestDelayMSec))
							{
								_requestDelayMSec = RequestDelayMSecLimits.Validate(_requestDelayMSec);
							}
							_listRequestHeaders.RemoveAt(i--);
							count--;
							break;
					}
				}
			}

			/// <summary>
			/// Returns true if the child Target or Host pattern matches 
			/// the child URL, not accounting for any input child segments, 
			/// nor user segments and query superstructures
			/// </summary>
			/// <param name="childUrl"></param>
			/// <returns></returns>
			public bool IsMatch(string childUrl)
			{
				// Discards the matched text.
				string matchingHostSegments = null;
				return IsMatch(childUrl, ref matchingHostSegments);
			}

			/// <summary>
			/// <see cref="IsMatch(string)"/>
			/// </summary>
			/// <param name="childUrl"></param>
			/// <param name="matchingHostSegments"></param>
			/// <returns></returns>
			public bool IsMatch(string childUrl, ref string matchingHostSegments)
			{
				var result = false;
				// ReSharper disable ConditionIsAlwaysTrueOrFalse
				if (null != _regexChildHostPattern)
				// ReSharper restore ConditionIsAlwaysTrueOrFalse
				{
					// With a request block the regex is tested against the whole URL, not just its
					// host.
					var childHost = _hasRequestBlock ? childUrl : UrlUtility.GetHostFromUrl(childUrl);
					var hostPattern = IsHostPatternOnly;
					if (hostPattern || _hasRequestBlock)
					{
						// domain checks only, or a workaround blacklist of URLs containing invalid character(s)
						var match = _regexChildHostPattern.Match(childHost);
						if (match.Success)
						{
							result = true;
							if (!_hasRequestBlock)
							{
								// A request-block match leaves matchingHostSegments unchanged.
								matchingHostSegments = childHost;
							}
						}
					}
					else if (!hostPattern)
					{
						// match against super structures & segment-based regexen 
						var childTest = new StringBuilder();
						// Macros, a capturing group or an escaped query all need the full path and
						// query, so segment trimming is skipped.
						var useFullUrlWithQuery = _hasHostRequestMacros || _hasNestedGroup || _hasQueryString;
						// Segment matching applies only when the pattern has path segments beyond
						// the host.
						var useSegments = !useFullUrlWithQuery && 1 < _countSegments;
						var childSegments = useSegments ? UrlUtility.GetSegmentsFromUrl(childUrl) : null;
						var countChildPatternSegments = null != childSegments ? childSegments.Length : 0;

						// Scheme and port are added only when the pattern itself had them, so the
						// test string has the same shape as the pattern.
						if (_hasScheme)
						{
							childTest.AppendFormat(CultureInfo.InvariantCulture, "{0}://", UrlUtility.GetSchemeFromUrl(childUrl));
						}

						childTest.Append(childHost);

						if (_hasPort)
						{
							childTest.AppendFormat(CultureInfo.InvariantCulture, ":{0}", UrlUtility.GetPortFromUrl(childUrl));
						}

						if (useFullUrlWithQuery)
						{
							var pathAndQuery = UrlUtility.GetPathAndQueryFromUrl(childUrl);
							childTest.Append(pathAndQuery);
						}
						else if (useSegments && countChildPatternSegments >= _countSegments)
						{
							// Reached only when the URL has at least as many segments as the
							// pattern; otherwise only scheme, host and port are tested, so a
							// pattern with a path fails.
							childTest.Append("/"); // Always prefix host with a slash to prepare for add'l segments
							// Copies only child segments 1 to _countSegments - 1, so deeper URL
							// segments are ignored; a 3-segment pattern checks two segments after
							// the host.
							for (var i = 1; i < _countSegments; i++)
							{
								childTest.Append(childSegments[i]);
							}
							// Trailing slashes are trimmed, as they were from the pattern in the
							// constructor.
							while (0 < childTest.Length && childTest[childTest.Length - 1].Equals('/'))
							{
								childTest.Remove(childTest.Length - 1, 1);
							}
						}

						var childTestString = childTest.ToString();
						var match = _regexChildHostPattern.Match(childTestString);
						if (match.Success)
						{
							result = true;
							// Without a capturing group the whole test string is returned; with
							// one, the value of the last entry in Groups.
							if (!_hasNestedGroup)
							{
								// The entire host section
								matchingHostSegments = childTestString;
							}
							else
							{
								// The first group of the pattern refers to the 
								// portion of the match we are expected to use
								matchingHostSegments = match.Groups[match.Groups.Count - 1].ToString();
							}
						}
					}
					// else host pattern only fails
				}
				return result;
			}
		}

		#endregion
	}

	public partial class SyntheticNodeTest : BaseVersionedData, IInstantTestDefinition
	{
		/// <summary>
		/// Token and id pair exposed through data-contract members; its only constructor takes both
		/// values.
		/// </summary>
		[DataContract]
		public class InsightPair
		{
			private int _id;
			private string _token;

			[DataMember]
			public int Id
			{
				get { return _id; }
				set { _id = value; }
			}

			[DataMember]
			public string Token
			{
				get { return _token; }
				set { _token = value; }
			}

			public InsightPair(string token, int id)
			{
				_id = id;
				_token = token;
			}

		}

		#region NodeToNodeInfo subclass

		/// <summary>
		/// Node address and id record serialized by byte keys 1 and 2 in binary and byte
		/// dictionaries, and by keys "A" and "N" in string-keyed JSON.
		/// </summary>
		[CPDataContract(33)]
		public class NodeToNodeInfo : IBinaryReaderWriter, ICloneable, IEquatable<NodeToNodeInfo>, IJsonReaderWriterByteDictionary, IJsonReaderWriterDictionary, IMonitorContentPivoted, IMonitorContent, IMonitorFooter, IMonitorHeaderPivoted, IMonitorHeader, IRandomize
		{
			// To allow for entity property assignment, use property object puts in this class 
			// to handle nulls and type translation, rather than assignments to public member fields.
			public const string ClassName = "NodeToNodeInfo";
			public const string RandomizeAddressKey = "NodeToNodeInfo.Address";
			public const string RandomizeNodeIdKey = "NodeToNodeInfo.NodeId";
			/// <summary>
			/// Descriptors that Randomize passes with the parameter dictionary to draw the address
			/// and node id.
			/// </summary>
			private static readonly RandomizeParameter RandomizeAddress = new EnglishStringRandomizeParameter(RandomizeAddressKey, 8, 24);
			private static readonly RandomizeParameter RandomizeNodeId = new RandomizeParameter(RandomizeNodeIdKey, 1, 1000);
			private const byte ByteKeyAddress = 1;
			private const byte ByteKeyNodeId = 2;

			private const string JsonKeyAddress = "A";
			private const string JsonKeyNodeId = "N";
			/// <summary>
			/// Microsoft does not yet recognize IPv6 textual representations of to the DNS standard RFC 1035, 
			/// which limits the textual representation to at most 255 text characters.  
			/// </summary>
			[CPMember(ByteKeyAddress, Max = 255)]
			public string Address { get; set; }

			[CPMember(ByteKeyNodeId, Min = 1)]
			public int NodeId { get; set; }

			#region IBinaryWriter Constructors

			public NodeToNodeInfo()
			{
			}

			/// <summary>
			/// Takes a short, widened into the int NodeId.
			/// </summary>
			public NodeToNodeInfo(short nodeId, string address)
			{
				Address = address;
				NodeId = nodeId;
			}

			public NodeToNodeInfo(NodeToNodeInfo copyFrom)
			{
				Address = copyFrom.Address;
				NodeId = copyFrom.NodeId;
			}
			#endregion IBinaryWriter Constructors

			#region ICloneable

			public object Clone()
			{
				return new NodeToNodeInfo(this);
			}

			#endregion ICloneable

			#region IEquatable

			/// <summary>
			/// Address uses ordinal string equality, and two null addresses count as equal.
			/// </summary>
			public bool Equals(NodeToNodeInfo other)
			{
				// Stop on first mismatch, not syntactically minimal
				var result = NodeId.Equals(other.NodeId) && string.Equals(Address, other.Address);
				return result;
			}

			#endregion IEquatable

			#region IBinaryReaderWriter

			/// <summary>
			/// Constructs object from JSON-derived BSON stream
			/// </summary>
			/// <param name="r"></param>
			public void Read(BinaryReader r)
			{
				// Cast so JsonObject.ReadBson fills this object through its dictionary reader
				// members.
				JsonObject.ReadBson((IJsonReaderDictionary)this, r, true);
			}

			public void Read(IDictionary<string, JsonObject> r)
			{
				var jsonReader = new JsonDeserializer(r);
				// Missing keys give a null address and node id 0, which is below the CPMember
				// minimum of 1.
				Address = jsonReader.GetString(JsonKeyAddress, null);
				NodeId = jsonReader.GetInt(JsonKeyNodeId, 0);
			}

			public void Read(IDictionary<byte, JsonObject> r)
			{
				var jsonReader = new JsonByteDeserializer(r);
				Address = jsonReader.GetString(ByteKeyAddress, null);
				NodeId = jsonReader.GetInt(ByteKeyNodeId, 0);
			}

			public void Write(BinaryWriter w)
			{
				// Mirrors Read(BinaryReader) through the dictionary writer interface.
				JsonObject.WriteBson((IJsonWriterDictionary)this, w, true, 4);
			}

			public void Write(IDictionary<string, JsonObject> w)
			{
				var builder = new JsonSerializationBuilder(w);
				builder.AddEntry(JsonKeyAddress, Address);
				builder.AddEntry(JsonKeyNodeId, NodeId);
			}

			public void Write(IDictionary<byte, JsonObject> w)
			{
				var builder = new JsonSerializationByteBuilder(w);
				builder.AddEntry(ByteKeyAddress, Address);
				builder.AddEntry(ByteKeyNodeId, NodeId);
			}

			public int DictionaryCapacity { get { return 3; } }

			#endregion IBinaryReaderWriter

			#region IRandomize

			public void Randomize(IDictionary<string, RandomizeParameter> parameters)
			{
				// Values come from the dictionary extension methods with the static descriptors.
				Address = parameters.RandomString(RandomizeAddress);
				NodeId = parameters.RandomInt(RandomizeNodeId);
			}

			#endregion IRandomize

			#region IRdbmsMonitorDisplay Members

			/// <summary>
			/// One table row per instance: address, right-aligned node id, then an empty trailing
			/// cell; pairs with GetMonitorHeaderPivoted, which opens the table.
			/// </summary>
			public string GetMonitorContentPivoted(MonitorFormat format)
			{
				var html = new HtmlWriter();
				html
					.Tr()
					.Td(Address)
					.Td(NodeId, "right")
					.Td();
				return html.ToString();
			}

			public string GetMonitorContent(MonitorFormat format)
			{
				var html = new HtmlWriter();
				html.TableKeyValueRecord("Address", Address);
				// The node id is rendered as a monitor anchor tied to FeederSyntheticLocationJob.
				html.TableKeyValueRecord("Node-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, NodeId));
				return html.ToString();
			}

			public string GetMonitorHeaderPivoted(MonitorFormat format)
			{
				// Opens the table and header row that pivoted content rows are appended under.
				var html = new HtmlWriter();
				html
					.Table()
					.Tr()
					.Th("Address")
					.Th("Node-ID")
					.TrEnd();
				return html.ToString();
			}

			public string GetMonitorHeader(MonitorFormat format)
			{
				return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
			}

			public string GetMonitorFooter(MonitorFormat format)
			{
				return MonitorQuerySingleton.GetMonitorFooter(format);
			}

			#endregion
		}

		#endregion NodeToNodeInfo
		#region ListSyntheticNodeTest Class
		/// <summary>
		/// ProtoBuf-persistable List
		/// </summary>
		[ProtoContract]
		public class ListSyntheticNodeTest
		{
			/// <summary>
			/// Items is protobuf field 1.
			/// </summary>
			[ProtoMember(1)]
			public IList<SyntheticNodeTest> Items { get; set; }
		}
		#endregion ListSyntheticNodeTest Class
	}
}
