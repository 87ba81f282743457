using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// Exception thrown when unable to serialize an object.
    /// </summary>
    public class JsonSerializationBuilderException : Exception
    {
        /// <param name="message">Message describing the error.</param>
        public JsonSerializationBuilderException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Helper class that buils a fluent hierarchy from JSON serializable objects. This class will
    /// remove empty elements unless explicitly requested to not do so. Each is added with
    /// AddEntry (which can be expensive or requirea default for comparison) or AddEntryForce (which will be
    /// added unconditionally). The property JsonObject should be read when complete to return the
    /// resulting JsonObject.
    /// </summary>
    public class JsonSerializationBuilder : JsonSerializationBuilderGeneric<string>
    {
        /// <summary>
        /// The JSON object being built up.
        /// </summary>
        public JsonObject JsonObject
        {
            // The JsonObject is built on the first read and cached. Later reads, including
            // ToString, return that same instance even if entries were added after the first read.
            get
            {
                if (jsonDictionary == null)
                {
                    jsonDictionary = new JsonObject(_dictionary);
                }
                return jsonDictionary;
            }
        }

        /// <summary>
        /// Create a JsonSerializationBuilder, initialized with a given dictionary.
        /// </summary>
        /// <param name="dictionary"></param>
        public JsonSerializationBuilder(IDictionary<string, JsonObject> dictionary) : base(dictionary)
        {
            // Makes SerializeObject try IJsonWriterDictionary before IJsonWriterByteDictionary for
            // values inside collections. A builder constructed from the generic base leaves this
            // false.
            _preferStringSerialization = true;
        }

        /// <summary>
        /// The AddEntry methods return JsonSerializationBuilderGeneric&lt;string&gt;, so a fluent
        /// chain started here ends on the base type without the JsonObject property. Keep the
        /// builder reference to read JsonObject. ToString is virtual and still reaches the
        /// override.
        /// </summary>
        public static JsonSerializationBuilder Create(IDictionary<string, JsonObject> dictionary)
        {
            return new JsonSerializationBuilder(dictionary);
        }

        /// <summary>A builder with a dictionary of its own; ToString gives its JSON text.</summary>
        public JsonSerializationBuilder() : this(new Dictionary<string, JsonObject>())
        {
        }

        public static JsonSerializationBuilder Create()
        {
            return new JsonSerializationBuilder();
        }

        /// <summary>
        /// Reading JsonObject here fixes the cached instance used by every later read.
        /// </summary>
        public override string ToString()
        {
            return JsonObject.ToString();
        }
    }

    /// <summary>
    /// JsonSerializationBuilder which uses byte objects as it's dictionary key.
    /// </summary>
    public class JsonSerializationByteBuilder : JsonSerializationBuilderGeneric<byte>
    {
        /// <summary>
        /// The JSON object being built up.
        /// </summary>
        public JsonObject JsonObject
        {
            // Built on the first read and cached. Later reads return that same instance even if
            // entries were added afterwards.
            get
            {
                if (jsonDictionary == null)
                {
                    jsonDictionary = new JsonObject(_dictionary);
                }
                return jsonDictionary;
            }
        }

        /// <summary>
        /// Create a JsonSerializationByteBuilder, initialized with a given dictionary.
        /// </summary>
        /// <param name="dictionary"></param>
        public JsonSerializationByteBuilder(IDictionary<byte, JsonObject> dictionary) : base(dictionary)
        {
            // False is also the field's default. It gives byte-keyed writers precedence in
            // SerializeObject.
            _preferStringSerialization = false;
        }
    }

    /// <summary>
    /// Helper class that buils a fluent hierarchy from JSON serializable objects. This class will
    /// remove empty elements unless explicitly requested to not do so. Each is added with
    /// AddEntry (which can be expensive or requirea default for comparison) or AddEntryForce (which will be
    /// added unconditionally). The property JsonObject of a derived builder should be read when complete to return the
    /// resulting JsonObject.
    /// 
    /// Key is the key type, for this object, but likely to be either string, or byte, though the flexibility is there.
    /// </summary>
    public class JsonSerializationBuilderGeneric<Key>
    {
        /// <summary>
        /// The dictionary this builder is building.
        /// </summary>
        public IDictionary<Key, JsonObject> Dictionary
        {
            get
            {
                return _dictionary;
            }
        }

        protected IDictionary<Key, JsonObject> _dictionary;
        protected bool _preferStringSerialization;

        /// <summary>
        /// The JSON object being built up.
        /// </summary>
        protected JsonObject jsonDictionary;

        /// <summary>
        /// Create a JsonSerializationBuilder, initialized with a given dictionary.
        /// </summary>
        /// <param name="dictionary"></param>
        public JsonSerializationBuilderGeneric(IDictionary<Key, JsonObject> dictionary)
        {
            // The dictionary is kept, not copied, so every entry lands in the caller's instance.
            // All additions go through IDictionary.Add, so a key already present throws rather
            // than being overwritten. A skipped AddEntry never touches the dictionary. A null
            // dictionary is accepted here but fails on the first addition.
            _dictionary = dictionary;
        }

        #region Serialization of various base JSON types.
        #region Bool
        /// <summary>
        /// Force the addition of a boolean to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, bool value)
        {
            _dictionary.Add(key, new JsonObject(value));

            return this;
        }

        /// <summary>
        /// Add a boolean to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, bool value, bool defaultValue = false)
        {
            // With the false default only true is written. Pass true as defaultValue to write only
            // false.
            if (value != defaultValue)
            {
                _dictionary.Add(key, new JsonObject(value));
            }
            return this;
        }

        /// <summary>
        /// Force the addition of a boolean to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, bool? value)
        {
            if (!value.HasValue)
            {
                // A missing bool is stored through the parameterless JsonObject constructor. The
                // other nullable overloads in this class use JsonObject((string)null) instead.
                _dictionary.Add(key, new JsonObject());
            }
            else
            {
                AddEntryForce(key, value.Value);
            }

            return this;
        }

        /// <summary>
        /// Add a boolean to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, bool? value, bool? defaultValue = null)
        {
            // Lifted comparison: null matches only null, so false against the null default is
            // added as false.
            if (value != defaultValue)
            {
                AddEntryForce(key, value);
            }
            return this;
        }
        #endregion

        #region Int / long   (byte)
        /// <summary>
        /// Force the addition of a byte to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, byte value)
        {
            // Integer types narrower than ulong are widened to long, which holds all their values.
            _dictionary.Add(key, new JsonObject((long)value));

            return this;
        }

        /// <summary>
        /// Add a byte to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, byte value, byte defaultValue = 0)
        {
            if (value != defaultValue)
            {
                _dictionary.Add(key, new JsonObject((long)value));
            }
            return this;
        }

        /// <summary>
        /// Force the addition of a byte to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, byte? value)
        {
            if (!value.HasValue)
            {
                _dictionary.Add(key, new JsonObject((string)null));
            }
            else
            {
                AddEntryForce(key, value.Value);
            }

            return this;
        }

        /// <summary>
        /// Add a byte to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, byte? value, byte? defaultValue = null)
        {
            // The casts to int? compare the values numerically with lifted semantics, so null
            // matches only null. A value of 0 against the null default is added as 0. A null value
            // against a default of 0 is added as a null entry.
            if ((int?)value != (int?)defaultValue)
            {
                AddEntryForce(key, value);
            }
            return this;
        }
        #endregion

        #region Int / long   (sbyte)
        /// <summary>
        /// Force the addition of an sbyte to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, sbyte value)
        {
            _dictionary.Add(key, new JsonObject((long)value));

            return this;
        }

        /// <summary>
        /// Add an sbyte to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, sbyte value, sbyte defaultValue = 0)
        {
            if (value != defaultValue)
            {
                _dictionary.Add(key, new JsonObject((long)value));
            }
            return this;
        }

        /// <summary>
        /// Force the addition of an sbyte to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, sbyte? value)
        {
            if (!value.HasValue)
            {
                _dictionary.Add(key, new JsonObject((string)null));
            }
            else
            {
                AddEntryForce(key, value.Value);
            }

            return this;
        }

        /// <summary>
        /// Add an sbyte to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, sbyte? value, sbyte? defaultValue = null)
        {
            // As for byte?: null matches only null, so 0 against the null default is added as 0.
            if ((int?)value != (int?)defaultValue)
            {
                AddEntryForce(key, value);
            }
            return this;
        }
        #endregion

        #region Int / long   (short)
        /// <summary>
        /// Force the addition of a short to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, short value)
        {
            _dictionary.Add(key, new JsonObject((long)value));

            return this;
        }

        /// <summary>
        /// Add a short to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, short value, short defaultValue = 0)
        {
            if (value != defaultValue)
            {
                _dictionary.Add(key, new JsonObject((long)value));
            }
            return this;
        }

        /// <summary>
        /// Force the addition of a short to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, short? value)
        {
            if (!value.HasValue)
            {
                _dictionary.Add(key, new JsonObject((string)null));
            }
            else
            {
                AddEntryForce(key, value.Value);
            }

            return this;
        }

        /// <summary>
        /// Add a short to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, short? value, short? defaultValue = null)
        {
            // As for byte?: null matches only null, so 0 against the null default is added as 0.
            if ((int?)value != (int?)defaultValue)
            {
                AddEntryForce(key, value);
            }
            return this;
        }
        #endregion

        #region Int / long   (ushort)
        /// <summary>
        /// Force the addition of a ushort to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, ushort value)
        {
            _dictionary.Add(key, new JsonObject((long)value));

            return this;
        }

        /// <summary>
        /// Add a ushort to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, ushort value, ushort defaultValue = 0)
        {
            if (value != defaultValue)
            {
                _dictionary.Add(key, new JsonObject((long)value));
            }
            return this;
        }

        /// <summary>
        /// Force the addition of a ushort to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, ushort? value)
        {
            if (!value.HasValue)
            {
                _dictionary.Add(key, new JsonObject((string)null));
            }
            else
            {
                AddEntryForce(key, value.Value);
            }

            return this;
        }

        /// <summary>
        /// Add a ushort to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, ushort? value, ushort? defaultValue = null)
        {
            // As for byte?: null matches only null, so 0 against the null default is added as 0.
            if ((int?)value != (int?)defaultValue)
            {
                AddEntryForce(key, value);
            }
            return this;
        }
        #endregion

        #region Int / long  (int)
        /// <summary>
        /// Force the addition of an int to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, int value)
        {
            _dictionary.Add(key, new JsonObject((long)value));

            return this;
        }

        /// <summary>
        /// Add an int to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, int value, int defaultValue = 0)
        {
            // With the 0 default a zero is omitted, while AddEntry(key, 0, 5) adds 0.
            if (value != defaultValue)
            {
                _dictionary.Add(key, new JsonObject((long)value));
            }
            return this;
        }
        /// <summary>
        /// Force the addition of an int to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, int? value)
        {
            if (!value.HasValue)
            {
                _dictionary.Add(key, new JsonObject((string)null));
            }
            else
            {
                AddEntryForce(key, value.Value);
            }

            return this;
        }

        /// <summary>
        /// Add an int to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, int? value, int? defaultValue = null)
        {
            // Lifted comparison: null matches only null, so 0 against the null default is added as
            // 0, and null against 0 is added as a null entry.
            if (value != defaultValue)
            {
                AddEntryForce(key, value);
            }
            return this;
        }
        #endregion

        #region Int / long   (uint)
        /// <summary>
        /// Force the addition of a uint to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, uint value)
        {
            // Every uint fits in a long, e.g. 4294967295 stays 4294967295 after the cast.
            _dictionary.Add(key, new JsonObject((long)value));

            return this;
        }

        /// <summary>
        /// Add a uint to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, uint value, uint defaultValue = 0)
        {
            if (value != defaultValue)
            {
                _dictionary.Add(key, new JsonObject((long)value));
            }
            return this;
        }
        /// <summary>
        /// Force the addition of a uint to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, uint? value)
        {
            if (!value.HasValue)
            {
                _dictionary.Add(key, new JsonObject((string)null));
            }
            else
            {
                AddEntryForce(key, value.Value);
            }

            return this;
        }

        /// <summary>
        /// Add a uint to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, uint? value, uint? defaultValue = null)
        {
            if (value != defaultValue)
            {
                AddEntryForce(key, value);
            }
            return this;
        }
        #endregion

        #region Int / long   (long)
        /// <summary>
        /// Force the addition of a long to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, long value)
        {
            _dictionary.Add(key, new JsonObject(value));

            return this;
        }

        /// <summary>
        /// Add a long to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, long value, long defaultValue = 0)
        {
            if (value != defaultValue)
            {
                _dictionary.Add(key, new JsonObject(value));
            }
            return this;
        }
        /// <summary>
        /// Force the addition of a long to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, long? value)
        {
            if (!value.HasValue)
            {
                _dictionary.Add(key, new JsonObject((string)null));
            }
            else
            {
                AddEntryForce(key, value.Value);
            }

            return this;
        }

        /// <summary>
        /// Add a long to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, long? value, long? defaultValue = null)
        {
            if (value != defaultValue)
            {
                AddEntryForce(key, value);
            }
            return this;
        }
        #endregion

        #region Int / long   (ulong)
        /// <summary>
        /// Force the addition of a ulong to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, ulong value)
        {
            // ulong is passed without the long cast used for narrower types. An unchecked cast
            // would wrap values above long.MaxValue, e.g. 18446744073709551615 would become -1.
            _dictionary.Add(key, new JsonObject(value));

            return this;
        }

        /// <summary>
        /// Add a ulong to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, ulong value, ulong defaultValue = 0)
        {
            if (value != defaultValue)
            {
                _dictionary.Add(key, new JsonObject(value));
            }
            return this;
        }
        /// <summary>
        /// Force the addition of a ulong to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, ulong? value)
        {
            if (!value.HasValue)
            {
                _dictionary.Add(key, new JsonObject((string)null));
            }
            else
            {
                AddEntryForce(key, value.Value);
            }

            return this;
        }

        /// <summary>
        /// Add a ulong to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, ulong? value, ulong? defaultValue = null)
        {
            if (value != defaultValue)
            {
                AddEntryForce(key, value);
            }
            return this;
        }
        #endregion

        #region Float / Double  (single)
        /// <summary>
        /// Force the addition of a float to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, float value)
        {
            _dictionary.Add(key, new JsonObject(value));

            return this;
        }

        /// <summary>
        /// Add a float to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, float value, float defaultValue = 0)
        {
            // NaN is unequal to everything, itself included, so a NaN value is always added even
            // against a NaN default. 0 and -0 compare equal, so -0 is omitted against the 0
            // default.
            if (value != defaultValue)
            {
                _dictionary.Add(key, new JsonObject(value));
            }
            return this;
        }

        /// <summary>
        /// Force the addition of a float to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, float? value)
        {
            if (!value.HasValue)
            {
                _dictionary.Add(key, new JsonObject((string)null));
            }
            else
            {
                AddEntryForce(key, (float)value.Value);
            }

            return this;
        }

        /// <summary>
        /// Add a float to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, float? value, float? defaultValue = null)
        {
            // This is a lifted comparison, so null matches only null. A value of 0 against the
            // null default is added as 0, and NaN is added even against a NaN default.
            if (value != defaultValue)
            {
                AddEntryForce(key, value);
            }
            return this;
        }
        #endregion

        #region Float / Double  (double)
        /// <summary>
        /// Force the addition of a double to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, double value)
        {
            _dictionary.Add(key, new JsonObject(value));

            return this;
        }

        /// <summary>
        /// Add a double to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, double value, double defaultValue = 0)
        {
            // Same rules as for float: NaN is always added, even against a NaN default, and -0.0
            // is omitted against the 0 default.
            if (value != defaultValue)
            {
                _dictionary.Add(key, new JsonObject(value));
            }
            return this;
        }

        /// <summary>
        /// Force the addition of a double to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, double? value)
        {
            if (!value.HasValue)
            {
                _dictionary.Add(key, new JsonObject((string)null));
            }
            else
            {
                AddEntryForce(key, (double)value.Value);
            }

            return this;
        }

        /// <summary>
        /// Add a double to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, double? value, double? defaultValue = null)
        {
            // This is a lifted comparison, so null matches only null. A value of 0 against the
            // null default is added as 0, and NaN is added even against a NaN default.
            if (value != defaultValue)
            {
                AddEntryForce(key, value);
            }
            return this;
        }
        #endregion

        #region String
        /// <summary>
        /// Force the addition of a string to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will cause the key/value
        /// pair to be omitted from the object hierarchy.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, string value)
        {
            // A null string is still added here, stored as JsonObject((string)null). Only AddEntry
            // with a null default leaves it out.
            _dictionary.Add(key, new JsonObject(value));

            return this;
        }

        /// <summary>
        /// Add a string to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will cause the key/value
        /// pair to be omitted from the object hierarchy.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, string value, string defaultValue = null)
        {
            // Strings compare with string.Equals, which is ordinal and case-sensitive. "" against
            // the null default is added, and "A" against "a" is added. Null against a null default
            // is omitted.
            if (AreObjectsDifferent(value, defaultValue))
            {
                _dictionary.Add(key, new JsonObject(value));
            }
            return this;
        }
        #endregion

        #region DateTime / TimeSpan
        /// <summary>
        /// Force the addition of a DateTime to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will cause the key/value
        /// pair to be omitted from the object hierarchy.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, DateTime value)
        {
            _dictionary.Add(key, new JsonObject(value));

            return this;
        }

        /// <summary>
        /// Add a DateTime to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will cause the key/value
        /// pair to be omitted from the object hierarchy.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, DateTime value, DateTime defaultValue = default(DateTime))
        {
            // DateTime equality compares ticks only and ignores Kind, so a Utc and a Local value
            // with the same ticks count as equal. The default, default(DateTime), is
            // DateTime.MinValue, which is omitted unless another default is given.
            if (value != defaultValue)
            {
                _dictionary.Add(key, new JsonObject(value));
            }
            return this;
        }

        /// <summary>
        /// A DateTime as text in the given format, added only if that text differs from defaultValue.
        /// </summary>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, DateTime value, string defaultValue, DateTimeUtility.Format format)
        {
            // The comparison is on the formatted text, and the entry is stored as a string rather
            // than as a DateTime. Two DateTimes that format to the same text count as equal. A
            // null defaultValue never matches non-null text, so the entry is then added.
            return AddEntry(key, value.GetString(format), defaultValue);
        }

        /// <summary>
        /// Force the addition of a DateTime to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will cause the key/value
        /// pair to be omitted from the object hierarchy.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, DateTime? value)
        {
            if (!value.HasValue)
            {
                _dictionary.Add(key, new JsonObject((string)null));
            }
            else
            {
                AddEntryForce(key, value.Value);
            }

            return this;
        }

        /// <summary>
        /// Add a DateTime to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will cause the key/value
        /// pair to be omitted from the object hierarchy.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, DateTime? value, DateTime? defaultValue = null)
        {
            if (value != defaultValue)
            {
                AddEntryForce(key, value);
            }
            return this;
        }

        /// <summary>
        /// Force the addition of a TimeSpan to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will cause the key/value
        /// pair to be omitted from the object hierarchy.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, TimeSpan value)
        {
            _dictionary.Add(key, new JsonObject(value));

            return this;
        }

        /// <summary>
        /// Add a TimeSpan to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will cause the key/value
        /// pair to be omitted from the object hierarchy.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, TimeSpan value, TimeSpan defaultValue = default(TimeSpan))
        {
            // default(TimeSpan) is TimeSpan.Zero, so a zero duration is omitted unless another
            // default is given.
            if (value != defaultValue)
            {
                _dictionary.Add(key, new JsonObject(value));
            }
            return this;
        }

        /// <summary>
        /// Force the addition of a TimeSpan to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will cause the key/value
        /// pair to be omitted from the object hierarchy.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, TimeSpan? value)
        {
            if (!value.HasValue)
            {
                _dictionary.Add(key, new JsonObject((string)null));
            }
            else
            {
                AddEntryForce(key, value.Value);
            }

            return this;
        }

        /// <summary>
        /// Add a TimeSpan to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will cause the key/value
        /// pair to be omitted from the object hierarchy.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, TimeSpan? value, TimeSpan? defaultValue = null)
        {
            if (value != defaultValue)
            {
                AddEntryForce(key, value);
            }
            return this;
        }
        #endregion

        #region IP Address
        /// <summary>
        /// Force the addition of an IP address to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will cause the key/value
        /// pair to be omitted from the object hierarchy.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, IPAddress value)
        {
            _dictionary.Add(key, new JsonObject(value));

            return this;
        }

        /// <summary>
        /// Add an IP address to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will cause the key/value
        /// pair to be omitted from the object hierarchy.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, IPAddress value, IPAddress defaultValue = null)
        {
            // IPAddress defines no equality operator, so != compares references. An address equal
            // to defaultValue but held in a different instance is still added. A null value
            // against the null default is omitted.
            if (value != defaultValue)
            {
                _dictionary.Add(key, new JsonObject(value));
            }
            return this;
        }

        /// <summary>
        /// Force the addition of an IP address to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will cause the key/value
        /// pair to be omitted from the object hierarchy.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, IPAddressStruct value)
        {
            _dictionary.Add(key, new JsonObject(value));

            return this;
        }

        /// <summary>
        /// Add an IP address to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will cause the key/value
        /// pair to be omitted from the object hierarchy.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, IPAddressStruct value, IPAddressStruct defaultValue = default(IPAddressStruct))
        {
            if (!value.Equals(defaultValue))
            {
                _dictionary.Add(key, new JsonObject(value));
            }
            return this;
        }

        /// <summary>
        /// Force the addition of an IP address to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will cause the key/value
        /// pair to be omitted from the object hierarchy.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, IPAddressStruct? value)
        {
            // A missing address is stored as JsonObject((string)null), like the other nullable
            // overloads.
            _dictionary.Add(key, value.HasValue ? new JsonObject(value.Value) : new JsonObject((string)null));

            return this;
        }

        /// <summary>
        /// Add an IP address to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will cause the key/value
        /// pair to be omitted from the object hierarchy.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, IPAddressStruct? value, IPAddressStruct? defaultValue = null)
        {
            if (!ObjectUtility.Equals(value, defaultValue))
            {
                AddEntryForce(key, value);
            }
            return this;
        }
        #endregion

        #region Byte[]
        /// <summary>
        /// Force the addition of a byte array to the dictionary using the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, byte[] value)
        {
            // A null array is still added, stored as JsonObject((byte[])null).
            _dictionary.Add(key, new JsonObject(value));
            return this;
        }

        /// <summary>
        /// Add an Byte[] to the dictionary only if it's non-default with the specified key value.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, byte[] value, byte[] defaultValue = null)
        {
            // && binds tighter than ||, so this is true exactly when one of the two arrays is
            // null. When both are null it stays false and nothing is added.
            bool hasDifferences = value == null && defaultValue != null || value != null && defaultValue == null;

            // Both arrays are non-null in this branch, so reading defaultValue.Length is safe.
            // Contents are compared byte by byte: {1, 2} against {1, 3} is added and {1, 2}
            // against {1, 2} is omitted. An empty array is omitted against an empty default but
            // added against the null default.
            if (!hasDifferences && value != null)
            {
                int valueCount = value.Length;
                if (value.Length == defaultValue.Length)
                {
                    // The loop keeps scanning after the first mismatch; the outcome is the same as
                    // stopping there.
                    for (int i = 0; i < valueCount; ++i)
                    {
                        if (value[i] != defaultValue[i])
                        {
                            hasDifferences = true;
                        }
                    }
                }
                else
                {
                    hasDifferences = true;
                }
            }

            if (hasDifferences)
            {
                _dictionary.Add(key, new JsonObject(value));
            }
            return this;
        }
        #endregion
        #endregion


        #region Serialization of dictionary (subdictionary) and collection objects.
        #region Dictionary
        /// <summary>
        /// Force the addition of a dictionary implementing IJsonWriterDictionary to the subhierarchy.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will be indicated as such in the
        /// object hierarchy.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, IJsonWriterDictionary value)
        {
            // A null writer is stored through the dictionary constructor with a null dictionary.
            // AddEntryJsonForce stores a null writer through the list constructor instead.
            IDictionary<string, JsonObject> subDictionary = null;
            if (value != null)
            {
                // DictionaryCapacity only presizes the dictionary; Write may still add more
                // entries. A negative capacity makes the Dictionary constructor throw
                // ArgumentOutOfRangeException.
                subDictionary = new Dictionary<string, JsonObject>(value.DictionaryCapacity);
                value.Write(subDictionary);
            }

            _dictionary.Add(key, new JsonObject(subDictionary));

            return this;
        }

        /// <summary>
        /// Add a dictionary implementing IJsonWriterDictionary to the subhierarchy, only if
        /// it is non-default.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will be indicated as such in the
        /// object hierarchy.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, IJsonWriterDictionary value, IJsonWriterDictionary defaultValue = null)
        {
            // Writers compare with Equals; the writer is not run to compare contents. Unless the
            // type overrides Equals, only the very instance passed as defaultValue is omitted.
            if (AreObjectsDifferent(value, defaultValue))
            {
                AddEntryForce(key, value);
            }
            return this;
        }

        /// <summary>
        /// Add a dictionary implementing IJsonWriterDictionary to the subhierarchy, only if
        /// it is non-default.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will be indicated as such in the
        /// object hierarchy.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryDictionary(Key key, IJsonWriterDictionary value, IJsonWriterDictionary defaultValue = null)
        {
            // Behaves exactly like AddEntry for IJsonWriterDictionary: same comparison, same
            // stored form.
            if (AreObjectsDifferent(value, defaultValue))
            {
                AddEntryForce(key, value);
            }
            return this;
        }

        /// <summary>
        /// Force the addition of a dictionary implementing IJsonWriterByteDictionary to the subhierarchy.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will be indicated as such in the
        /// object hierarchy.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, IJsonWriterByteDictionary value)
        {
            IDictionary<byte, JsonObject> subDictionary = null;
            if (value != null)
            {
                subDictionary = new Dictionary<byte, JsonObject>(value.DictionaryCapacity);
                value.Write(subDictionary);
            }

            _dictionary.Add(key, new JsonObject(subDictionary));

            return this;
        }

        /// <summary>
        /// Add a dictionary implementing IJsonWriterByteDictionary to the subhierarchy, only if
        /// it is non-default.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will be indicated as such in the
        /// object hierarchy.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, IJsonWriterByteDictionary value, IJsonWriterByteDictionary defaultValue = null)
        {
            if (AreObjectsDifferent(value, defaultValue))
            {
                AddEntryForce(key, value);
            }
            return this;
        }
        #endregion


        #region IJsonWriter
        /// <summary>
        /// Force the addition of a JsonObject implementing IJsonWriter to the subhierarchy.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will be indicated as such in the
        /// object hierarchy.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryJsonForce(Key key, IJsonWriter value)
        {
            JsonObject subJson;
            if (value != null)
            {
                // The writer supplies the whole JsonObject, and whatever it assigns, null
                // included, is stored as is.
                value.Write(out subJson);
            }
            else
            {
                // A null writer is stored through the list constructor with a null list. This
                // holds for all three AddEntryJsonForce overloads, including the dictionary ones.
                subJson = new JsonObject((IList<JsonObject>)null);
            }

            _dictionary.Add(key, subJson);

            return this;
        }

        /// <summary>
        /// Force the addition of a dictionary implementing IJsonWriterDictionary to the subhierarchy as
        /// a JSON object itself (as opposed to a dictionary nested byte a JSON object).
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will be indicated as such in the
        /// object hierarchy.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryJsonForce(Key key, IJsonWriterDictionary value)
        {
            JsonObject subJson;
            if (value != null)
            {
                // Unlike AddEntryForce for the same interface, this dictionary starts without a
                // capacity hint. The stored object is otherwise built the same way; the two paths
                // differ in how a null writer is represented.
                Dictionary<string, JsonObject> subDictionary = new Dictionary<string, JsonObject>();
                value.Write(subDictionary);

                subJson = new JsonObject(subDictionary);
            }
            else
            {
                subJson = new JsonObject((IList<JsonObject>)null);
            }

            _dictionary.Add(key, subJson);

            return this;
        }

        /// <summary>
        /// Force the addition of a dictionary implementing IJsonWriterByteDictionary to the subhierarchy as
        /// a JSON object itself (as opposed to a dictionary nested byte a JSON object).
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will be indicated as such in the
        /// object hierarchy.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryJsonForce(Key key, IJsonWriterByteDictionary value)
        {
            JsonObject subJson;
            if (value != null)
            {
                Dictionary<byte, JsonObject> subDictionary = new Dictionary<byte, JsonObject>();
                value.Write(subDictionary);

                subJson = new JsonObject(subDictionary);
            }
            else
            {
                subJson = new JsonObject((IList<JsonObject>)null);
            }

            _dictionary.Add(key, subJson);

            return this;
        }

        /// <summary>
        /// Add a JsonObject implementing IJsonWriter to the subhierarchy.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will be indicated as such in the
        /// object hierarchy.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryJson(Key key, IJsonWriter value, IJsonWriter defaultValue = null)
        {
            // Compared with Equals, so without an override only the same instance as defaultValue
            // is omitted.
            if (AreObjectsDifferent(value, defaultValue))
            {
                AddEntryJsonForce(key, value);
            }
            return this;
        }

        /// <summary>
        /// Add a dictionary implementing IJsonWriterDictionary to the subhierarchy as
        /// a JSON object itself (as opposed to a dictionary nested byte a JSON object).
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will be indicated as such in the
        /// object hierarchy.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryJsonDictionary(Key key, IJsonWriterDictionary value, IJsonWriterDictionary defaultValue = null)
        {
            if (AreObjectsDifferent(value, defaultValue))
            {
                AddEntryJsonForce(key, value);
            }
            return this;
        }

        /// <summary>
        /// Add a dictionary implementing IJsonWriterByteDictionary to the subhierarchy as
        /// a JSON object itself (as opposed to a dictionary nested byte a JSON object).
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will be indicated as such in the
        /// object hierarchy.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryJsonByteDictionary(Key key, IJsonWriterByteDictionary value, IJsonWriterByteDictionary defaultValue = null)
        {
            if (AreObjectsDifferent(value, defaultValue))
            {
                AddEntryJsonForce(key, value);
            }
            return this;
        }
        #endregion

        #region Collection
        /// <summary>
        /// Force the addition of a collection objects (exact structure of the contents is ignored
        /// up to serialization). This method call will add a list of objects, serializing them
        /// with the same mechanism as SerializeObject (see SerializeObject for information on object serialization).
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will be indicated as such in the
        /// object hierarchy.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, ICollection value)
        {
            // A non-generic IDictionary is also an ICollection, so it must be checked first. It is
            // then written as a nested object with text keys rather than as a list. A null value
            // fails this test and is stored through the list constructor below.
            IDictionary valueAsDictionary = value as IDictionary;
            if (valueAsDictionary != null)
            {
                return AddEntryDictionary(key, valueAsDictionary);
            }
            else if (value == null || value is IList<JsonObject>)
            {
                // An IList<JsonObject> is handed to JsonObject as is, with no per-item
                // serialization.
                _dictionary.Add(key, new JsonObject((IList<JsonObject>)value));
            }
            else
            {
                // The list is filled completely before the Add. If SerializeObject throws for any
                // element, the builder's dictionary is left without this key.
                List<JsonObject> jsonList = new List<JsonObject>();
                foreach (object listItem in (ICollection)value)
                {
                    jsonList.Add(SerializeObject(listItem));
                }
                _dictionary.Add(key, new JsonObject(jsonList));
            }

            return this;
        }

        /// <summary>
        /// Add a collection objects to the subhierarchy, only if the entry is non-default (exact
        /// structure of the contents is ignored up to serialization).
        /// This method call will add a list of objects, serializing them
        /// with the same mechanism as SerializeObject (see SerializeObject for information on object serialization).
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will be indicated as such in the
        /// object hierarchy.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, ICollection value, ICollection defaultValue = null)
        {
            // Collections compare with Equals, which for arrays and List<T> is reference identity.
            // A new empty list against an empty default list is therefore still added.
            if (AreObjectsDifferent(value, defaultValue))
            {
                AddEntryForce(key, value);
            }
            return this;
        }

        /// <summary>
        /// Force the addition of a collection objects (exact structure of the contents is ignored
        /// up to serialization). This method call will add a list of objects, serializing them
        /// with the same mechanism as SerializeObject (see SerializeObject for information on object serialization).
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="dictionary">The value to add. Note that a null value will be indicated as such in the
        /// object hierarchy.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryAsListForce<TKey, TValue>(Key key, IDictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null)
            {
                // A null dictionary is stored through the list constructor, matching how a null
                // ICollection is stored.
                _dictionary.Add(key, new JsonObject((IList<JsonObject>)dictionary));
            }
            else
            {
                int count = dictionary.Count;
                // Keys and values are interleaved in one flat list, so the capacity is twice the
                // entry count. For example, {"a": 1, "b": 2} becomes ["a", 1, "b", 2], in the
                // dictionary's enumeration order. A count above 1073741823 makes the shifted
                // capacity negative, and the List constructor then throws.
                IList<JsonObject> jsonList = new List<JsonObject>(count << 1);

                foreach (KeyValuePair<TKey, TValue> kvp in dictionary)
                {
                    // Each key and value goes through SerializeObject, so both must be types it
                    // accepts. An unsupported one throws before anything is added for this key.
                    jsonList.Add(SerializeObject(kvp.Key));
                    jsonList.Add(SerializeObject(kvp.Value));
                }
                _dictionary.Add(key, new JsonObject(jsonList));
            }
            return this;
        }

        /// <summary>
        /// Add a collection objects to the subhierarchy, only if the entry is non-default (exact
        /// structure of the contents is ignored up to serialization).
        /// This method call will add a list of objects, serializing them
        /// with the same mechanism as SerializeObject (see SerializeObject for information on object serialization).
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will be indicated as such in the
        /// object hierarchy.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryAsList<TKey, TValue>(Key key, IDictionary<TKey, TValue> value, IDictionary<TKey, TValue> defaultValue = null)
        {
            // Dictionaries compare with Equals, which for Dictionary<TKey, TValue> is reference
            // identity. Equal contents held in different instances still count as different and
            // are added.
            if (AreObjectsDifferent(value, defaultValue))
            {
                AddEntryAsListForce(key, value);
            }
            return this;
        }

        /// <summary>
        /// Force the addition of a dictionary as a sub-dictionary.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will cause the key/value
        /// pair to be omitted from the object hierarchy.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryDictionary(Key key, IDictionary value)
        {
            if (value == null || value is IDictionary<string, JsonObject>)
            {
                // An IDictionary<string, JsonObject> is passed through without per-entry
                // serialization. A null value here is stored through the dictionary constructor,
                // unlike a null ICollection, which uses the list constructor.
                _dictionary.Add(key, new JsonObject((IDictionary<string, JsonObject>)value));
            }
            else
            {
                Dictionary<string, JsonObject> valueAsDictionary = new Dictionary<string, JsonObject>(value.Count);

                foreach (DictionaryEntry entry in value)
                {
                    // Keys become text through ToString, so distinct keys with the same text
                    // collide and Add throws ArgumentException, e.g. the int 1 and the string "1".
                    // Non-integer numeric keys format with the current culture, so 1.5 may become
                    // "1,5".
                    valueAsDictionary.Add(entry.Key.ToString(), SerializeObject(entry.Value));
                }
                _dictionary.Add(key, new JsonObject(valueAsDictionary));
            }

            return this;
        }

        /// <summary>
        /// Force the addition of a JsonObject to the subdictionary.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will cause the key/value
        /// pair to be omitted from the object hierarchy.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, JsonObject value)
        {
            // The value is stored without inspection. A null value is added as a null entry under
            // the key, not left out.
            _dictionary.Add(key, value);

            return this;
        }

        /// <summary>
        /// Add a JsonObject to the subdictionary.
        /// </summary>
        /// <param name="key">The key value of the entry.</param>
        /// <param name="value">The value to add. Note that a null value will cause the key/value
        /// pair to be omitted from the object hierarchy.</param>
        /// <param name="defaultValue">The default value of this entry. If the value is equal to the default it will not be added.</param>
        public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, JsonObject value, JsonObject defaultValue = null)
        {
            if (AreObjectsDifferent(value, defaultValue))
            {
                // Compared with Equals, as defined by JsonObject; a null value against a non-null
                // default is added as a null entry.
                _dictionary.Add(key, value);
            }
            return this;
        }
        #endregion
        #endregion


        #region Utility
        /// <summary>
        /// Serialize the given object into a JsonObject, assuming it is serializable as is or
        /// implements IJsonWriter.
        /// </summary>
        /// <param name="value">Value to serialize.</param>
        /// <returns>Value serialized into a JsonObject.</returns>
        /// <exception cref="JsonSerializationBuilderException">Thrown when the given object is not JSON serializable
        /// or does not implement IJsonWriter.</exception>
        private JsonObject SerializeObject(object value)
        {
            // Null elements inside collections and dictionaries become JsonObject((string)null),
            // the same form the nullable AddEntryForce overloads use.
            if (value == null)
            {
                return new JsonObject((string)null);
            }

            // When _preferStringSerialization is set, as in JsonSerializationBuilder, a value
            // implementing both IJsonWriterDictionary and IJsonWriterByteDictionary is written
            // with string keys. Otherwise the byte-keyed check below wins. A value implementing
            // only one of the two interfaces gets the same result in either builder.
            if (_preferStringSerialization && value is IJsonWriterDictionary)
            {
                IDictionary<string, JsonObject> subDictionary = new Dictionary<string, JsonObject>();
                ((IJsonWriterDictionary)value).Write(subDictionary);

                return new JsonObject(subDictionary);
            }
            else
            {
                if (value is IJsonWriterByteDictionary)
                {
                    IDictionary<byte, JsonObject> subDictionary = new Dictionary<byte, JsonObject>();
                    ((IJsonWriterByteDictionary)value).Write(subDictionary);

                    return new JsonObject(subDictionary);
                }
            }

            {
                IJsonWriterDictionary valueAsIJsonWriterDictionary = value as IJsonWriterDictionary;
                if (valueAsIJsonWriterDictionary != null)
                {
                    Dictionary<string, JsonObject> subDictionary = new Dictionary<string, JsonObject>();
                    valueAsIJsonWriterDictionary.Write(subDictionary);

                    return new JsonObject(subDictionary);
                }
            }

            {
                // IJsonWriter is tested after both dictionary interfaces. A type that implements a
                // dictionary writer and IJsonWriter is therefore always written through its
                // dictionary Write, never through IJsonWriter.Write.
                IJsonWriter valueAsIJsonWriter = value as IJsonWriter;
                if (valueAsIJsonWriter != null)
                {
                    JsonObject JsonValue;
                    valueAsIJsonWriter.Write(out JsonValue);

                    return JsonValue;
                }
            }

            // Strings must be caught here, because none of the type-code branches below handles
            // TypeCode.String.
            if (value is string)
            {
                return new JsonObject((string)value);
            }

            if (value is DateTime)
            {
                DateTime converted = (DateTime)value;
                return new JsonObject(converted);
            }

            if (value is TimeSpan)
            {
                TimeSpan converted = (TimeSpan)value;
                return new JsonObject(converted);
            }

            // Only dictionaries already mapping strings to JsonObject pass through; other nested
            // dictionaries are not expanded here and end in the exception below.
            if (value is IDictionary<string, JsonObject>)
            {
                return new JsonObject((IDictionary<string, JsonObject>)value);
            }

            // Only lists already holding JsonObject pass through. Any other nested collection,
            // such as a List<int> inside a collection, is not expanded and ends in the exception
            // below.
            if (value is IList<JsonObject>)
            {
                return new JsonObject((IList<JsonObject>)value);
            }

            // Type.GetTypeCode reports an enum as its underlying integer type, so enum values
            // reach the integer branches below and are written as numbers, e.g. a member with
            // value 3 becomes 3. Decimal, Guid, byte[], IPAddress and any other type not tested
            // above fall through to the exception.
            TypeCode typeCode = Type.GetTypeCode(value.GetType());
            if (typeCode == TypeCode.Boolean)
            {
                return new JsonObject(Convert.ToBoolean(value));
            }

            // UInt64 is handled before the integer group so that large values never reach
            // Convert.ToInt64. That call throws OverflowException for anything above
            // long.MaxValue, e.g. 18446744073709551615.
            if (typeCode == TypeCode.UInt64)
            {
                return new JsonObject(Convert.ToUInt64(value));
            }

            if (typeCode == TypeCode.Byte || typeCode == TypeCode.Int16 || typeCode == TypeCode.Int32 ||
                typeCode == TypeCode.Int64 || typeCode == TypeCode.SByte || typeCode == TypeCode.UInt16 ||
                typeCode == TypeCode.UInt32 || typeCode == TypeCode.UInt64)
            {
                return new JsonObject(Convert.ToInt64(value));
            }

            if (typeCode == TypeCode.Single || typeCode == TypeCode.Double)
            {
                // Single values are widened to double, so 0.1f is stored as 0.100000001490116...,
                // not 0.1.
                return new JsonObject(Convert.ToDouble(value));
            }

            if (typeCode == TypeCode.Char)
            {
                char convertedChar = Convert.ToChar(value);
                // A char becomes a one-character string, e.g. 'x' becomes "x".
                return new JsonObject(new string(convertedChar, 1));
            }

            // Only the type's short name appears in the message, without namespace or generic
            // arguments, e.g. List`1 for a List<int>.
            throw new JsonSerializationBuilderException(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "Unable to serialize class {0}. It is not a simple type and does not implement IJsonDictionaryWriter or IJsonWriter.", value.GetType().Name));
        }

        /// <summary>
        /// Compare two objects – really will work with anything implemented Equals.
        /// If they are not the same type they are considered different.
        /// </summary>
        /// <param name="object1">One of the two objects to compare.</param>
        /// <param name="object2">One of the two objects to compare.</param>
        /// <returns>true if both objects are 
        /// considered different, false if they are considered equal.</returns>
        private bool AreObjectsDifferent(object object1, object object2)
        {
            // Two nulls are equal, and null against any non-null is different; Equals is only
            // reached when both are non-null.
            if (object1 == null && object2 == null)
            {
                return false;
            }
            if ((object1 == null && object2 != null) ||
                (object2 == null && object1 != null))
            {
                return true;
            }

            // Equals is called virtually on object1, so boxed values of different types differ,
            // e.g. an int 1 against a long 1. Reference types without an Equals override compare
            // by identity.
            return !object1.Equals(object2);
        }
        #endregion
    }
}
