/*
 * Runs JSONPath-style queries over JsonObject trees. A query string is trimmed and parsed into a
 * chain of JsonPathQuerySegment objects, linked through Child. Each segment selects a key, a
 * wildcard, a slice, an index list or a logic filter, and hands its matches on to its child. There
 * are two ways to evaluate: Query builds lists of matches, while QueryUsingDelegate calls a
 * callback for each final match, and a callback that returns true stops the walk. A trailing
 * function such as length() or max() is folded into the segment before it and applied to the
 * collected results. JsonPathMultiIndexEnumerator turns a segment's index selection into positions
 * for a given array length.
 */
using MivoRia.Common.Core.Utility;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.IO;

namespace MivoRia.Common.Data
{
	/// <summary>
	/// Holds one parsed query and runs it against JSON objects. Passing a non-empty query to a read
	/// method replaces the stored query first, so one instance can be reused for several queries.
	/// </summary>
	public class JsonPath : ICloneable
	{
        /// <summary>
        /// Wild card character representing all keys. Can be used as a key in path to select all keys.
        /// </summary>
        public const string QueryAllValues = "*";
        /// <summary>
        /// Returns the current element if the dictionary (e.g. $* selects the entire Json object).
        /// </summary>
        public const string QueryEntireJsonObject = "$*";
        
        /// <summary>
        /// The trimmed query text, or null when the query was null.
        /// </summary>
        private string _query;
        /// <summary>
        /// The exception thrown by the last parse, or null if that parse succeeded.
        /// </summary>
        private Exception _exceptionQuery;
        /// <summary>
        /// The first segment of the parsed chain. It is null when the query was empty or failed to
        /// parse, and in that case every read method returns null or false.
        /// </summary>
        private JsonPathQuerySegment _rootSegment;

        public Exception ExceptionQuery => _exceptionQuery;
        public JsonPathQuerySegment RootSegment => _rootSegment;

        /// <summary>
        /// Setting the query parses it at once through SetQuery, without full deep scan.
        /// </summary>
        public string Query { get { return _query; } set { SetQuery(value); } }
        
        public JsonPath() { }
        public JsonPath(string query) { Query = query; }
        /// <summary>
        /// The segment chain is rebuilt through the segment copy constructor, so each instance gets
        /// its own segments and its own per-query state fields.
        /// </summary>
        public JsonPath(JsonPath other)
        {
	        _query = other._query;
	        _exceptionQuery = other._exceptionQuery;
	        _rootSegment = other._rootSegment != null ? new JsonPathQuerySegment(other._rootSegment) : null;
        }
        /// <summary>
        /// Returns null for a null or empty query and for a query that failed to parse, so callers
        /// get either a usable path or null; the parse exception is not returned.
        /// </summary>
        public static JsonPath Create(string query)
        {
	        if (string.IsNullOrEmpty(query)) return null;
	        var jp = new JsonPath(query);
	        return jp._rootSegment != null ? jp : null;
        }
        
        public object Clone() => new JsonPath(this);
        
        /// <summary>
        /// Does not use a delegate, therefore must copy all json objects to the returned list.
        /// </summary>
        public IList<JsonObject> ReadAllNoDelegate(JsonObject json, string query = null)
        {
	        // A null or unknown input gives null, not an empty list. The list comes from the
	        // segment's own list-building path rather than from a callback.
	        if (json?.IsNullOrUnknown ?? true) return null;
			// This call passes no full-deep-scan flag, so a query set here always uses the default
			// of false.
			if (!string.IsNullOrEmpty(query)) SetQuery(query);
	        if (_rootSegment == null) return null;
	        List<JsonObject> ret = null;
	        _rootSegment.Query(json, ref ret);
	        return ret;
        }
        /// <summary>
        /// Does not use a delegate, therefore must copy all json objects to the returned list.
        /// </summary>
        public JsonObject ReadSingleNoDelegate(JsonObject json, string query = null)
        {
	        var list = ReadAllNoDelegate(json, query);
	        // Takes the first match of the full list; the whole list is still built.
	        return (list != null && 0 < list.Count) ? list[0] : null;
        }
        /// <summary>
        /// Collects every match through a callback that never asks to stop, so the whole tree is
        /// walked. Returns null when nothing matched.
        /// </summary>
        public IList<JsonObject> Read(JsonObject json, string query = null, bool enableFullDeepScan = false)
        {
	        List<JsonObject> ret = null;
	        Func<JsonObject, bool> del = j =>
	        {
				if (ret == null) ret = new List<JsonObject>();
		        ret.Add(j);
		        return false;	// false = continue processing
	        };
	        ReadUsingDelegate(json, del, query, enableFullDeepScan);
	        // The function is applied only when there is at least one match. For example,
	        // "$.prices.max()" folds Max into the prices segment, and the collected numbers become
	        // a single JsonObject that holds the maximum.
	        if ((_rootSegment?.HasFunction ?? false) && (ret?.Count ?? 0) > 0) _rootSegment.HandleFunction(ref ret);
	        return ret;
        }
        /// <summary>
        /// The callback returns true on the first match, which stops traversal at once. A trailing
        /// function is not applied here.
        /// </summary>
        public JsonObject ReadSingle(JsonObject json, string query = null, bool enableFullDeepScan = false)
        {
	        JsonObject ret = null;
	        Func<JsonObject, bool> del = j => { ret = j; return true; };	// true = stop processing the query and return
	        ReadUsingDelegate(json, del, query, enableFullDeepScan);
	        return ret;
        }
		/// <summary>
		/// Returns true only when onElement asked to stop. It returns false both when nothing
		/// matched and when every match was visited.
		/// </summary>
		public bool ReadUsingDelegate(JsonObject json, Func<JsonObject, bool> onElement, string query = null, bool enableFullDeepScan = false)
        {
	        if (json?.IsNullOrUnknown ?? true) return false;
			if (!string.IsNullOrEmpty(query)) SetQuery(query, enableFullDeepScan);
	        if (_rootSegment == null) return false;
            return _rootSegment.QueryUsingDelegate(json, json, onElement);
        }

		/// <summary>
		/// Parse errors are caught and stored in _exceptionQuery instead of being thrown, so
		/// callers must check RootSegment or ExceptionQuery to detect a bad query.
		/// </summary>
		private void SetQuery(string query, bool enableFullDeepScan = false)
        {
	        try
            {
				_exceptionQuery = null;
                _query = query?.Trim();
				// The query is parsed as a root, so only here may a leading "$" and the
				// whole-object token "$*" be recognised.
				if (!string.IsNullOrEmpty(_query)) _rootSegment = JsonPathQuerySegment.ParseQuery(_query, true, enableFullDeepScan);
				else _rootSegment = null;
			}
			catch (Exception e)
            {
				_exceptionQuery = e;
				_rootSegment = null;
			}
        }

		/// <summary>
		/// One step of a parsed query: a key or wildcard, an optional bracket selection, an
		/// optional deep flag, and a link to the next step. During evaluation it writes the top and
		/// current nodes into fields, so one segment instance holds per-call state.
		/// </summary>
		public class JsonPathQuerySegment
        {
	        /// <summary>
	        /// Aggregate applied to the final matches. None means the matches are returned
	        /// unchanged.
	        /// </summary>
	        public enum JsonPathFunction
	        {
		        None,
		        Avg,
		        Length,
		        Max,
		        Min,
		        Stddev
	        }
	        
	        /// <summary>
	        /// Accepts bracket contents that start with a digit, or with ':' or '-' and then a
	        /// digit, such as "3", "-1", ":2" or "1,2". Anything else gives no index selection.
	        /// </summary>
	        private static readonly Regex RegexArrayDigits = new Regex(@"^\s*([:-]?\d.*)$", RegexOptions.Compiled );
	        /// <summary>
	        /// Matches "@" followed by one character and a key that starts with a letter; group 1
	        /// is the key looked up in the current node.
	        /// </summary>
	        private static readonly Regex RegexCurrentNodeKey = new Regex(@"\@.([a-z]\S*)$", RegexOptions.Compiled | RegexOptions.IgnoreCase );
	        /// <summary>
	        /// Recognises a final segment such as "length()" or "MAX ( )" in any case. Group 1
	        /// names the function.
	        /// </summary>
	        private static readonly Regex RegexFunctions = new Regex(@"^(min|max|avg|stddev|length)\s*\(\s*\)\s*$", RegexOptions.Compiled | RegexOptions.IgnoreCase );
	        /// <summary>
	        /// Matches a filter operand that starts with "$" and one more character; the whole text
	        /// is parsed again as a root query against the top node.
	        /// </summary>
	        private static readonly Regex RegexTopNodeKey = new Regex(@"^(\$.\S.*)$", RegexOptions.Compiled | RegexOptions.IgnoreCase );
            
	        /// <summary>
	        /// Set by "[*]"; selects every element of a matched array.
	        /// </summary>
	        private bool _allArrayIndices;
	        private bool _hasArrayIndexRange;
	        /// <summary>
	        /// Set by a double dot, as in "$..key"; the key is then searched for at every depth,
	        /// not only in the current object.
	        /// </summary>
	        private bool _isDeep;
            private bool _isDictionaryKeyAny;
            private bool _isEntireJsonObject;
            /// <summary>
            /// True only for "?(...)" filters, where the expression is evaluated per element. A
            /// plain "(...)" expression leaves it false and is evaluated once as an index.
            /// </summary>
            private bool _isLogicFilter;
            
            /// <summary>
            /// Slice bounds are stored inclusive. Negative values count back from the array length
            /// and are resolved only when an array is at hand.
            /// </summary>
            private int _arrayIndexStart;
            private int _arrayIndexEnd;
            private int _arrayIndexStep;
            /// <summary>
            /// Explicit index list from "[a,b,c]", holding only non-negative values.
            /// </summary>
            private int[] _arrayIndices;
            
	        /// <summary>
	        /// Function taken from a trailing "name()" segment. It is also copied onto each
	        /// ancestor as the chain is built, so the root reports it.
	        /// </summary>
	        private JsonPathFunction _function;
	        
	        private JsonPathQuerySegment _child;
	        private JsonPathQuerySegment _parent;
            
            private LogicNode _logicNode;
	        private JsonPathKey _dictionaryKey;
	        private JsonPathMultiKey _dictionaryMultipleKeys;

	        /// <summary>
	        /// Cache of parsed filter operands, keyed by the operand text that the logic node
	        /// passes in.
	        /// </summary>
	        private Dictionary<string, JsonPathLogicNodeParameter> _dictionaryLogicNodeParameters;

            /// <summary>
            /// Node being tested by a filter, so that "@.key" operands resolve against it.
            /// </summary>
            private JsonObject _currentNode;
            /// <summary>
            /// Document root of the current query, used by "$." operands inside filters.
            /// </summary>
            private JsonObject _topNode;

            public bool HasArrayIndexRange => _hasArrayIndexRange;
            public bool HasFunction => JsonPathFunction.None != _function;
            public bool IsDeep => _isDeep;
            public bool IsDictionaryKeyAny => _isDictionaryKeyAny;
            public bool IsEntireJsonObject => _isEntireJsonObject;
            /// <summary>
            /// True for an explicit slice or index list, and also for the "*" wildcard.
            /// </summary>
            public bool IsIndexSelection => !(!_hasArrayIndexRange && null == _arrayIndices) || _isDictionaryKeyAny;
            /// <summary>
            /// True for a single key that is not "$*", for a multi-key, or for "*".
            /// </summary>
            public bool IsKeySelection => !((null == _dictionaryKey || _isEntireJsonObject) && null == _dictionaryMultipleKeys) || _isDictionaryKeyAny;
            public bool IsLogicFilter => _isLogicFilter;
            
            public int ArrayIndexStart => _arrayIndexStart;
            public int ArrayIndexEnd => _arrayIndexEnd;
            public int ArrayIndexStepSize => _arrayIndexStep;
            public int[] ArrayIndices => _arrayIndices;
            /// <summary>
            /// Gives a value only when the selection is exactly one position. For example, "[3]" is
            /// stored as the range 3..3 with step 1 and yields 3, while "[1:4]" yields null.
            /// </summary>
            public int? ArrayIndex
            {
	            get
	            {
		            if (1 == _arrayIndices?.Length) return _arrayIndices[0];
		            if (_hasArrayIndexRange && 1 == _arrayIndexStep && _arrayIndexStart == _arrayIndexEnd) return _arrayIndexStart;
		            return null;
	            }
            }

            public JsonPathFunction PathFunction => _function;
            public JsonPathQuerySegment Child { get { return _child; } private set { _child = value; } }
            public JsonPathKey DictionaryKey => _dictionaryKey;
            public JsonPathMultiKey DictionaryMultipleKeys => _dictionaryMultipleKeys;
            /// <summary>
            /// Follows Child links down to the last segment of the chain.
            /// </summary>
            public JsonPathQuerySegment FinalSegment => _child == null ? this : _child.FinalSegment;

            /// <summary>
            /// Index set when the segment is tagged as a metric (MetricIndex) or as a dimension (DimensionIndex).
            /// </summary>
            public int? MetricIndex { get; private set; }
            public int? DimensionIndex { get; private set; }

            protected internal JsonPathQuerySegment() { }
	        /// <summary>
	        /// Copies the child chain recursively. The index array, logic node and key objects are
	        /// assigned by reference, so the copy shares them with the source.
	        /// </summary>
	        internal JsonPathQuerySegment(JsonPathQuerySegment other)
	        {
		        _allArrayIndices = other._allArrayIndices;
		        _hasArrayIndexRange = other._hasArrayIndexRange;
		        _isDeep = other._isDeep;
		        _isDictionaryKeyAny = other._isDictionaryKeyAny;
		        _isEntireJsonObject = other._isEntireJsonObject;
		        _isLogicFilter = other._isLogicFilter;
		        _arrayIndexStart = other._arrayIndexStart;
		        _arrayIndexEnd = other._arrayIndexEnd;
		        _arrayIndexStep = other._arrayIndexStep;
		        _arrayIndices = other._arrayIndices;
		        _function = other._function;
		        _parent = other._parent;
		        _logicNode = other._logicNode;
		        _dictionaryKey = other._dictionaryKey;
		        _dictionaryMultipleKeys = other._dictionaryMultipleKeys;
		        if (other._child != null) _child = new JsonPathQuerySegment(other._child);
	        }

            /// <summary>
            /// Parses one segment from the start of the query and then parses the rest recursively
            /// through ParseNextSegment. isRoot decides whether a leading "$" is expected. Returns
            /// null for blank input, or when nothing but whitespace follows the dot prefix.
            /// </summary>
            internal static JsonPathQuerySegment ParseQuery(string query, bool isRoot, bool enableFullDeepScan = false)
            {
                query = query?.Trim();
                if (string.IsNullOrEmpty(query)) return null;
                
                // $.key[*]
                // $['key'][*]
                // key[*]
                // ['key']['key1'][*]
		        var querySegment = new JsonPathQuerySegment();
		        var len = query.Length;
		        // Dotted form. For example, "$.store.book": i starts at 2, the next dot is at 7,
		        // so the key is "store" and ".book" is parsed next as a child.
		        if (isRoot && query.StartsWith("$.") || !isRoot && query.StartsWith("."))
		        {
			        // Skip the "$." or "." prefix, then any whitespace after it.
			        var i = isRoot ? 2 : 1; // length of root symbol and dot
			        while (i < len && char.IsWhiteSpace(query[i])) i++;
					if (i >= len) return null;
			        var c = query[i];
			        // A second dot marks a deep segment, so "$..price" searches for price at any
			        // depth.
			        if ('.' == c)
			        {
				        querySegment._isDeep = true;
				        i++;
			        }
			        var iCurrent = i;
			        var iBracket = query.IndexOf('[', i);
			        var iDot = query.IndexOf('.', i); // this, or [ - must be the first terminator
			        // iDot is either at least i or -1, so "i > iDot" means that no dot follows. A
			        // bracket counts only when it comes after at least one key character and
			        // before any dot.
			        var hasBracket = (i < iBracket) && (i > iDot || iBracket < iDot);
			        var hasDot = !hasBracket && i < iDot;
			        var iEnd = hasBracket ? iBracket : hasDot ? iDot : len - 1; 
			        if (hasBracket)
			        {
				        // The key is the text before the bracket, as in "items" for "items[0:2]".
				        // The bracket contents become this segment's conditions.
				        querySegment.SetDictionaryKey(query.Substring(iCurrent, iEnd - iCurrent));
				        i = iBracket + 1; // the char following [ 
				        if (StringUtility.FindEndOfString(query, '[', ']', ref i, out iEnd))
				        {
					        var queryConditions = query.Substring(iBracket + 1, iEnd - (iBracket + 1)).Trim();
					        if (!string.IsNullOrEmpty(queryConditions))
					        {
						        querySegment.ParseQueryConditions(queryConditions);
							}
						}
			        }
			        else
			        {
				        // With no bracket, the key runs up to the next dot, or to the end of the
				        // query when there is none.
				        querySegment.SetDictionaryKey(hasDot ? query.Substring(i, iDot - i) : query.Substring(i));
				        // When no dot was found, iDot is -1, and ParseNextSegment ignores a
				        // non-positive index, which ends the chain.
				        i = iDot;
					}
			        ParseNextSegment(query, querySegment, i, enableFullDeepScan);
			        // Unless full deep scan is enabled, a final "..*" is treated like ".*",
			        // returning only the direct values instead of every nested value.
			        if (!enableFullDeepScan && null == querySegment._child && querySegment._isDeep && querySegment._isDictionaryKeyAny)
				        querySegment._isDeep = false;
		        }
		        else if (isRoot && query.StartsWith("$[") || !isRoot && query.StartsWith("["))
		        {
			        // Bracket-first form such as "$[0]" or "['a']". The segment has no key, only
			        // conditions.
			        var i = isRoot ? 1 : 0;	// only length of root symbol - the first bracket is the start of the conditions
			        var iBracket = i + 1;
			        if (StringUtility.FindEndOfString(query, '[', ']', ref iBracket, out var iEnd))
			        {
				        var queryConditions = query.Substring(i + 1, iEnd - (i + 1)).Trim();
				        if (!string.IsNullOrEmpty(queryConditions))
				        {
					        querySegment.ParseQueryConditions(queryConditions);
				        }
				        // Parsing continues from the position FindEndOfString left in iBracket.
				        ParseNextSegment(query, querySegment, iBracket, enableFullDeepScan);
			        }
		        }
		        else
		        {
			        // Neither dotted nor bracketed, so the whole text is one key. At the root,
			        // "$*" selects the entire object and "*" selects all values.
			        querySegment.SetDictionaryKey(query, isRoot);
		        }

		        return querySegment;
            }
            /// <summary>
            /// Parses the rest of the query starting at index and attaches it as the child. A final
            /// function segment is absorbed into this segment instead.
            /// </summary>
            private static void ParseNextSegment(string query, JsonPathQuerySegment querySegment, int index, bool enableFullDeepScan)
            {
				// A non-positive index means the previous step found no further separator, and an
				// index at or past the end means nothing is left to parse.
				if (index <= 0 || index >= query.Length) return;

		        var subSegment = ParseQuery(query.Substring(index), false, enableFullDeepScan);
		        if (null == subSegment) return;
		        // Only a last segment whose key looks like "min()" can be a function. For example,
		        // "$.items.length()" gives an items segment with Length and no child.
		        var matchFunction = (null == subSegment._child && null != subSegment._dictionaryKey) ? RegexFunctions.Match(subSegment._dictionaryKey.Value) : null;
		        if (matchFunction?.Success ?? false)
		        {
			        querySegment._function = GetJsonPathFunction(matchFunction.Groups[1].ToString());
		        }
		        else
		        {
			        querySegment._child = subSegment;
			        // Copies the child's function upward so that the root segment reports
			        // HasFunction for the whole chain.
			        querySegment._function = subSegment._function;
			        subSegment._parent = querySegment;
		        }
            }
            /// <summary>
            /// Converts a scalar JsonObject to a CLR value for logic expressions. Arrays,
            /// dictionaries and null give null.
            /// </summary>
            private static object GetJsonObjectValue(JsonObject json)
            {
	            object val = null;
	            if (null != json)
	            {
		            if (json.IsInteger) val = json.IntegerObject;
		            else if (json.IsString) val = json.StringObject;
		            else if (json.IsFloat) val = json.FloatObject;
		            else if (json.IsBoolean) val = json.BooleanObject;
	            }
	            return val;
            }

            private static JsonPathFunction GetJsonPathFunction(string name)
            {
	            switch (name.ToLowerInvariant())
	            {
		            case "avg": return JsonPathFunction.Avg;
		            case "length": return JsonPathFunction.Length;
		            case "max": return JsonPathFunction.Max;
		            case "min": return JsonPathFunction.Min;
		            case "stddev": return JsonPathFunction.Stddev;
	            }
	            return JsonPathFunction.None;
            }
            /// <summary>
            /// Keeps only integer and float entries and skips the rest. Returns null when none are
            /// numeric, which lets HandleFunction skip the aggregate.
            /// </summary>
            private static double[] GetJsonObjectArrayOfDoubles(IList<JsonObject> list)
            {
				var count = list.Count;
				var listDouble = new List<double>(count);
				for (var i = 0; i < count; i++)
                {
					var val = list[i];
					if (val.IsInteger) listDouble.Add(val.IntegerObject);
					else if (val.IsFloat) listDouble.Add(val.FloatObject);
				}
				return 0 < listDouble.Count ? listDouble.ToArray() : null;
            }
			/// <summary>
			/// Moves the partial matches into the running total and clears the partial reference.
			/// An empty or null partial list leaves the total untouched.
			/// </summary>
			private static void AggregateMatches(ref List<JsonObject> listPartial, ref List<JsonObject> listTotal)
            {
				var countPartial = listPartial?.Count ?? 0;
				if (0 < countPartial)
                {
					if (null == listTotal) listTotal = new List<JsonObject>(countPartial);
					listTotal.AddRange(listPartial);
					listPartial = null;
                }
			}
			/// <summary>
			/// The enumerator resolves this segment's index selection against an array of the given
			/// length.
			/// </summary>
			public JsonPathMultiIndexEnumerator GetIndexEnumerator(int length) => new JsonPathMultiIndexEnumerator(this, length);

			/// <summary>
			/// Tags an object as a metric. Used for JsonPathQuery processing.
			/// </summary>
			/// <param name="index">Index of the selected element.</param>
			/// <param name="isDimension">Select an element as the metric (false) or the dimension (true).</param>
			public void SetMetricAndDimensionIndex(int index, bool isDimension)
            {
                if (isDimension)
                {
                    MetricIndex = null;
                    DimensionIndex = index;
                }
                else
                {
                    MetricIndex = index;
                    DimensionIndex = null;
                }
				// The tag is pushed down the whole chain, so every later segment carries the same
				// index.
				_child?.SetMetricAndDimensionIndex(index, isDimension);
            }

			/// <summary>
			/// Separates the query into two segments if the current query has a key and ([selection]|[*]).
			/// Allows all objects within the key (must be an array) to be selected before applying indices.
			/// </summary>
			public void SeparateKeyAndArray()
            {
				var querySegment = this;
				// Only a segment that has both a key and an array selection is split. For example,
				// "items[0:2]" becomes a key segment "items" whose new child holds only [0:2].
				if (IsKeySelection && (HasArrayIndexRange || null != _arrayIndices || _allArrayIndices))
                {
					// push the array selection into a child node
					var child = new JsonPathQuerySegment(this);
					// The clone's deep-copied child is replaced by the original child, so the
					// chain continues from the old successor rather than from a duplicate.
					child._child = _child;
					_child = child;
					_hasArrayIndexRange = false;
					_arrayIndices = null;
					_allArrayIndices = false;
					child._dictionaryKey = null;
					child._dictionaryMultipleKeys = null;
					child._isDictionaryKeyAny = false;
					querySegment = child;
                }
				// Continues with the segment after the one just handled, so the new child is not
				// split a second time.
				if (null != querySegment._child) querySegment._child.SeparateKeyAndArray();
			}
			
            ////////////////////////////////////
            // no-delegate query
            ////////////////////////////////////
            internal bool Query(JsonObject top, ref List<JsonObject> listMatch)
            {
	            // segment query returns list of matches for the current node
	            var ret = QueryInternal(top, top, ref listMatch);
	            // The function is applied only when at least one match was found.
	            if (ret && JsonPathFunction.None != _function) ret = HandleFunction(ref listMatch);
	            return ret;
            }
            /// <summary>
            /// Builds in listMatch the matches of this segment, and of its children, for one node.
            /// It returns whether any were found. The dictionary branch appends to a list passed
            /// in; the array branch replaces it.
            /// </summary>
            private bool QueryInternal(JsonObject current, JsonObject top, ref List<JsonObject> listMatch)
            {
                if (null == current) return false;

                JsonObject valueDeep = null;
                IDictionary<string, JsonObject> dictionary = current.DictionaryObject;
                
                // Stored so that "$." filter operands and child segments can see the document
                // root.
                _topNode = top;
                
                if (null != dictionary)
                {
	                /*
	                 * select a dictionary or array of dictionaries element and find all matches e.g.
	                 * key.['a', 'b', 'c'] or key.[2] or key[*]
	                 */
                    if (_isDictionaryKeyAny)
                    {
	                    // select all key value items, e.g. [*][*]
	                    if (null == listMatch) listMatch = new List<JsonObject>(dictionary.Count);
	                    // Wildcard on a dictionary: every value is a match, in the dictionary's
	                    // enumeration order.
	                    listMatch.AddRange(dictionary.Values);
                    }
                    else if (_isEntireJsonObject)
                    {
	                    if (null == listMatch) listMatch = new List<JsonObject>(1);
	                    listMatch.Add(current);
                    }
                    else if (_dictionaryKey != null && dictionary.TryGetValue(_dictionaryKey.Value, out valueDeep))
                    {
	                    // a single specific key,e.g. key
	                    if (null == listMatch) listMatch = new List<JsonObject>();
	                    // valueDeep keeps the found value, and a deep segment uses it later to
	                    // decide whether to search deeper.
	                    listMatch.Add(valueDeep);
                    }
                    else if (_isDeep)
                    {
                        // A deep key absent at this level: search each value, running this same
                        // segment again.
                        return QueryDeepByDictionary(dictionary, ref listMatch);
                    }
                }
                else if (current.IsArray)
                {
                    // On arrays, a deep segment recurses into every element. Otherwise a wildcard
                    // expands the elements, while a plain key keeps the array itself as the single
                    // match for a later bracket selection.
                    if (_isDeep) return QueryDeepByArray(current.ArrayObject, ref listMatch);
	                
	                if (_isDictionaryKeyAny)
		                listMatch = new List<JsonObject>(current.ArrayObject);	// shallow copy of array
	                else listMatch = new List<JsonObject>(1) { current };
                }

                if (null != listMatch)
                {
					// Bracket selections apply only to matches that are arrays; other matches are
					// dropped and not passed through.
					var indices = (null != _arrayIndices || _hasArrayIndexRange || _allArrayIndices);
					var isLogicFilter = (null != _logicNode);
		            if (indices || isLogicFilter)
		            {
			            var len = listMatch.Count;
						var list = new List<JsonObject>(len);
						for (var i = 0; i < len; i++)
						{
							_currentNode = listMatch[i];
							// _currentNode is set before this check, so a "(...)" index expression
							// sees the array itself as its current node.
							if (!_currentNode.IsArray) continue;
							if (indices) QueryArray(_currentNode, ref list);
							else QueryLogicNode(_currentNode, ref list);
						}
						listMatch = (list.Count > 0) ? list : null;
		            }
		            else if (null != _child && 1 == listMatch.Count && listMatch[0].IsArray)
		            {
			            // allow the child to be executed on each element of the single array match
			            var jsonList = listMatch[0].ArrayObject;
			            // A single array match with a child is expanded into its elements, so
			            // "items.name" reads name from each element of items.
			            var count = jsonList.Count;
			            if (0 < count)
			            {
				            listMatch = new List<JsonObject>(count);
				            listMatch.AddRange(jsonList);
			            }
		            }
		            
                    if (null != _child && null != listMatch)
                    {
	                    var len = listMatch.Count;
						var list = new List<JsonObject>(len);
                        List<JsonObject> listMatchDeep = null;
                        for (var i = 0; i < len; i++)
                        {
                            // Each match is run through the child with the same top node.
                            // listMatchDeep is reused across matches and cleared after its
                            // contents are copied.
                            if (_child.QueryInternal(listMatch[i], _topNode, ref listMatchDeep))
                            {
                                if ((listMatchDeep?.Count ?? 0) > 0)
                                {
                                    list.AddRange(listMatchDeep);
                                    listMatchDeep.Clear();
								}
                            }
                        }
                        listMatch = (list?.Count ?? 0) > 0 ? list : null;
                    }

                    // A deep segment whose key or wildcard matched here, but whose selection or
                    // child then yielded nothing, continues searching in this dictionary's values.
                    if (null == listMatch && (_isDictionaryKeyAny || null != valueDeep) && _isDeep)
                        return QueryDeepByDictionary(dictionary, ref listMatch);
                }
                
                return null != listMatch; // any matches
            }
            /// <summary>
            /// Appends the elements of one array chosen by this segment's bracket selection.
            /// Precedence is "*", then slice, then index list.
            /// </summary>
            private void QueryArray(JsonObject json, ref List<JsonObject> listMatch)
            {
                var list = json.ArrayObject;
                var count = list.Count;
                if (_allArrayIndices)
                {
					listMatch.AddRange(list);
				}
                else if (_hasArrayIndexRange)
                {
	                // Negative bounds count back from the end. For example, with 5 elements,
	                // "[-1]" is stored as -1..-1 and resolves to 4..4, the last element.
	                var startIndex = _arrayIndexStart < 0 ? Math.Max(0, count + _arrayIndexStart) : _arrayIndexStart;
	                var endIndex = _arrayIndexEnd < 0 ? Math.Max(0, count + _arrayIndexEnd) : _arrayIndexEnd;
					// Indices past either end stop the loop instead of throwing.
					if (0 < _arrayIndexStep)
					{
						// ascending order with a positive increment
						for (var i = startIndex; i >= 0 && i < count && i <= endIndex; i += _arrayIndexStep)
						{
							listMatch.Add(list[i]);
                        }
					}
					else
					{
						// descending order = startIndex is > endIndex
						for (var i = startIndex; i >= 0 && i < count && i >= endIndex; i += _arrayIndexStep)
						{
							listMatch.Add(list[i]);
						}
					}
                }
                else if (null != _arrayIndices)
				{
					for (int l = _arrayIndices.Length, i = 0; i < l; i++)
					{
						var index = _arrayIndices[i];
						// Out-of-range indices are skipped silently.
						if (0 <= index && index < count) listMatch.Add(list[index]);
					}
				}
            }
            /// <summary>
            /// Applies a "?(...)" filter to each element, or evaluates a "(...)" expression once
            /// and uses its result as an index.
            /// </summary>
            private void QueryLogicNode(JsonObject json, ref List<JsonObject> listMatch)
            {
                var list = json.ArrayObject;
                var count = list.Count;

                if (_isLogicFilter)
                {
	                // true/false
					for (var i = 0; i < count; i++)
					{
						_currentNode = list[i];
						// Rebinds operand lookup before each evaluation, so "@.key" resolves
						// against the element now in _currentNode.
						_logicNode.ApplyDelegateData(AssociateLogicNodeObject);
						var ret = _logicNode.GetValue();
						// Any non-null result that is not a bool counts as a match; a bool result
						// counts only when it is true.
						if (null != ret && (!(ret is bool) || (bool)ret))
						{
							if (null == listMatch) listMatch = new List<JsonObject>();
							listMatch.Add(_currentNode);
							}
                    }
                }
                else
                {
	                // numeric index
	                _logicNode.ApplyDelegateData(AssociateLogicNodeObject);
	                // The result is turned into text and parsed as an int. Results that are not
	                // integers, or that fall out of range, select nothing.
	                var ret = _logicNode.GetValue();
					if (null != ret && int.TryParse(ret.ToString(), out var i) && 0 <= i && i < count)
					{
						if (null == listMatch) listMatch = new List<JsonObject>();
						listMatch.Add(list[i]);
					}
                }
            }
            /// <summary>
            /// Runs this same segment on every value. Because the segment is still deep, each level
            /// recurses again until the key is found or the leaves are reached.
            /// </summary>
            private bool QueryDeepByDictionary(IDictionary<string, JsonObject> dictionary, ref List<JsonObject> listMatchTotal)
            {
	            foreach (var val in dictionary.Values) QueryDeep(val, ref listMatchTotal);
	            return null != listMatchTotal && 0 < listMatchTotal.Count;
            }
            private bool QueryDeepByArray(IList<JsonObject> list, ref List<JsonObject> listMatchTotal)
            {
	            var count = list.Count;
	            for (var i = 0; i < count; i++) QueryDeep(list[i], ref listMatchTotal);
				return null != listMatchTotal && 0 < listMatchTotal.Count;
            }
            /// <summary>
            /// Searches one child with a fresh list, then merges any matches into the total.
            /// </summary>
            private void QueryDeep(JsonObject json, ref List<JsonObject> listMatchTotal)
            {
	            List<JsonObject> listMatch = null;
	            if (QueryInternal(json, _topNode, ref listMatch)) AggregateMatches(ref listMatch, ref listMatchTotal);
            }
            /// <summary>
            /// Variable resolver given to the logic node. It caches a parsed parameter per operand
            /// text, then reads the value from the current node for "@.key" or from the top node
            /// for "$." queries. Other operands give null.
            /// </summary>
            private object AssociateLogicNodeObject(string key)
            {
				object value = null;
				var k = key;
				if (null != k)
				{
					JsonPathLogicNodeParameter param;
					if (null == _dictionaryLogicNodeParameters)
					{
						param = null;
						_dictionaryLogicNodeParameters = new Dictionary<string, JsonPathLogicNodeParameter>();
					}
					else
					{
						_dictionaryLogicNodeParameters.TryGetValue(k, out param);
                    }
				
					if (null == param)
					{
						// For example, "@.price" gives the key "price", which is read from the
						// element being filtered.
						var match = RegexCurrentNodeKey.Match(k);
						if (match.Success)
						{
							param = new JsonPathLogicNodeParameter(match.Groups[1].ToString(), false);
						}
						else
						{
							match = RegexTopNodeKey.Match(k);
							// The whole operand, including "$.", is kept and parsed later as a
							// root query. Any other text becomes a parameter that always yields
							// null.
							if (match.Success) param = new JsonPathLogicNodeParameter(match.Groups[1].ToString(), true);
							else param = new JsonPathLogicNodeParameter();
						}
						_dictionaryLogicNodeParameters[k] = param;
					}
				
					// Values are read anew on each call, because _currentNode changes from one
					// element to the next.
					value = param.GetJsonObjectData(param.IsTopNode ? _topNode : _currentNode);
				}
				return value;
            }

            /// <summary>
            /// Replaces the list with a single-element list holding the function result. It returns
            /// false, and leaves the list unchanged, when no result could be produced.
            /// </summary>
            internal bool HandleFunction(ref List<JsonObject> list)
            {
	            bool ret;
	            var jvalue = new List<JsonObject>(1);
	            if (JsonPathFunction.Length == _function)
	            {
		            // length() on a single array match counts the array's elements. Otherwise it
		            // counts the matches, so three matched values give 3.
		            if (1 == list.Count && list[0].IsArray) jvalue.Add(new JsonObject((long)list[0].ArrayObject.Count));
		            else jvalue.Add(new JsonObject((long)list.Count));
	            }
	            else
	            {
	            	// Numeric aggregates ignore non-numeric matches. If no match is numeric, no
	            	// value is added.
	            	var dvalue = GetJsonObjectArrayOfDoubles(list);
					if (null != dvalue)
					{
						switch (_function)
						{
							case JsonPathFunction.Avg:
								if (MathUtility.GetMinMaxAverage(dvalue, out _, out _, out var avgVal)) jvalue.Add(new JsonObject(avgVal));
								break;
							case JsonPathFunction.Max:
								if (MathUtility.GetMinMaxAverage(dvalue, out _, out var maxVal, out _)) jvalue.Add(new JsonObject(maxVal));
								break;
							case JsonPathFunction.Min:
								if (MathUtility.GetMinMaxAverage(dvalue, out var minVal, out _, out _)) jvalue.Add(new JsonObject(minVal));
								break;
							case JsonPathFunction.Stddev:
								jvalue.Add(new JsonObject(MathUtility.GetStandardDeviation(dvalue)));
								break;
						}
					}
				}

	            // ret is false when the function produced nothing, and the original matches are
	            // then kept.
	            ret = 0 < jvalue.Count;
	            if (ret) list = jvalue;
	            return ret;
            }

            ////////////////////////////////////
            // query using delegate
            ////////////////////////////////////
            internal bool QueryUsingDelegate(JsonObject current, JsonObject top, Func<JsonObject, bool> onElement, bool noDeepOverride = false)
            {
                // The return value means "the callback asked to stop", not "found a match". It
                // lets every loop above break early. noDeepOverride tests a node at this level
                // only, without starting another deep descent.
                if (null == current) return false;

                _topNode = top;
                
                // indices and logicNode decide how each selected element is treated in
                // QueryElementUsingDelegate.
                bool ret = false;
                var indices = (null != _arrayIndices || _hasArrayIndexRange || _allArrayIndices);
                var logicNode = (null != _logicNode);
                JsonObject json = null;
                IDictionary<string, JsonObject> dictionary = current.DictionaryObject;
                if (null == dictionary)
                {
	                // not a dictionary so it must be an array
	                IList<JsonObject> jsonList = current.ArrayObject;
	                var count = jsonList?.Count ?? 0;
	                // A deep segment first tests the array itself, then descends into its
	                // elements.
	                if (_isDeep && !noDeepOverride)
	                {
		                if (count > 0) ret = ProcessDeepJsonObject(current, onElement);
	                }
	                else if (_isDictionaryKeyAny)
                    {
                        // Wildcard over an array: the bracket selection or child is applied to
                        // each element in turn.
                        for (var i = 0; i < count; i++)
                        {
                            ret = QueryElementUsingDelegate(jsonList[i], onElement, indices, logicNode, true);
							if (ret) break;
                        }
                    }
                    else if (_isEntireJsonObject)
                    {
						ret = QueryElementUsingDelegate(current, onElement, indices, logicNode, true);
                    }
	                else if (null == _dictionaryKey)
	                {
		                // With no key, processObject is false, so the array yields elements only
		                // through a bracket selection or logic filter, never as itself.
		                ret = QueryElementUsingDelegate(current, onElement, indices, logicNode, false);
	                }
                    else if (!noDeepOverride)
                    {
	                    // Deep object traversal - child array
	                    for (var i = 0; i < count; i++)
	                    {
		                    // A key applied to an array is tried on each element, so "users.name"
		                    // works when users is an array of objects. This is skipped while
		                    // noDeepOverride is set.
		                    ret = QueryUsingDelegate(jsonList[i], top, onElement);
		                    if (ret) break;
	                    }
                    }
                }
                else if (_isDeep && !noDeepOverride)
                {
	                // Deep dictionary traversal
	                ret = ProcessDeepJsonObject(current, onElement);
                }
                else if (_isDictionaryKeyAny)
                {
                    // shallow dictionary, all elements, e.g key.*
                    foreach (var obj in dictionary.Values)
                    {
	                    ret = QueryElementUsingDelegate(obj, onElement, indices, logicNode, true);
						if (ret) break;
                    }
                }
                else if (_isEntireJsonObject)
                {
	                ret = QueryElementUsingDelegate(current, onElement, indices, logicNode, true);
                }
                else if (null != _dictionaryKey && dictionary.TryGetValue(_dictionaryKey.Value, out json))
                {
	                // shallow dictionary, specific element e.g. key.field
                    ret = QueryElementUsingDelegate(json, onElement, indices, logicNode, true);
                }

                return ret;
            }
            /// <summary>
            /// A bracket selection takes precedence over a logic filter. Plain processing is done
            /// only when the caller allows it.
            /// </summary>
            private bool QueryElementUsingDelegate(JsonObject current, Func<JsonObject, bool> onElement, bool hasArrayIndices, bool hasLogicNode, bool processObject)
            {
	            if (hasArrayIndices) return QueryArrayUsingDelegate(current, onElement);
	            if (hasLogicNode) return QueryLogicNodeUsingDelegate(current, onElement);
	            if (processObject) return ProcessJsonObject(current, onElement);
	            return false;
            }
			
            /// <summary>
            /// The callback form of QueryArray. It returns as soon as a processed element asks to
            /// stop.
            /// </summary>
            private bool QueryArrayUsingDelegate(JsonObject current, Func<JsonObject, bool> onElement)
            {
                var list = current.ArrayObject;
                var count = list?.Count ?? 0;
                if (0 == count) return false;
                
				bool ret = false;
                if (_allArrayIndices)
                {
                    for (var j = 0; j < count; j++)
                    {
                        ret = ProcessJsonObject(list[j], onElement);
                        if (ret) break;
                    }
                }
                else if (_hasArrayIndexRange)
                {
	                // Bounds are resolved exactly as in QueryArray, so both paths select the same
	                // elements.
	                var startIndex = _arrayIndexStart < 0 ? Math.Max(0, count + _arrayIndexStart) : _arrayIndexStart;
	                var endIndex = _arrayIndexEnd < 0 ? Math.Max(0, count + _arrayIndexEnd) : _arrayIndexEnd;
					if (0 < _arrayIndexStep)
					{
						// ascending order with a positive increment
						for (var i = startIndex; i >= 0 && i < count && i <= endIndex; i += _arrayIndexStep)
						{
							ret = ProcessJsonObject(list[i], onElement);
							if (ret) break;
                        }
					}
					else
					{
						// descending order = startIndex is > endIndex
						for (var i = startIndex; i >= 0 && i < count && i >= endIndex; i += _arrayIndexStep)
						{
							ret = ProcessJsonObject(list[i], onElement);
							if (ret) break;
						}
					}
                }
                else if (null != _arrayIndices)
				{
					for (int l = _arrayIndices.Length, i = 0; i < l; i++)
					{
						var index = _arrayIndices[i];
						if (0 <= index && index < count)
						{
							ret = ProcessJsonObject(list[index], onElement);
							if (ret) break;
						}
					}
				}
                return ret;
            }
            /// <summary>
            /// The callback form of QueryLogicNode. Filter results are treated the same way:
            /// non-null values that are not bools pass.
            /// </summary>
            private bool QueryLogicNodeUsingDelegate(JsonObject current, Func<JsonObject, bool> onElement)
            {
                var list = current.ArrayObject;
                var count = list?.Count ?? 0;
                if (0 == count) return false;

                var ret = false;
                if (_isLogicFilter)
                {
	                // true/false
					for (var i = 0; i < count; i++)
					{
						_currentNode = list[i];
						_logicNode.ApplyDelegateData(AssociateLogicNodeObject);
						var bRet = _logicNode.GetValue();
						if (null != bRet && (!(bRet is bool) || (bool)bRet))
						{
							ret = ProcessJsonObject(_currentNode, onElement);
							if (ret) break;
						}
					}
                }
                else
                {
					// numeric index
					_logicNode.ApplyDelegateData(AssociateLogicNodeObject);
					// As in QueryLogicNode, the current node here is whatever was last stored in
					// _currentNode.
					var eval = _logicNode.GetValue();
					if (null != eval && int.TryParse(eval.ToString(), out var i) && 0 <= i && i < count) ret = ProcessJsonObject(list[i], onElement);
                }
                return ret;
            }
            /// <summary>
            /// Descends into every dictionary value and stops at the first value whose processing
            /// asks to stop.
            /// </summary>
            private bool QueryDeepUsingDelegate(IDictionary<string, JsonObject> dictionary, Func<JsonObject, bool> onElement)
            {
				bool ret = false;		
				foreach (var obj in dictionary.Values)
				{
					ret = ProcessDeepJsonObject(obj, onElement);
					if (ret) break;
				}
				return ret;
            }
            private bool QueryDeepByArrayUsingDelegate(IList<JsonObject> list, Func<JsonObject, bool> onElement)
            {
	            var count = list.Count;
	            bool ret = false;
	            for (var i = 0; i < count; i++)
	            {
		            ret = ProcessDeepJsonObject(list[i], onElement);
		            if (ret) break;
	            }
	            return ret;
            }
            /// <summary>
            /// Tries the node at this level first, with deep descent suppressed, and only then
            /// searches its children, so matches nearer the root are reported before deeper ones.
            /// </summary>
            private bool ProcessDeepJsonObject(JsonObject json, Func<JsonObject, bool> onElement)
            {
	            // The true passed here keeps this call from going deep again on the same node,
	            // which would otherwise recurse without end.
	            var ret = QueryUsingDelegate(json, _topNode, onElement, true);
	            if (!ret)
	            {
		            if (json.IsDictionary) ret = QueryDeepUsingDelegate(json.DictionaryObject, onElement);
		            else if (json.IsArray) ret = QueryDeepByArrayUsingDelegate(json.ArrayObject, onElement);
	            }
				return ret;
            }
			/// <summary>
			/// Only the last segment calls the callback; any other segment passes the element to
			/// its child.
			/// </summary>
			private bool ProcessJsonObject(JsonObject json, Func<JsonObject, bool> onElement)
            {
				if (null == _child) return onElement(json);
				return _child.QueryUsingDelegate(json, _topNode, onElement);
            }
			
			/// <summary>
			/// The key object is always created, even for "*" or "$*", so DictionaryKey is non-null
			/// after any dotted or plain parse.
			/// </summary>
			private void SetDictionaryKey(string value, bool allowEntireJsonObjectToBeSet = false)
			{
				_isDictionaryKeyAny = string.Equals(value, QueryAllValues, StringComparison.OrdinalIgnoreCase);
                // "$*" is recognised only for a whole root query, and never together with the "*"
                // wildcard.
                if (allowEntireJsonObjectToBeSet) _isEntireJsonObject = !_isDictionaryKeyAny && string.Equals(value, QueryEntireJsonObject, StringComparison.OrdinalIgnoreCase);
                _dictionaryKey = new JsonPathKey(value);
			}
			/// <summary>
			/// Sorts the bracket contents into "*", a "?(...)" filter, a "(...)" index expression,
			/// or an array selection.
			/// </summary>
			private void ParseQueryConditions(string conditions)
            {
                var i = 0;
                if (conditions.Equals("*"))
                {
                    _allArrayIndices = true;
                }
                else if (conditions.StartsWith("?("))
                {
                    i = 2;
                    if (StringUtility.FindEndOfString(conditions, '(', ')', ref i, out var j))
                    {
                        // The expression inside the outer parentheses is parsed once here and
                        // evaluated later per element.
                        _logicNode = LogicNode.Parse(conditions.Substring(2, j - 2).Trim(), null, true);
                        _isLogicFilter = true;
                    }
                }
                else if (conditions.StartsWith("("))
                {
                    i = 1;
                    // The "(...)" form leaves _isLogicFilter false, so its value is used as a
                    // single index.
                    if (StringUtility.FindEndOfString(conditions, '(', ')', ref i, out var j))
                        _logicNode = LogicNode.Parse(conditions.Substring(1, j - 1).Trim(), null, true);
                }
                else
                {
                    /* 
                     * [start:end:step]
                     * [index]
                     * [index0,index1,index2...indexN]   select matches from this list of indices
					 */
                    ParseQueryConditionsArray(conditions);
                }
            }
            /// <summary>
            /// Parses a slice, a comma list or a single index into the range or index fields.
            /// Returns true only for the slice and single-index forms.
            /// </summary>
            private bool ParseQueryConditionsArray(string conditions)
            {
	            var match = RegexArrayDigits.Match(conditions);
                if (!match.Success) return false;

	            var postMatch = match.Groups[1].ToString();
	            bool ret = false;
                // Comma list: for example, "1, -2, x, 3" gives [1, 3], because negative and
                // non-numeric entries are dropped.
                if (postMatch.Contains(","))
                {
                	// comma separated
                    var list = postMatch.Split(',');
                    int len = list.Length;
                    var indices = new List<int>(len);
                    for (var i = 0; i < len; i++)
                    {
                        var indexText = list[i].Trim();
						if (int.TryParse(indexText, out var value) && 0 <= value) indices.Add(value);
					}
                    if (0 < indices.Count) _arrayIndices = indices.ToArray();
                }
                else if (postMatch.Contains(":"))
                {
                	// start:end:step
	                var list = postMatch.Split(':');
	                var count = list.Length;
	                if (count > 1)
	                {
		                // A blank or invalid start leaves 0, because TryParse writes 0 when it
		                // fails.
		                int.TryParse(list[0].Trim(), out _arrayIndexStart);
		                // The exclusive end is stored as inclusive: "[1:4]" becomes 1..3. A blank
		                // end becomes -1, the last element, unless a negative step is given;
		                // "[3::-1]" keeps end 0 and walks down from 3 to 0.
		                if (int.TryParse(list[1].Trim(), out _arrayIndexEnd))
		                {
			                if (0 < _arrayIndexEnd) _arrayIndexEnd--;
			                else if (0 > _arrayIndexEnd) _arrayIndexEnd++;
		                }
		                else if (count < 3 || !int.TryParse(list[2], out var stepValue) || stepValue >= 0) _arrayIndexEnd = -1;
                        // A negative start with a non-negative end is widened to run to the last
                        // element. For example, "[-3:-1]" first gets end 0, then -1, so on 5
                        // elements it selects 2, 3 and 4.
                        if (_arrayIndexStart < 0 && _arrayIndexEnd >= 0) _arrayIndexEnd = -1;
		                if (count > 2)
		                {
			                int.TryParse(list[2], out _arrayIndexStep);
			                if (0 == _arrayIndexStep)
			                {
				                // A zero or unparsable step defaults to 1, or to -1 when the start
				                // counts from the end.
				                _arrayIndexStep = _arrayIndexStart >= 0 ? 1 : -1;
			                }
		                }
		                else
		                {
			                _arrayIndexStep = 1;
		                }
		                _hasArrayIndexRange = true;
		                ret = true;
	                }
                }
                else if (int.TryParse(match.Groups[1].ToString(), out _arrayIndexStart))
                {
					// A single index is stored as a one-element range, which is why ArrayIndex
					// also reads ranges.
					_arrayIndexEnd = _arrayIndexStart;
					_arrayIndexStep = 1;
					_hasArrayIndexRange = true;
					ret = true;
                }
                return ret;
			}

		    /// <summary>
		    /// One resolved filter operand: either a key read from the node under test, or a root
		    /// query run against the top node. The parameterless form always yields null.
		    /// </summary>
		    public class JsonPathLogicNodeParameter
		    {
			    private bool _isNull;
			    private bool _isTopNode;
			    private string _dictionaryKey;
			    private JsonPathQuerySegment _rootSegment;

			    public bool IsTopNode => _isTopNode;

			    public JsonPathLogicNodeParameter()
			    {
				    _isNull = true;
			    }
			    /// <summary>
			    /// For top-node operands the query is parsed once here, not on each evaluation.
			    /// </summary>
			    public JsonPathLogicNodeParameter(string dictionaryKeyOrQuery, bool isTopNode)
			    {
				    _isTopNode = isTopNode;
				    if (!isTopNode)
				    {
					    _dictionaryKey = dictionaryKeyOrQuery;
				    }
				    else
				    {
					    _rootSegment = JsonPathQuerySegment.ParseQuery(dictionaryKeyOrQuery, true);
				    }
	            }

	            /// <summary>
	            /// Only dictionaries can supply values. A null json, a non-dictionary, or a null
	            /// parameter gives null.
	            /// </summary>
	            public object GetJsonObjectData(JsonObject json)
	            {
		            if (_isNull||null == json || !json.IsDictionary) return null;

		            object value = null;
		            if (!_isTopNode)
		            {
			            var dictionary = json.DictionaryObject;
			            // A missing key, or a value that is not a scalar, gives null to the logic
			            // expression.
			            if (dictionary.TryGetValue(_dictionaryKey, out var j)) value = JsonPathQuerySegment.GetJsonObjectValue(j);
		            }
		            else if (null != _rootSegment)
		            {
			            List<JsonObject> listOut = null;
			            // Only the first match of the root query is used as the operand value.
			            if(_rootSegment.QueryInternal(json, json, ref listOut)) value = JsonPathQuerySegment.GetJsonObjectValue(listOut[0]);
		            }
		            return value;
	            }
		    }
        }

		/// <summary>
		/// Yields positions in an array of a given length for one segment: a wildcard gives every
		/// position, a slice gives its stepped range, and an index list gives the stored indices
		/// that fall inside the array.
		/// </summary>
		public struct JsonPathMultiIndexEnumerator : IEnumerator<int>, IEnumerator
		{
			private int[] _allIndexes;
			private int _currentIndex;
			private int _length;
			private int _startIndex;
			private int _endIndex;
			private int _stepSize;

			public int Current { get; private set; }
			object IEnumerator.Current { get => Current; }
			
			public JsonPathMultiIndexEnumerator(JsonPathQuerySegment segment, int length)
            {
				// The segment's index array is used if present. Otherwise the segment's wildcard
				// flag or range fields decide the positions.
				_allIndexes = segment.ArrayIndices;
				_length = length;
				Current = 0;
				_currentIndex = -1;
				if (null == _allIndexes)
				{
					if (segment.IsDictionaryKeyAny)
					{
						_startIndex = 0;
						_endIndex = length - 1;
						_stepSize = 1;
						// With a wildcard, Current starts at -1 and steps by 1 up to and including
						// length - 1.
						Current = -1;
					}
					else
					{
						_startIndex = segment.ArrayIndexStart;
						// A negative start or end is offset from the length by addition, as in
						// QueryArray.
						if (_startIndex < 0) _startIndex = Math.Max(0, length + _startIndex);
						_endIndex = segment.ArrayIndexEnd;
						// A negative end is offset by the length; an end past the array is clamped
						// to the last position.
						if (_endIndex < 0) _endIndex = length + _endIndex;
						else if (_endIndex >= length) _endIndex = length - 1;
						_stepSize = segment.ArrayIndexStepSize;
						// Current starts one step before the first position, because MoveNext adds
						// the step before testing. For example, start 2 with step 2 starts at 0,
						// so the first value returned is 2.
						if (_startIndex <= _endIndex)
							Current = _stepSize > 0 ? _startIndex - _stepSize : _startIndex;
						else
							// descending ordering
							Current = _stepSize < 0 ? _startIndex - _stepSize : _startIndex;
					}
				}
				else
				{
					// In index-list mode the range fields are unused, and _currentIndex walks the
					// array instead.
					_startIndex = _endIndex = _stepSize = 0;
				}
            }

            public void Dispose() {}

            /// <summary>
            /// Restores the starting position computed by the constructor, using the
            /// already-resolved bounds.
            /// </summary>
            public void Reset()
            {
				if (null == _allIndexes)
				{
					if (_startIndex <= _endIndex)
						Current = _stepSize > 0 ? _startIndex - _stepSize : _startIndex;
					else
						// descending ordering
						Current = _stepSize < 0 ? _startIndex - _stepSize : _startIndex;
				}
				else
				{
					_currentIndex = -1;
				}
			}

			/// <summary>
			/// Range mode steps Current and reports whether it is still between the bounds for the
			/// step's direction. A zero step never yields a value.
			/// </summary>
			public bool MoveNext()
            {
				if (null == _allIndexes)
				{
					Current += _stepSize;
					return (0 < _stepSize && _startIndex <= _endIndex && _startIndex <= Current && Current <= _endIndex)
						|| (_stepSize < 0 && _endIndex < _startIndex && _endIndex <= Current && Current <= _startIndex);
				}
				// Index-list mode skips entries that fall outside the array and returns only
				// positions in [0, length).
				while (++_currentIndex < _allIndexes.Length)
                {
					Current = _allIndexes[_currentIndex];
					if (Current < 0)
                    {
						Current = _length - Current;
						if (Current < 0) continue;
					}
					if (Current < _length) return true;
                }
				return false;
			}
        }

        /// <summary>
        /// Wraps a set of key strings as JsonPathKey objects, so each key's UTF-8 bytes can be
        /// fetched by position.
        /// </summary>
        public class JsonPathMultiKey
        {
	        public int CountKeys => Keys.Length;
	        public JsonPathKey[] Keys { get; }

	        public JsonPathMultiKey(string[] keys)
	        {
		        Keys = new JsonPathKey[keys.Length];
		        for (var i = 0; i < keys.Length; i++) Keys[i] = new JsonPathKey(keys[i]);
	        }

	        /// <summary>
	        /// Throws if i is outside the key array, as any array access would.
	        /// </summary>
	        public byte[] GetBuffer(int i) => Keys[i].Bytes;
        }
        
        /// <summary>
        /// A key name together with its UTF-8 encoding, which is computed on first access and then
        /// reused.
        /// </summary>
        public class JsonPathKey
        {
	        private byte[] _bytes;
            public string Value { get; }
            public byte[] Bytes
            {
	            get
	            {
		            // Encoded lazily and cached; a null Value would make the encoder throw here.
		            if (null == _bytes) _bytes = Encoding.UTF8.GetBytes(Value);
		            return _bytes;
	            }
            }
            public JsonPathKey(string key) { Value = key; }
        }
    }
}
