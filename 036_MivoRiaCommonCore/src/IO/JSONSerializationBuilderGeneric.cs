/*
 * Builds a JSON object one member at a time. Each Add call turns one .NET value into a JsonObject
 * and stores it under a key in a dictionary the caller supplies, then returns the builder so calls
 * can be chained. AddEntry overloads skip a value equal to its default and delegate or write
 * directly, while AddEntryForce overloads always write. Collections, dictionaries and
 * writer-interface values are converted element by element through SerializeObject.
 * SerializeObject picks a JsonObject form by runtime type and throws
 * JsonSerializationBuilderException for anything it cannot map. JsonSerializationByteBuilder fixes
 * the key type to byte and wraps the finished dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;

namespace MivoRia.Common.Core.IO
{
   /// <summary>
   /// Thrown by SerializeObject when a value has no JSON mapping; the message carries the value's
   /// type name.
   /// </summary>
   public class JsonSerializationBuilderException : Exception
   {
      public JsonSerializationBuilderException(string message)
         : base(message)
      {
      }
   }

   /// <summary>
   /// Key is the type of the member names in the target dictionary; the builder holds no JSON of
   /// its own and only writes into the dictionary it was given.
   /// </summary>
   public class JsonSerializationBuilderGeneric<Key>
   {
      /// <summary>
      /// Returns the same dictionary instance the Add methods write to, so reading it partway
      /// through shows the entries added so far.
      /// </summary>
      public IDictionary<Key, JsonObject> Dictionary
      {
         get { return _dictionary; }
      }

      /// <summary>
      /// Target of every Add call, held by reference rather than copied. All writes go through
      /// IDictionary.Add, which for Dictionary&lt;,&gt; throws on a key already present, so each
      /// key should be written once.
      /// </summary>
      protected IDictionary<Key, JsonObject> _dictionary;
      /// <summary>
      /// Decides which form SerializeObject uses for a value that implements both
      /// IJsonWriterDictionary and IJsonWriterByteDictionary: true gives the string-keyed form,
      /// false the byte-keyed one. It is false unless a derived class sets it.
      /// </summary>
      protected bool _preferStringSerialization;
      /// <summary>
      /// Cache slot for a derived class's wrapped result, which JsonSerializationByteBuilder fills
      /// on first read. Two AddEntryForce overloads declare a local of the same name that hides
      /// this field.
      /// </summary>
      protected JsonObject jsonDictionary;

      /// <summary>
      /// Only stores the reference, with no null check, so a null argument surfaces as a
      /// NullReferenceException on the first Add.
      /// </summary>
      public JsonSerializationBuilderGeneric(IDictionary<Key, JsonObject> dictionary)
      {
         _dictionary = dictionary;
      }

      #region Add entry methods

      /// <summary>
      /// Unconditional write: the value is stored even when it equals the type's default, and every
      /// non-nullable Force overload follows this pattern.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, bool value)
      {
         _dictionary.Add(key, new JsonObject(value));
         return this;
      }

      /// <summary>
      /// Writes only when the value differs from defaultValue. With the default of false,
      /// AddEntry(k, false) adds nothing and AddEntry(k, true) adds true. The numeric, DateTime and
      /// TimeSpan overloads apply the same test against their own zero or default.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, bool value, bool defaultValue = false)
      {
         if (value != defaultValue)
            _dictionary.Add(key, new JsonObject(value));
         
         return this;
      }
      /// <summary>
      /// A null is stored as a JsonObject from the parameterless constructor, whereas the other
      /// nullable overloads pass a null string; a non-null value is routed to the bool overload.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, bool? value)
      {
         if (value == null)
            _dictionary.Add(key, new JsonObject());
         else
            AddEntryForce(key, value.Value);

         return this;
      }

      /// <summary>
      /// Lifted comparison, where null equals only null. With defaultValue null, false is still
      /// written while null is skipped; with defaultValue false, a null value is written.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, bool? value, bool? defaultValue = null)
      {
         if (value != defaultValue)
            AddEntryForce(key, value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, byte value)
      {
         _dictionary.Add(key, new JsonObject(value));
         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, byte value, byte defaultValue = 0)
      {
         if (value != defaultValue)
            _dictionary.Add(key, new JsonObject(value));
         
         return this;
      }

      /// <summary>
      /// Null becomes a JsonObject built from a null string, otherwise the value goes through the
      /// byte overload; the other nullable numeric, DateTime and TimeSpan overloads repeat this.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, byte? value)
      {
         if (value == null)
            _dictionary.Add(key, new JsonObject((string)null));
         else
            AddEntryForce(key, value.Value);

         return this;
      }

      /// <summary>
      /// Same lifted test as the nullable bool overload, so a value of 0 under the null default is
      /// written, because 0 and null differ.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, byte? value, byte? defaultValue = null)
      {
         if (value != defaultValue)
            AddEntryForce(key, value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, sbyte value)
      {
         _dictionary.Add(key, new JsonObject(value));
         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, sbyte value, sbyte defaultValue = 0)
      {
         if (value != defaultValue)
            _dictionary.Add(key, new JsonObject(value));
         
         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, sbyte? value)
      {
         if (value == null)
            _dictionary.Add(key, new JsonObject((string)null));
         else
            AddEntryForce(key, value.Value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, sbyte? value, sbyte? defaultValue = null)
      {
         if (value != defaultValue)
            AddEntryForce(key, value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, short value)
      {
         _dictionary.Add(key, new JsonObject(value));
         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, short value, short defaultValue = 0)
      {
         if (value != defaultValue)
            _dictionary.Add(key, new JsonObject(value));
         
         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, short? value)
      {
         if (value == null)
            _dictionary.Add(key, new JsonObject((string)null));
         else
            AddEntryForce(key, value.Value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, short? value, short? defaultValue = null)
      {
         if (value != defaultValue)
            AddEntryForce(key, value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, ushort value)
      {
         _dictionary.Add(key, new JsonObject(value));
         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, ushort value, ushort defaultValue = 0)
      {
         if (value != defaultValue)
            _dictionary.Add(key, new JsonObject(value));

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, ushort? value)
      {
         if (value == null)
            _dictionary.Add(key, new JsonObject((string)null));
         else
            AddEntryForce(key, value.Value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, ushort? value, ushort? defaultValue = null)
      {
         if (value != defaultValue)
            AddEntryForce(key, value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, int value)
      {
         _dictionary.Add(key, new JsonObject(value));
         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, int value, int defaultValue = 0)
      {
         if (value != defaultValue)
            _dictionary.Add(key, new JsonObject(value));

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, int? value)
      {
         if (value == null)
            _dictionary.Add(key, new JsonObject((string)null));
         else
            AddEntryForce(key, value.Value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, int? value, int? defaultValue = null)
      {
         if (value != defaultValue)
            AddEntryForce(key, value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, uint value)
      {
         _dictionary.Add(key, new JsonObject(value));
         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, uint value, uint defaultValue = 0)
      {
         if (value != defaultValue)
            _dictionary.Add(key, new JsonObject(value));

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, uint? value)
      {
         if (value == null)
            _dictionary.Add(key, new JsonObject((string)null));
         else
            AddEntryForce(key, value.Value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, uint? value, uint? defaultValue = null)
      {
         if (value != defaultValue)
            AddEntryForce(key, value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, long value)
      {
         _dictionary.Add(key, new JsonObject(value));
         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, long value, long defaultValue = 0)
      {
         if (value != defaultValue)
            _dictionary.Add(key, new JsonObject(value));

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, long? value)
      {
         if (value == null)
            _dictionary.Add(key, new JsonObject((string)null));
         else
            AddEntryForce(key, value.Value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, long? value, long? defaultValue = null)
      {
         if (value != defaultValue)
            AddEntryForce(key, value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, ulong value)
      {
         _dictionary.Add(key, new JsonObject(value));
         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, ulong value, ulong defaultValue = 0)
      {
         if (value != defaultValue)
            _dictionary.Add(key, new JsonObject(value));

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, ulong? value)
      {
         if (value == null)
            _dictionary.Add(key, new JsonObject((string)null));
         else
            AddEntryForce(key, value.Value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, ulong? value, ulong? defaultValue = null)
      {
         if (value != defaultValue)
            AddEntryForce(key, value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, float value)
      {
         _dictionary.Add(key, new JsonObject(value));
         return this;
      }

      /// <summary>
      /// Floating-point != follows IEEE rules. A NaN value is written even when defaultValue is
      /// NaN, because NaN is unequal to everything. A -0.0f is skipped under the 0.0f default,
      /// because the two compare equal. The double overloads behave the same way.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, float value, float defaultValue = 0.0f)
      {
         if (value != defaultValue)
            _dictionary.Add(key, new JsonObject(value));

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, float? value)
      {
         if (value == null)
            _dictionary.Add(key, new JsonObject((string)null));
         else
            AddEntryForce(key, (float)value.Value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, float? value, float? defaultValue = null)
      {
         if (value != defaultValue)
            AddEntryForce(key, value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, double value)
      {
         _dictionary.Add(key, new JsonObject(value));
         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, double value, double defaultValue = 0.0d)
      {
         if (value != defaultValue)
            _dictionary.Add(key, new JsonObject(value));

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, double? value)
      {
         if (value == null)
            _dictionary.Add(key, new JsonObject((string)null));
         else
            AddEntryForce(key, (double)value.Value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, double? value, double? defaultValue = null)
      {
         if (value != defaultValue)
            AddEntryForce(key, value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, string value)
      {
         _dictionary.Add(key, new JsonObject(value));
         return this;
      }

      /// <summary>
      /// Goes through AreObjectsDifferent, so strings are compared by content. AddEntry(k, "a",
      /// "a") writes nothing, and AddEntry(k, null) writes nothing under the null default.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, string value, string defaultValue = null)
      {
         if (AreObjectsDifferent(value, defaultValue))
            _dictionary.Add(key, new JsonObject(value));

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, DateTime value)
      {
         _dictionary.Add(key, new JsonObject(value));
         return this;
      }

      /// <summary>
      /// default(DateTime) is DateTime.MinValue. DateTime equality compares ticks only, so the same
      /// tick count with a different Kind still counts as equal and is skipped.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, DateTime value, DateTime defaultValue = default(DateTime))
      {
         if (value != defaultValue)
            _dictionary.Add(key, new JsonObject(value));

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, DateTime? value)
      {
         if (value == null)
            _dictionary.Add(key, new JsonObject((string)null));
         else
            AddEntryForce(key, value.Value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, DateTime? value, DateTime? defaultValue = null)
      {
         if (value != defaultValue)
            AddEntryForce(key, value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, TimeSpan value)
      {
         _dictionary.Add(key, new JsonObject(value));
         return this;
      }

      /// <summary>
      /// default(TimeSpan) is a zero duration, so a zero TimeSpan is skipped unless another default
      /// is passed.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, TimeSpan value, TimeSpan defaultValue = default(TimeSpan))
      {
         if (value != defaultValue)
            _dictionary.Add(key, new JsonObject(value));

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, TimeSpan? value)
      {
         if (value == null)
            _dictionary.Add(key, new JsonObject((string)null));
         else
            AddEntryForce(key, value.Value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, TimeSpan? value, TimeSpan? defaultValue = null)
      {
         if (value != defaultValue)
            AddEntryForce(key, value);

         return this;
      }
      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, IPAddress value)
      {
         _dictionary.Add(key, new JsonObject(value));
         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, IPAddress value, IPAddress defaultValue = null)
      {
         if(value != defaultValue)
            _dictionary.Add(key, new JsonObject(value));

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, IPAddressStruct value)
      {
         _dictionary.Add(key, new JsonObject(value));
         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, IPAddressStruct value, IPAddressStruct defaultValue = default(IPAddressStruct))
      {
         if (!value.Equals(defaultValue))
            _dictionary.Add(key, new JsonObject(value));

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, IPAddressStruct? value)
      {
         _dictionary.Add(key, value != null ? new JsonObject(value.Value) : new JsonObject((string)null));

         return this;
      }

      /// <summary>
      /// Equality is decided by ObjectUtility.Equals on the two nullable values; when they differ,
      /// the Force overload handles both the null and the non-null case.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, IPAddressStruct? value, IPAddressStruct? defaultValue = null)
      {
         if (!ObjectUtility.Equals(value, defaultValue))
            AddEntryForce(key, value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, byte[] value)
      {
         _dictionary.Add(key, new JsonObject(value));
         return this;
      }

      /// <summary>
      /// Byte arrays are compared by content rather than by reference, so an equal copy of the
      /// default is skipped.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, byte[] value, byte[] defaultValue = null)
      {
         // Exactly one null side counts as different. Two nulls leave isDifferent false, the block
         // below is skipped, and nothing is written.
         bool isDifferent = (value == null && defaultValue != null) || (value != null && defaultValue == null);

         // The block is entered only with value non-null and isDifferent still false, which
         // implies defaultValue is non-null too, so its Length can be read.
         if (!isDifferent && value != null)
         {
            int count = value.Length;

            // Equal lengths are scanned element by element, stopping at the first mismatch; {1, 2,
            // 3} against {1, 2, 4} sets isDifferent at index 2. Unequal lengths count as different
            // without any scan.
            if (value.Length == defaultValue.Length)
            {
               for (int i = 0; i < count; ++i)
               {
                  if (value[i] != defaultValue[i])
                  {
                     isDifferent = true;
                     break;
                  }
               }
            }
            else
               isDifferent = true;
         }

         if (isDifferent)
            _dictionary.Add(key, new JsonObject(value));

         return this;
      }

      /// <summary>
      /// The value fills a fresh string-keyed dictionary presized to its DictionaryCapacity, which
      /// is then wrapped. A null value is stored as a JsonObject built from a null dictionary.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, IJsonWriterDictionary value)
      {
         // This local hides the protected field of the same name, so the cached field is left
         // untouched here.
         IDictionary<string, JsonObject> jsonDictionary = null;

         if (value != null)
         {
            jsonDictionary = new Dictionary<string, JsonObject>(value.DictionaryCapacity);
            value.Write(jsonDictionary);
         }

         _dictionary.Add(key, new JsonObject(jsonDictionary));
         return this;
      }

      /// <summary>
      /// AreObjectsDifferent falls back to Equals. Unless the writer type overrides it, only the
      /// very instance passed as defaultValue, or null under a null default, is skipped.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, IJsonWriterDictionary value, IJsonWriterDictionary defaultValue = null)
      {
         if (AreObjectsDifferent(value, defaultValue))
            AddEntryForce(key, value);

         return this;
      }

      /// <summary>
      /// Same test and write path as AddEntry for IJsonWriterDictionary. Calling it by name selects
      /// the string-keyed path even for an argument that also matches other AddEntry overloads.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntryDictionary(Key key, IJsonWriterDictionary value, IJsonWriterDictionary defaultValue = null)
      {
         if (AreObjectsDifferent(value, defaultValue))
            AddEntryForce(key, value);

         return this;
      }

      /// <summary>
      /// Byte-keyed counterpart of the string-keyed overload: it fills a presized
      /// Dictionary&lt;byte, JsonObject&gt;, and its local also hides the protected field.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, IJsonWriterByteDictionary value)
      {
         IDictionary<byte, JsonObject> jsonDictionary = null;

         if (value != null)
         {
            jsonDictionary = new Dictionary<byte, JsonObject>(value.DictionaryCapacity);
            value.Write(jsonDictionary);
         }

         _dictionary.Add(key, new JsonObject(jsonDictionary));
         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, IJsonWriterByteDictionary value, IJsonWriterByteDictionary defaultValue = null)
      {
         if (AreObjectsDifferent(value, defaultValue))
            AddEntryForce(key, value);

         return this;
      }

      /// <summary>
      /// The writer produces its own JsonObject through an out parameter. A null writer is stored
      /// as a JsonObject from a null list, unlike AddEntryForce, which uses a null dictionary for
      /// the dictionary writers.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntryJsonForce(Key key, IJsonWriter value)
      {
         JsonObject jsonObject;

         if (value != null)
            value.Write(out jsonObject);
         else
            jsonObject = new JsonObject((IList<JsonObject>)null);

         _dictionary.Add(key, jsonObject);
         return this;
      }

      /// <summary>
      /// Differs from the AddEntryForce overload for the same type in two ways: the dictionary is
      /// not presized, and null is stored through the null-list constructor.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntryJsonForce(Key key, IJsonWriterDictionary value)
      {
         JsonObject jsonObject;

         if (value != null)
         {
            Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
            value.Write(dictionary);
            jsonObject = new JsonObject(dictionary);
         }
         else
         {
            jsonObject = new JsonObject((IList<JsonObject>)null);
         }

         _dictionary.Add(key, jsonObject);
         return this;
      }

      /// <summary>
      /// Byte-keyed form of the overload above, with the same null handling and no presizing.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntryJsonForce(Key key, IJsonWriterByteDictionary value)
      {
         JsonObject jsonObject;

         if (value != null)
         {
            Dictionary<byte, JsonObject> dictionary = new Dictionary<byte, JsonObject>();
            value.Write(dictionary);
            jsonObject = new JsonObject(dictionary);
         }
         else
         {
            jsonObject = new JsonObject((IList<JsonObject>)null);
         }

         _dictionary.Add(key, jsonObject);
         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryJson(Key key, IJsonWriter value, IJsonWriter defaultValue = null)
      {
         if (AreObjectsDifferent(value, defaultValue))
            AddEntryJsonForce(key, value);

         return this;
      }

      /// <summary>
      /// Same default test as AddEntryDictionary but writes through AddEntryJsonForce, so a written
      /// null takes the null-list form.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntryJsonDictionary(Key key, IJsonWriterDictionary value, IJsonWriterDictionary defaultValue = null)
      {
         if (AreObjectsDifferent(value, defaultValue))
            AddEntryJsonForce(key, value);

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryJsonByteDictionary(Key key, IJsonWriterByteDictionary value, IJsonWriterByteDictionary defaultValue = null)
      {
         if (AreObjectsDifferent(value, defaultValue))
            AddEntryJsonForce(key, value);

         return this;
      }

      /// <summary>
      /// The order of checks matters. A dictionary is also an ICollection, so it is tested first
      /// and written as a string-keyed object by AddEntryDictionary, not as a flat list.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, ICollection value)
      {
         IDictionary dictionary = value as IDictionary;

         if (dictionary != null)
            return AddEntryDictionary(key, dictionary);

         // Null is wrapped directly, and so is a list whose items are already JsonObjects, so its
         // elements are not serialized again.
         if (value == null || value is IList<JsonObject>)
            _dictionary.Add(key, new JsonObject((IList<JsonObject>)value));
         else
         {
            // Any other collection is converted element by element in enumeration order. For
            // example, int[] {1, 2} becomes two JsonObjects built from long 1 and 2. One
            // unmappable element makes SerializeObject throw before anything is added.
            List<JsonObject> list = new List<JsonObject>();

            foreach (object obj in value)
               list.Add(SerializeObject(obj));

            _dictionary.Add(key, new JsonObject(list));
         }

         return this;
      }

      /// <summary>
      /// Unless the collection type overrides Equals, a different instance with equal contents
      /// still counts as different and is written.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, ICollection value, ICollection defaultValue = null)
      {
         if (AreObjectsDifferent(value, defaultValue))
            AddEntryForce(key, value);

         return this;
      }

      /// <summary>
      /// Flattens a generic dictionary into one list of alternating keys and values in enumeration
      /// order: {"a": 1, "b": 2} becomes ["a", 1, "b", 2]. Keys pass through SerializeObject, so
      /// non-string keys keep their JSON type instead of becoming names.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntryAsListForce<TKey, TValue>(Key key, IDictionary<TKey, TValue> dictionary)
      {
         if (dictionary == null)
         {
            _dictionary.Add(key, new JsonObject((IList<JsonObject>)null));
         }
         else
         {
            int count = dictionary.Count;

            // Each pair takes two list slots, so count << 1 presizes exactly; 3 pairs reserve 6.
            IList<JsonObject> list = new List<JsonObject>(count << 1);

            foreach (KeyValuePair<TKey, TValue> kvp in dictionary)
            {
               list.Add(SerializeObject(kvp.Key));
               list.Add(SerializeObject(kvp.Value));
            }

            _dictionary.Add(key, new JsonObject(list));
         }

         return this;
      }

      public JsonSerializationBuilderGeneric<Key> AddEntryAsList<TKey, TValue>(Key key, IDictionary<TKey, TValue> value, IDictionary<TKey, TValue> defaultValue = null)
      {
         if (AreObjectsDifferent(value, defaultValue))
            AddEntryAsListForce(key, value);

         return this;
      }

      /// <summary>
      /// Writes a non-generic dictionary as a string-keyed object. Null, or a value that already is
      /// an IDictionary&lt;string, JsonObject&gt;, is wrapped directly.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntryDictionary(Key key, IDictionary value)
      {
         if (value == null || value is IDictionary<string, JsonObject>)
            _dictionary.Add(key, new JsonObject((IDictionary<string, JsonObject>)value));
         else
         {
            Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>(value.Count);

            foreach (DictionaryEntry entry in value)
            {
               // Keys become names through ToString, so distinct keys with the same text, such as
               // 1 and "1" in a Hashtable, collide and Dictionary.Add throws ArgumentException.
               // Each value goes through SerializeObject.
               dictionary.Add(entry.Key.ToString(), SerializeObject(entry.Value));
            }

            _dictionary.Add(key, new JsonObject(dictionary));
         }

         return this;
      }

      /// <summary>
      /// Stores the given JsonObject as is, a null reference included, with no conversion.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntryForce(Key key, JsonObject value)
      {
         _dictionary.Add(key, value);
         return this;
      }

      /// <summary>
      /// The skip test relies on JsonObject's Equals, so what counts as equal to the default
      /// depends on how JsonObject defines equality.
      /// </summary>
      public JsonSerializationBuilderGeneric<Key> AddEntry(Key key, JsonObject value, JsonObject defaultValue = null)
      {
         if (AreObjectsDifferent(value, defaultValue))
            _dictionary.Add(key, value);

         return this;
      }
      #endregion Add entry methods

      /// <summary>
      /// Maps one arbitrary value to a JsonObject by testing its runtime type in a fixed order
      /// where the first match wins. The order is: writer interfaces, string, DateTime, TimeSpan,
      /// prebuilt JSON containers, then primitive type codes. It serves collection elements and
      /// dictionary keys and values, where no compile-time overload applies.
      /// </summary>
      private JsonObject SerializeObject(object value)
      {
         // A null element becomes a JsonObject built from a null string rather than raising an
         // exception.
         if (value == null)
            return new JsonObject((string)null);

         // The byte-keyed form is tried first unless string serialization is preferred and the
         // value also offers the string-keyed form. With the flag false, an object implementing
         // both interfaces is written byte-keyed.
         if (!_preferStringSerialization || !(value is IJsonWriterDictionary))
         {
            IJsonWriterByteDictionary byteDictionary = value as IJsonWriterByteDictionary;

            if (byteDictionary != null)
            {
               Dictionary<byte, JsonObject> dictionary = new Dictionary<byte, JsonObject>();
               byteDictionary.Write(dictionary);
               return new JsonObject(dictionary);
            }
         }

         IJsonWriterDictionary dictionaryObject = value as IJsonWriterDictionary;

         if (dictionaryObject != null)
         {
            Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
            dictionaryObject.Write(dictionary);
            return new JsonObject(dictionary);
         }

         // A plain IJsonWriter is checked only after both dictionary forms, so an object
         // implementing several writer interfaces is written as a dictionary.
         IJsonWriter jsonWriter = value as IJsonWriter;

         if (jsonWriter != null)
         {
            JsonObject jsonObject;
            jsonWriter.Write(out jsonObject);
            return jsonObject;
         }

         string stringValue = value as string;

         if (stringValue != null)
            return new JsonObject(stringValue);

         if (value is DateTime)
            return new JsonObject((DateTime)value);

         if (value is TimeSpan)
            return new JsonObject((TimeSpan)value);

         // Already-built JSON containers are wrapped rather than rebuilt, after the writer and
         // scalar checks.
         IDictionary<string, JsonObject> jsonStringDictionary = value as IDictionary<string, JsonObject>;

         if (jsonStringDictionary != null)
            return new JsonObject(jsonStringDictionary);

         IList<JsonObject> jsonList = value as IList<JsonObject>;

         if (jsonList != null)
            return new JsonObject(jsonList);

         // Type.GetTypeCode reports an enum as its underlying integer type, so an enum value is
         // written as its number by the integer branch below.
         TypeCode valueType = Type.GetTypeCode(value.GetType());

         if (valueType == TypeCode.Boolean)
            return new JsonObject(Convert.ToBoolean(value));

         // ulong is taken before the widening below so values above long.MaxValue keep their
         // value; Convert.ToInt64 would throw OverflowException for 18446744073709551615.
         if (valueType == TypeCode.UInt64)
            return new JsonObject(Convert.ToUInt64(value));

         // Every other integer type is widened to long.
         if (valueType == TypeCode.Byte || valueType == TypeCode.SByte || valueType == TypeCode.UInt16 ||
             valueType == TypeCode.Int16 || valueType == TypeCode.UInt32 || valueType == TypeCode.Int32 ||
             valueType == TypeCode.UInt64 || valueType == TypeCode.Int64)
            return new JsonObject(Convert.ToInt64(value));

         // float is widened to double, so 0.1f is written with its exact binary value
         // 0.100000001490116 and not as 0.1.
         if (valueType == TypeCode.Single || valueType == TypeCode.Double)
            return new JsonObject(Convert.ToDouble(value));

         // A char becomes a one-character string, so 'x' gives "x".
         if (valueType == TypeCode.Char)
         {
            char c = Convert.ToChar(value);
            return new JsonObject(new string(c, 1));
         }

         // Anything left over ends here, such as a decimal, a Guid, or a class implementing none
         // of the writer interfaces.
         throw new JsonSerializationBuilderException(
            string.Format(CultureInfo.InvariantCulture, "Unable to serialize class {0}. It is not a simple type and does not implement IJsonDictionaryWriter or IJsonWriter.", value.GetType().Name));
      }

      /// <summary>
      /// Null-aware inequality: two nulls are equal, and exactly one null is different. Otherwise
      /// object1.Equals decides, which the short-circuit order only reaches when both are non-null.
      /// Two separate string instances holding "ab" are therefore not different.
      /// </summary>
      private bool AreObjectsDifferent(object object1, object object2)
      {
         if (object1 == null && object2 == null)
            return false;

         return (object1 == null && object2 != null) || (object2 == null && object1 != null) || !object1.Equals(object2);
      }
   }
}
