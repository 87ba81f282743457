/*
 * Holds one URL record: its Uri, an element type, a map of attributes, a parent URL and a frame
 * level. It also carries an override that replaces the URL when set, and a free-form associated
 * object. Records can be reused: Clear resets every field and sets IsInUse to false while keeping
 * the same attribute dictionary. ReadOnlyDictionary wraps another dictionary and rejects every
 * change with InvalidOperationException.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Common.Core.Web
{
    public class ParsedUrlData
    {
        private bool _isInUse;
        private byte _frameLevel;
        private string _htmlElementType;
        private string _url;
        private string _urlOverride;
        private string _urlParent;
        private Uri _uri;
        private object _associatedObject;
        /// <summary>
        /// Created once per instance and kept; Clear and SetAttributes change its contents but
        /// never replace it.
        /// </summary>
        private Dictionary<string, string> _dictionaryAttributes = new Dictionary<string, string>();

        public object AssociatedObject { get { return _associatedObject; } set { _associatedObject = value; } }
        /// <summary>
        /// Returns the live internal dictionary, so changes made through it change this record.
        /// </summary>
        public IDictionary<string, string> DictionaryAttributes { get { return _dictionaryAttributes; } }
        public byte FrameLevel { get { return _frameLevel; } set { _frameLevel = value; } }
        /// <summary>
        /// Null when no Uri is set.
        /// </summary>
        public string Host { get { return _uri != null ? _uri.Host : null; } }
        public string HtmlElementType { get { return _htmlElementType; } set { _htmlElementType = value; }  }
        public bool IsInUse { get { return _isInUse; } set { _isInUse = value; } }
        public string UrlOverride { get { return _urlOverride; } set { _urlOverride = value; } }
        /// <summary>
        /// The override wins whenever it is not null, even when empty. With _url "a.html" and
        /// override "b.html" this returns b.html; setting the override back to null brings back
        /// a.html.
        /// </summary>
        public string Url { get { return _urlOverride != null ? _urlOverride : _url; } }
        public string UrlParent { get { return _urlParent; } set { _urlParent = value; } }
        public Uri UriObject { get { return _uri; } set { _uri = value; } }

        public ParsedUrlData() { }

        /// <summary>
        /// Leaves the parent URL null and the frame level 0.
        /// </summary>
        public ParsedUrlData(string url, Uri uri, string htmlElementType, IDictionary<string, string> dictionaryAttributes) : this(url, uri, htmlElementType, dictionaryAttributes, null, 0) { }

        public ParsedUrlData(string url, Uri uri, string htmlElementType, IDictionary<string, string> dictionaryAttributes, string urlParent, byte frameLevel)
        {
            _url = url;
            _uri = uri;
            _htmlElementType = htmlElementType;
            _urlParent = urlParent;
            // Attributes are copied into this record's own dictionary, so later changes to the
            // passed dictionary do not show here.
            SetAttributes(dictionaryAttributes);
            _frameLevel = frameLevel;
        }

        public void Clear()
        {
            ClearAttributes();
            _isInUse = false;
            _frameLevel = 0;
            _htmlElementType = null;
            _uri = null;
            _url = null;
            _urlOverride = null;
            _urlParent = null;
            _associatedObject = null;
        }

        public void ClearAttributes()
        {
            _dictionaryAttributes.Clear();
        }

        /// <summary>
        /// Merges rather than replaces: keys already present are overwritten and the others are
        /// kept, so call ClearAttributes first for an exact copy. A null argument is ignored.
        /// </summary>
        public void SetAttributes(IDictionary<string, string> dictionaryAttributes)
        {
            if (dictionaryAttributes == null)
            {
                return;
            }

            foreach (var attributeValue in dictionaryAttributes)
            {
                _dictionaryAttributes[attributeValue.Key] = attributeValue.Value;
            }
        }
    }

    [Serializable]
    public class ReadOnlyDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// Holds the original dictionary itself, not a copy, so changes made to it elsewhere show
        /// through this wrapper.
        /// </summary>
        IDictionary<TKey, TValue> _dictionary;
        public ReadOnlyDictionary(IDictionary<TKey, TValue> originalDictionary)
        {
            _dictionary = originalDictionary;
        }

        public void Add(TKey key, TValue value)
        {
            throw new InvalidOperationException();
        }

        public bool ContainsKey(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        public ICollection<TKey> Keys
        {
            // Keys and Values return the wrapped dictionary's own collections.
            get { return _dictionary.Keys; }
        }

        public bool Remove(TKey key)
        {
            throw new InvalidOperationException();
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        public ICollection<TValue> Values
        {
            get { return _dictionary.Values; }
        }

        public TValue this[TKey key]
        {
            get
            {
                return _dictionary[key];
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            throw new InvalidOperationException();
        }

        public void Clear()
        {
            throw new InvalidOperationException();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return _dictionary.Contains(item);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            _dictionary.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _dictionary.Count; }
        }

        public bool IsReadOnly
        {
            // Always true; every mutating member of this class throws InvalidOperationException.
            get { return true; }
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            throw new InvalidOperationException();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((System.Collections.IEnumerable)_dictionary).GetEnumerator();
        }
    }
}
