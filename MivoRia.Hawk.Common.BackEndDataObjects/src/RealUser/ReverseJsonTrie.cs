/*-----------------------------------------------------------------------
* ReverseJsonTrie.cs
* Purpose: Class to Convert JSON Payloads to a ReverseTrie for more space
* optimal storage and structure nesting.
* 
* Payloads tend to have a lot of repetitive hosts.
* Such highly recurring fields can be grouped into a ReverseTrie. 
* Hosts share their endings, hence the trie is searched from the last
* character of a host towards the first.
*-----------------------------------------------------------------------
*/

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MivoRia.Common.Core.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// A reverse trie of hosts: every non-leaf node holds a piece of a host, and the host for a
    /// leaf is the concatenation of the UrlParts on the path read leaf-first, so the root part is
    /// the host's ending. For example, "a.example.com" and "b.example.com" can share a root
    /// "example.com" with children "a." and "b.", each ending in one leaf.
    /// </summary>
    public class ReverseJsonTrie : IJsonReader
    {
        private List<TrieNode> _roots;

        /// <summary>
        /// Get total count of leaf nodes
        /// </summary>
        public int LeafCount { get { return GetLeafCount(); } }
        /// <summary>
        /// Get total count if payload objects
        /// </summary>
        public int PayloadCount { get { return GetPayloadCount(); } }
        /// <summary>
        /// Get list of available hosts
        /// </summary>
        public List<string> Hosts { get { return GetHosts(); } }
        /// <summary>
        /// Get list of available payloads
        /// </summary>
        public List<Dictionary<string, JsonObject>> Payloads { get { return GetPayloads(); } }

        /// <summary>
        /// Construct
        /// </summary>
        public ReverseJsonTrie()
        {
            _roots = new List<TrieNode>();
        }

        /// <summary>
        /// Add a new host to the ReverseTrie
        /// </summary>
        /// <param name="host"> The host that the payload is related to. </param>
        /// <param name="payload"> The JSON payload for the host </param>
        public void Add(string host, List<Dictionary<string, JsonObject>> payload)
        {
            var leafNode = FindOrCreateLeaf(host);
            leafNode.PayLoad.AddRange(payload);
        }

        /// <summary>
        /// Add a new host to the ReverseTrie. 
        /// </summary>
        /// <param name="host">The URL.Host() for a given HTTP transaction</param>
        /// <param name="payload">The JSON payload for a given URL.Host() and HTTP transaction</param>
        public void Add(string host, Dictionary<string, JsonObject> payload)
        {
            var leafNode = FindOrCreateLeaf(host);
            leafNode.PayLoad.Add(payload);
        }

        /// <summary>
        /// Query the ReverseJsonTrie to see if it contains the host.
        /// </summary>
        /// <param name="host">The URL.Host()</param>
        /// <returns>
        /// returns the list of JSON payloads of type Dictionary<string,JsonObject> 
        /// or null if the host has no payloads.
        /// </returns>
        public List<Dictionary<string, JsonObject>> QueryHost(string host)
        {
            // This creates an empty leaf for an unknown host as a side effect, so a lookup of a
            // new host also changes the trie and the host counts.
            var section = FindOrCreateLeaf(host);
            return (section.PayLoad.Count > 0) ? section.PayLoad : null;
        }

        /// <summary>
        /// Get a Dictionary object based on the ReverseTrie.
        /// </summary>
        /// <returns>Return a dictionary of URL and Payloads.</returns>
        public Dictionary<string, List<Dictionary<string, JsonObject>>> GetDictionaryFromTrie()
        {
            var dictionaryFromTrie = new Dictionary<string, List<Dictionary<string, JsonObject>>>();
            GetDictionaryFromTrie(string.Empty, _roots, dictionaryFromTrie);
            return dictionaryFromTrie;
        }

        /// <summary>
        /// Serialize entire ReverseTrie as JSON.
        /// </summary>
        /// <returns>JSON payload as string</returns>
        public string ToJsonString()
        {
            try
            {
                var jsonOutput = new Dictionary<string, JsonObject>();
                Write(jsonOutput);
                // The JSON writer escapes "/" as "\/". The Replace undoes that so hosts and paths
                // come out readable.
                return new JsonObject(jsonOutput).ToString().Replace("\\/", "/"); 
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Structural debug, allows to print tree structure.
        /// </summary>
        /// <returns>Debug string of the whole tree</returns>
        public string DeepToString()
        {
            var deepToString = new StringBuilder().AppendLine(this.ToString());
            foreach (var root in _roots)
            {
                deepToString.AppendLine(root.DeepToString());
            }
            return deepToString.ToString();
        }

        /// <summary>
        /// Search roots collection and find the root node that matches the last character.
        /// </summary>
        /// <param name="lastChar">The root URL last character</param>
        /// <returns>Return the matching root node or null</returns>
        private TrieNode GetRootNode(char lastChar)
        {
            if (_roots == null)
            {
                return null;
            }

            for (int i = 0; i < _roots.Count; ++i)
            {
                var element = _roots[i];
                if (element.UrlPart.Last() == lastChar)
                {
                    return element;
                }
            }
            return null;
        }

        /// <summary>
        /// Iterate the Trie and return a matching leaf node or a new leaf node.
        /// </summary>
        /// <param name="key">Key to traverse the Trie.</param>
        /// <param name="topNode">Parent Node</param>
        /// <returns>Return the leaf node</returns>
        private TrieNode FindOrCreateLeaf(string key, TrieNode topNode = null)
        {
            if (topNode == null)
            {
                // Roots are chosen by the last character of the host alone, so roots must all end
                // in different characters. An empty key throws from Last().
                topNode = GetRootNode(key.Last());
                if (topNode == null)
                {
                    // Create a node out of the key
                    var newNode = new TrieNode(key);

                    // Create a child leaf node out of the key
                    TrieNode leafNode = new TrieNode(new List<Dictionary<string, JsonObject>>());

                    // Add the leaf node to the new node
                    newNode.Children.Add(leafNode);

                    // Add the new node to the trie roots
                    _roots.Add(newNode);

                    // Return the new leaf node
                    return leafNode;
                }
            }

            // Descent must only go through URL-part nodes. A leaf here means the structure does
            // not match the shape built by Add or Read.
            if (topNode.IsLeaf)
            {
                throw new InvalidOperationException("Trie Tree is incorrectly built.");
            }

            // Defer initialization
            TrieNode leafNodeToCreate = null;
            string urlPart = topNode.UrlPart;

            while (leafNodeToCreate == null)
            {
                if (urlPart == key)
                {
                    // An exact match stops the descent at the node's leaf child. A node made by a
                    // split has none until its own part is added as a host, so it gets one first.
                    leafNodeToCreate = topNode.Children.FirstOrDefault(child => child.IsLeaf);
                    if (leafNodeToCreate == null)
                    {
                        leafNodeToCreate = new TrieNode(new List<Dictionary<string, JsonObject>>());
                        topNode.Children.Insert(0, leafNodeToCreate);
                    }
                    break;
                }

                // matchIndex is the index in urlPart of the last differing character counted from
                // the end, or negative when all of urlPart is a suffix of key. With urlPart
                // "b.com" and key "a.com", it is 0: "b" differs and ".com" is shared.
                var matchIndex = ReverseStringMatch(urlPart, key);
                if (matchIndex < 0)
                {
                    // Means the key ends with the top node part. Continue with the remaining part of the key.
                    string uncommonsTopNodePart = key.Substring(0, key.Length - urlPart.Length);

                    // Compare the remaining part of key suffix with top nodes children.
                    var childCount = topNode.Children.Count;
                    for (int i = 0; i < childCount; ++i)
                    {
                        var child = topNode.Children[i];
                        // Children are told apart by their last character only, so at most one
                        // non-leaf child may end with any given character. A leaf child has a null
                        // UrlPart and is passed over.
                        if (!child.IsLeaf && child.UrlPart.Last() == uncommonsTopNodePart.Last())
                        {
                            return FindOrCreateLeaf(uncommonsTopNodePart, child);
                        }
                    }

                    // Create a node out of the key
                    var newNode = new TrieNode(uncommonsTopNodePart);
                    // Create a child leaf node out of the key
                    leafNodeToCreate = new TrieNode(new List<Dictionary<string, JsonObject>>());
                    // Add the leaf node to the new node
                    newNode.Children.Add(leafNodeToCreate);

                    // Add the new node to the Top Node
                    topNode.Children.Add(newNode);
                }
                else
                {
                    // Match means substring, hence split the string and add a leaf node at the end

                    // Chop the common prefix for new leaf
                    var commonKeyPart = urlPart.Substring(0, matchIndex + 1);

                    // Put what's remaining after the match to a different node
                    var diffKeyPart = urlPart.Substring(matchIndex + 1);

                    // Create a node out of the differences
                    var uncommonsKeyPart = key.Substring(0, key.Length - diffKeyPart.Length);

                    // New node that indicates common part of a longer URL.
                    // Hoist the children of the current node under the new node.
                    TrieNode nodeToHoist = new TrieNode(commonKeyPart);
                    // The split keeps every host already below topNode: its old children move
                    // under the node holding the differing front part, so their paths still spell
                    // the same hosts.
                    nodeToHoist.Children = topNode.Children;

                    // Keep the shared ending of the url in the top node
                    topNode.UrlPart = diffKeyPart;

                    // Create a node out of the differences
                    TrieNode newNode = new TrieNode(uncommonsKeyPart);

                    // Create a child leaf node out of the differences
                    leafNodeToCreate = new TrieNode(new List<Dictionary<string, JsonObject>>());

                    // topNode's old child list now belongs to nodeToHoist, so a fresh list is
                    // needed. Adding to the old one would make the hoisted node its own child.
                    topNode.Children = new List<TrieNode>();

                    // Add the nodeToHoist to the Top node
                    topNode.Children.Add(nodeToHoist);

                    // Add the newNode to the Top node. A key that ends where the shared ending
                    // starts has nothing left for newNode, so its leaf goes first under the top
                    // node, where the exact match above looks for it.
                    if (uncommonsKeyPart.Length == 0)
                        topNode.Children.Insert(0, leafNodeToCreate);
                    else
                        topNode.Children.Add(newNode);

                    // Add LeafNode node to the newNode
                    newNode.Children = new List<TrieNode> { leafNodeToCreate };
                }
            }
            return leafNodeToCreate;
        }

        /// <summary>
        /// Find the index of the first different character
        /// </summary>
        /// <param name="toMatch">String to match</param>
        /// <param name="withKey">Key to match with string</param>
        /// <returns> Index of the first different character</returns>
        private int ReverseStringMatch(string toMatch, string withKey)
        {
            int p1 = toMatch.Length - 1;
            int p2 = withKey.Length - 1;

            while (p1 >= 0 && p2 >= 0)
            {
                // If the character did not match, p1 points at the difference.
                if (toMatch[p1--] != withKey[p2--])
                {
                    // p1 was already decremented past the mismatch, so adding 1 gives back the
                    // index of the differing character in toMatch.
                    return p1 + 1;
                }
            }
            // If the loop ran out on toMatch first, this is -1, meaning toMatch is a whole suffix
            // of withKey. If withKey ran out first, it is the index of the last character of
            // toMatch not covered by withKey.
            return p1;
        }

        /// <summary>
        /// Count of all leaf nodes
        /// </summary>
        /// <param name="startNode">The node to start at.<see cref="TrieNode"/></param>
        /// <returns>Count of leaf nodes</returns>
        private int GetLeafCount(TrieNode startNode = null)
        {
            if (startNode == null)
            {
                return _roots.Sum(x => GetLeafCount(x));
            }

            if (!startNode.IsLeaf)
            {
                return startNode.Children.Sum(x => GetLeafCount(x));
            }

            return 1;
        }

        /// <summary>
        /// Get total count of payloads.
        /// </summary>
        /// <param name="startNode">The node to start at.<see cref="TrieNode"/></param>
        /// <returns>Count of payloads</returns>
        private int GetPayloadCount(TrieNode startNode = null)
        {
            if (startNode == null)
            {
                return _roots.Sum(x => GetPayloadCount(x));
            }

            if (!startNode.IsLeaf)
            {
                return startNode.Children.Sum(x => GetPayloadCount(x));
            }

            return startNode.PayLoad.Count;
        }

        /// <summary>
        /// Create a list of all host strings available in the trie.
        /// </summary>
        /// <param name="startNode">The node to start at.<see cref="TrieNode"/></param>
        /// <param name="postfix">Can be used to append common recurring string.</param>
        /// <returns>List of hosts.</returns>
        private List<string> GetHosts(TrieNode startNode = null, string postfix = "")
        {
            var hostUrls = new List<string>();
            if (startNode == null)
            {
                for(int i = 0; i < _roots.Count; ++i)
                {
                    hostUrls.AddRange(GetHosts(_roots[i]));
                }
            }
            else
            {
                if (startNode.IsLeaf)
                {
                    return new List<string> { postfix };
                }

                for (int i = 0; i < startNode.Children.Count; ++i)
                {
                    // The parent's part is prepended, since parts are stored from the host's
                    // ending towards its start.
                    hostUrls.AddRange(GetHosts(startNode.Children[i], startNode.UrlPart + postfix));
                }
            }
            return hostUrls;
        }

        /// <summary>
        /// Gets all payload objects that are in the Trie
        /// </summary>
        /// <param name="startNode">The node to start at.<see cref="TrieNode"/></param>
        /// <returns>Returns the list of all available JSON payload objects</returns>
        private List<Dictionary<string, JsonObject>> GetPayloads(TrieNode startNode = null)
        {
            var payloads = new List<Dictionary<string, JsonObject>>();
            if (startNode == null)
            {
                for (int i = 0; i < _roots.Count; ++i)
                {
                    payloads.AddRange(GetPayloads(_roots[i]));
                }
            }
            else
            {
                if (startNode.IsLeaf)
                {
                    // This returns the leaf's own list, not a copy. Because the caller passes it
                    // to AddRange, the leaf itself is never changed through that call.
                    return startNode.PayLoad;
                }

                for (int i = 0; i < startNode.Children.Count; ++i)
                {
                    payloads.AddRange(GetPayloads(startNode.Children[i]));
                }
            }
            return payloads;
        }

        /// <summary>
        /// Iterate and flatten the children nodes to a Dictionary using recursion.
        /// </summary>
        /// <param name="urlPart">The url accumulated so far</param>
        /// <param name="children">The nodes to flatten</param>
        /// <param name="dictionary"> Dictionary to store flattened dictionary of url and payloads </param>
        private void GetDictionaryFromTrie(string urlPart, List<TrieNode> children, Dictionary<string, List<Dictionary<string, JsonObject>>> dictionary)
        {
            foreach (var child in children)
            {
                if (child.IsLeaf)
                {
                    // Dictionary.Add throws if two leaves build the same host string.
                    dictionary.Add(urlPart, child.PayLoad);
                }
                else
                {
                    GetDictionaryFromTrie(child.UrlPart + urlPart, child.Children, dictionary);
                }
            }
        }

        #region JSON Serialization & Deserialization Methods
        /// <summary>
        /// Read the Flat JSON file and convert it to a Reverse Trie.
        /// </summary>
        /// <param name="reader">Flat JSON Dictionary</param>
        /// <param name="node">Trie node to insert</param>
        private void Read(JsonObject reader, TrieNode node)
        {
            if (!reader.IsDictionary && !reader.IsArray)
            {
                throw new JsonObjectException(JsonObjectException.ErrorType.ObjectTypeMismatch);
            }

            List<Dictionary<string, JsonObject>> payLoad = null;

            if(reader.IsArray)
            {
                payLoad = new List<Dictionary<string, JsonObject>>();
                foreach(var val in reader.ArrayObject)
                {
                    // Each array item is expected to be a JSON object. The result for any other
                    // item depends on DictionaryObject.
                    payLoad.Add(val.DictionaryObject as Dictionary<string, JsonObject>);
                }
            }
            else
            {
                foreach (var element in reader.DictionaryObject)
                {
                    if (!element.Value.IsDictionary && !element.Value.IsArray)
                    {
                        // A dictionary whose value is not nested counts as one payload object. The
                        // whole dictionary becomes that payload, and any child nodes already added
                        // for earlier keys stay as they are.
                        payLoad = new List<Dictionary<string, JsonObject>>();
                        payLoad.Add(reader.DictionaryObject as Dictionary<string, JsonObject>);
                        break;
                    }
                    else
                    {
                        TrieNode newNode = new TrieNode(element.Key);
                        Read(element.Value, newNode);
                        node.Children.Add(newNode);
                    }
                }
            }

            if (payLoad != null)
            {
                TrieNode leafNode = new TrieNode(payLoad);
                node.Children.Add(leafNode);
            }
        }

        /// <summary>
        /// Get readible debug string of the Trie
        /// </summary>
        /// <returns>Debug string with the count of roots</returns>
        public override string ToString()
        {
            return "#Roots: " + _roots.Count.ToString();
        }

        /// <summary>
        /// Read a JsonObject Dictionary (or) Array and convert the flat dictionary to a trie.
        /// </summary>
        /// <param name="reader">Flattened Serialized JSON Dictionary</param>
        public void Read(JsonObject reader)
        {
            // The top level must be a dictionary that maps each root's UrlPart to its subtree.
            reader.ValidateDictionary();

            foreach (var element in reader.DictionaryObject)
            {
                TrieNode node = new TrieNode(element.Key);
                Read(element.Value, node);
                _roots.Add(node);
            }            
        }

        /// <summary>
        /// Serialize the Trie to a Flat JSON Dictionary
        /// </summary>
        /// <param name="writer">JSON Flat Dictionary</param>
        public void Write(Dictionary<string, JsonObject> writer)
        {
            for(int i = 0; i < _roots.Count; ++i)
            {
                _roots[i].Write(writer, "");
            }
        }
        #endregion

        /// <summary>
        /// Trie Node Class
        /// </summary>
        private class TrieNode
        {
            //Member variables
            bool _isLeaf;
            string _urlPart;
            List<Dictionary<string, JsonObject>> _payLoad;
            List<TrieNode> _children;

            #region Properties
            /// <summary>
            /// Check if the node is a leaf node, allows to store payloads.
            /// </summary>
            public bool IsLeaf { get { return _isLeaf; } }

            /// <summary>
            /// Get/Set the URL part, non-leaf only.
            /// </summary>
            public string UrlPart
            {
                get { return _urlPart; }
                set { _urlPart = value; }
            }

            /// <summary>
            /// Get the payload, leaf only.
            /// </summary>
            public List<Dictionary<string, JsonObject>> PayLoad
            {
                get { return _payLoad; }
            }

            /// <summary>
            /// Get/Set the children nodes
            /// </summary>
            public List<TrieNode> Children
            {
                get { return _children; }
                set { _children = value; }
            }
            #endregion

            /// <summary>
            /// Construct a non-leaf node
            /// </summary>
            /// <param name="urlPart">The URL part to store</param>
            public TrieNode(string urlPart)
            {
                _isLeaf = false;
                _urlPart = urlPart;
                _children = new List<TrieNode>();
            }

            /// <summary>
            /// Construct a leaf node
            /// </summary>
            /// <param name="payLoad">The payload of the leaf node</param>
            public TrieNode(List<Dictionary<string, JsonObject>> payLoad)
            {
                // The list passed in is kept as given, so later Add calls on this leaf change the
                // caller's list too.
                _isLeaf = true;
                _payLoad = payLoad;
            }

            /// <summary>
            /// Construct a leaf node
            /// </summary>
            /// <param name="payLoad">The payload of the leaf node</param>
            public TrieNode(Dictionary<string, JsonObject> payLoad)
            {
                _isLeaf = true;
                _payLoad = new List<Dictionary<string, JsonObject>> { payLoad };
            }

            /// <summary>
            /// Get debuggable output as string
            /// </summary>
            /// <returns>debug string</returns>
            public override string ToString()
            {
                // String builder
                StringBuilder payLoadString = new StringBuilder("Payload: ");
                if (_payLoad != null)
                {
                    payLoadString.Append(string.Join(", ", _payLoad.SelectMany(x => x.ToList())));
                }
                return string.Format("UrlPart: \"{0}\", IsLeaf: {1}, #Children: {2}, {3}",
                                   _urlPart,  _isLeaf, (_children == null) ? 0 : _children.Count,
                                   payLoadString.ToString());
            }

            /// <summary>
            /// Iterate and print the entire tree using recursion. Subsequently
            /// invokes ToString() for each node.
            /// </summary>
            /// <param name="indent">Spacing indentation</param>
            /// <returns>Debug string</returns>
            public string DeepToString(int indent = 0)
            {
                // Each node starts on a new line, indented three spaces for each level of depth.
                StringBuilder space = new StringBuilder().AppendLine().Append(' ', indent*3);
                StringBuilder nodeString = new StringBuilder();
                nodeString.Append(space.ToString() + ToString());
                if (_children != null)
                {
                    foreach (var child in _children)
                    {
                        nodeString.Append(child.DeepToString(indent+1));
                    }
                }
                return nodeString.ToString();
            }

            /// <summary>
            /// Serialize Node to a Flat JSON Dictionary
            /// </summary>
            /// <param name="writer">JSON Flat Dictionary</param>
            /// <param name="parentUrlPart">Accumulator to accrete parts of url</param>
            public void Write(Dictionary<string, JsonObject> writer, string parentUrlPart)
            {
                if (IsLeaf) // Leaf
                {
                    var jsonList = new List<JsonObject>();
                    jsonList.AddRange(PayLoad.Select(x => new JsonObject(x)));
                    // The indexer replaces any entry already written under the same key instead of
                    // throwing.
                    writer[parentUrlPart] = new JsonObject(jsonList);
                    return;
                }

                // A node whose first child is a leaf is written under its own part alone, and any
                // other children are not written. Read turns such an entry back into a node with
                // one leaf.
                if(Children[0].IsLeaf)
                {
                    Children[0].Write(writer, this.UrlPart);
                    return;
                }

                // Multiple leaves, verbose entry.
                List<JsonObject> children = new List<JsonObject>();
                Children.ForEach(child => {
                    var countWriter = new Dictionary<string, JsonObject>();
                    child.Write(countWriter, this.UrlPart);
                    children.Add(new JsonObject(countWriter)); });
                writer[this.UrlPart] = new JsonObject(children);
            }
        }
    }
}
