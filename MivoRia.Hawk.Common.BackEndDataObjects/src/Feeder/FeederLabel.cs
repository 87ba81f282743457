/*
 * Models one feeder label: a numeric key id, a key name and an ordered list of at most ten
 * FeederLabelValue entries, with several ways to serialize it. The binary stream and both JSON
 * dictionary forms carry id, name and values under short keys, while the "light" JSON and XML
 * forms carry only the name and the values' own light data. ToString and the public
 * AppendStringEncoding turn the label into escaped "key:value;" text, and GetLabelDimensionValue
 * turns a list of labels into "keyId:valueId" strings. Full Equals and EqualsLight share one
 * private comparison that checks name and values in order, differing only in how single values are
 * compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
   /// <summary>
   /// Label contract with a versioned base; CurrentVersionValue is what both CurrentVersion and the
   /// randomizer's version parameter report.
   /// </summary>
   [DataContract]
   [CPDataContract(26)]
   public class FeederLabel : BaseVersionedData, IEquatable<FeederLabel>, IRandomize, IMonitorHeaderContentFooterPivoted, IJsonReaderWriterByteDictionary, ICloneable
   {
      public const byte CurrentVersionValue = 2;

      #region Randomize

      public const string ClassName = "FeederLabel";

      private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
      public const string RandomizeVersionKey = ClassName + ".Version";

      /// <summary>
      /// Bounds used by Randomize for LabelKeyId; the other parameters set key-name length and how
      /// many values to generate.
      /// </summary>
      private static readonly RandomizeParameter RandomizeLabelKeyId = new RandomizeParameter(RandomizeLabelKeyIdKey, 0, 100000);
      public const string RandomizeLabelKeyIdKey = ClassName + ".LabelKeyId";

      private static readonly RandomizeParameter RandomizeLabelKeyName = new EnglishStringRandomizeParameter(RandomizeLabelKeyNameKey, 4, 15);
      public const string RandomizeLabelKeyNameKey = ClassName + ".LabelKeyName";

      private static readonly RandomizeParameter RandomizeCountLabelValues = new RandomizeParameter(RandomizeCountLabelValuesKey, 1, MaxLabelValues);
      public const string RandomizeCountLabelValuesKey = ClassName + ".CountLabelValues";

      #endregion

      #region MEMBER

      public const int MaxLabelValues = 10;
      public const int MaxLabelKeyNameLength = 128;
      private const byte ByteKeyLabelKeyName = 1;
      /// <summary>
      /// Byte key 2 is not read or written in this class; values go under key 3, and the string
      /// JSON uses "V2".
      /// </summary>
      internal const byte ByteKeyLabelValuesObsolete = 2;
      private const byte ByteKeyLabelValues = 3;
      private const byte ByteKeyLabelKeyId = 4;

      /// <summary>
      /// Short string JSON keys for the full format; "Label" and "name" are the XML element and
      /// attribute names used by the light XML format.
      /// </summary>
      private const string JsonKeyLabelKeyName = "N";
      private const string JsonKeyLabelValues = "V2";
      private const string JsonKeyLabelKeyId = "ID";
      private const string JsonSubKeyLabel = "Label";
      private const string JsonSubKeyName = "name";

      private int _labelKeyId;
      private string _labelKeyName;
      /// <summary>
      /// Kept in insertion order; both equality paths compare values by position, so reordering
      /// makes two labels unequal.
      /// </summary>
      private List<FeederLabelValue> _listValues;

      #endregion

      #region FIELD

      [DataMember]
      [CPMember(ByteKeyLabelKeyId)]
      public int LabelKeyId
      {
         get => _labelKeyId;
         set { _labelKeyId = value; }
      }

      [DataMember]
      [CPMember(ByteKeyLabelKeyName, Max = MaxLabelKeyNameLength)]
      public string LabelKeyName
      {
         get => _labelKeyName;
         set
         {
            // Passes the Trim and Truncate options with a 128-character limit, so callers may hand
            // in padded or overlong names.
            ConfigParameter.SetMember(ref _labelKeyName, value, MaxLabelKeyNameLength, RandomizeLabelKeyNameKey, ConfigParameter.SetMemberOptions.Trim | ConfigParameter.SetMemberOptions.Truncate);
         }
      }

      [DataMember]
      [CPMember(ByteKeyLabelValues, Max = MaxLabelValues)]
      public List<FeederLabelValue> Values
      {
         get => _listValues;
         set { _listValues = value; }
      }

      #endregion

      #region CTOR

      public FeederLabel()
      {
      }

      /// <summary>
      /// Copies id and name directly; the value list goes through ObjectUtility.Clone. Clone relies
      /// on this constructor.
      /// </summary>
      public FeederLabel(FeederLabel copyFrom)
      {
         _labelKeyId = copyFrom._labelKeyId;
         _labelKeyName = copyFrom._labelKeyName;
         ObjectUtility.Clone(copyFrom._listValues, out _listValues);
      }

      #endregion

      public override byte CurrentVersion => CurrentVersionValue;

      public override int DictionaryCapacity => 9;

      public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
      {
         return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
      }

      public static List<string> GetLabelDimensionValue(List<FeederLabel> listFeederLabels)
      {
         // Null or empty input gives null, not an empty list. A non-empty input whose labels all
         // have null Values gives an empty list.
         int count = listFeederLabels?.Count ?? 0;
         if (count == 0)
         {
            return null;
         }

         List<string> list = new List<string>(count);
         foreach (FeederLabel feederLabel in listFeederLabels)
         {
            List<FeederLabelValue> values = feederLabel.Values;
            if (values != null)
            {
               foreach (FeederLabelValue labelValue in values)
               {
                  // One entry per value, e.g. LabelKeyId 7 with value ids 3 and 5 yields "7:3" and
                  // "7:5".
                  list.Add($"{feederLabel.LabelKeyId}:{labelValue.Id}");
               }
            }
         }

         return list;
      }

      /// <summary>
      /// Escapes the key once and repeats that prefix before every value, e.g. key "env" with
      /// values "dev" and "qa" gives "env:dev;env:qa;". The caller must ensure keyName and values
      /// are non-null, since keyName.Length and values.Count are read without checks.
      /// </summary>
      private static void AppendStringEncoding(StringBuilder builder, string keyName, List<FeederLabelValue> values, char keySeparator = ':', char labelSeparator = ';', char escapeCharacter = '\\')
      {
         StringBuilder tmpBuilder = new StringBuilder(keyName.Length * 2);
         AppendEscaped(keyName, tmpBuilder, keySeparator, labelSeparator, escapeCharacter, keySeparator);
         string strWithKeyName = tmpBuilder.ToString();
         int count = values.Count;
         for (int i = 0; i < count; i++)
         {
            builder.Append(strWithKeyName);
            AppendEscaped(values[i].Name, builder, keySeparator, labelSeparator, escapeCharacter, labelSeparator);
         }
      }

      /// <summary>
      /// Prefixes any separator or escape character with the escape character and then appends the
      /// suffix. For "a:b" with suffix ':' the output is "a\:b:". A null string writes only the
      /// suffix.
      /// </summary>
      private static void AppendEscaped(string str, StringBuilder builder, char keySeparator, char labelSeparator, char escapeCharacter, char suffix)
      {
         int count = str?.Length ?? 0;
         for (int i = 0; i < count; i++)
         {
            char c = str[i];
            if (c == keySeparator || c == labelSeparator || c == escapeCharacter)
            {
               builder.Append(escapeCharacter);
            }

            builder.Append(c);
         }

         builder.Append(suffix);
      }

      #region IEquatable<>

      public bool Equals(FeederLabel other)
      {
         // Full equality: base data, key id, then name and values compared in order with each
         // value's own Equals.
         bool result = base.Equals(other) && _labelKeyId == other._labelKeyId && EqualsLight(other, NormalLabelValueComparer);
         return result;
      }

      #endregion

      #region IRandomize

      /// <summary>
      /// Version, id, name and value count are drawn in this order; the count bounds the list
      /// produced by RandomizeList.
      /// </summary>
      public void Randomize(IDictionary<string, RandomizeParameter> parameters)
      {
         Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
         LabelKeyId = RandomizeUtility.RandomInt(parameters, RandomizeLabelKeyId);
         LabelKeyName = RandomizeUtility.RandomString(parameters, RandomizeLabelKeyName);
         int countValues = RandomizeUtility.RandomInt(parameters, RandomizeCountLabelValues);
         RandomizeUtility.RandomizeList(ref _listValues, parameters, countValues);
      }

      #endregion

      #region Backend JSON

      public override void Read(BinaryReader reader)
      {
         // Base data first, then this label's byte-keyed fields; the order must match Write so the
         // stream lines up.
         base.Read(reader);
         JsonObject.ReadByteBson(this, reader);
      }

      public override void Write(BinaryWriter writer)
      {
         base.Write(writer);
         JsonObject.WriteByteBson(this, writer);
      }

      public void Read(IDictionary<byte, JsonObject> reader)
      {
         JsonByteDeserializer dictionary = new JsonByteDeserializer(reader);
         // A missing id entry falls back to 0.
         _labelKeyId = dictionary.GetInt(ByteKeyLabelKeyId, 0);
         _labelKeyName = dictionary.GetString(ByteKeyLabelKeyName);
         _listValues = null;
         dictionary.GetListWithObjects(ByteKeyLabelValues, out _listValues);
      }

      public void Write(IDictionary<byte, JsonObject> writer)
      {
         JsonSerializationByteBuilder dictionary = new JsonSerializationByteBuilder(writer);

         // Writes name, id and values under the byte keys that Read looks up.
         dictionary.AddEntry(ByteKeyLabelKeyName, _labelKeyName)
            .AddEntry(ByteKeyLabelKeyId, _labelKeyId)
            .AddEntry(ByteKeyLabelValues, _listValues);
      }

      #endregion

      #region STRING JSON

      public override void Read(IDictionary<string, JsonObject> reader)
      {
         JsonDeserializer dictionary = new JsonDeserializer(reader);
         // String-keyed form of the byte reader: same defaults, with the "ID", "N" and "V2" keys.
         _labelKeyId = dictionary.GetInt(JsonKeyLabelKeyId, 0);
         _labelKeyName = dictionary.GetString(JsonKeyLabelKeyName);
         _listValues = null;
         dictionary.GetListWithObjects(JsonKeyLabelValues, out _listValues);
      }

      public override void Write(IDictionary<string, JsonObject> writer)
      {
         JsonSerializationBuilder dictionary = new JsonSerializationBuilder(writer);
         dictionary.AddEntry(JsonKeyLabelKeyName, _labelKeyName)
            .AddEntry(JsonKeyLabelKeyId, _labelKeyId)
            .AddEntry(JsonKeyLabelValues, _listValues);
      }

      #endregion

      public string GetMonitorHeaderPivoted(MonitorFormat format)
      {
         HtmlWriter writer = new HtmlWriter();
         // Header row for the pivoted monitor table; GetMonitorContentPivoted emits matching rows
         // with the three cells in the same order.
         writer.Table().Tr().Th("Label-Key-Id").Th("Label-Key-Name").Th("Label-Values").TrEnd();
         return writer.ToString();
      }

      public string GetMonitorContentPivoted(MonitorFormat format)
      {
         HtmlWriter writer = new HtmlWriter();
         // The values cell holds a nested HTML rendering of the whole value list.
         writer.Tr().Td(_labelKeyId).Td(_labelKeyName)
            .Td(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(MonitorFormat.Html, _listValues)).TrEnd();
         return writer.ToString();
      }

      public object Clone()
      {
         return new FeederLabel(this);
      }

      public override string ToString()
      {
         // Labels with no values or a blank name encode to an empty string rather than a bare key.
         int count = _listValues?.Count ?? 0;
         if (count == 0 || string.IsNullOrWhiteSpace(_labelKeyName))
         {
            return string.Empty;
         }

         const char separatorKey = ':';
         const char separatorLabel = ';';
         const char escapeChar = '\\'; //escape
         // Capacity estimate only: key "env" (length 3) gives (3 + 128) * 2 + 2 = 264 characters
         // per value, so 528 for two values.
         int maxPerLabel = (_labelKeyName.Length + MaxLabelKeyNameLength) * 2 + 2;

         StringBuilder builder = new StringBuilder(maxPerLabel * count);
         AppendStringEncoding(builder, _labelKeyName, _listValues, separatorKey, separatorLabel, escapeChar);
         return builder.ToString();
      }
      

      /// <summary>
      /// Light JSON form: the label name itself becomes the dictionary key and maps to an array of
      /// the values' light objects. The id is not written, and a null list writes an empty array.
      /// </summary>
      public void WriteLight(IDictionary<string, JsonObject> dictionary)
      {
         int count = _listValues?.Count ?? 0;
         List<JsonObject> list = new List<JsonObject>(count);
         for (int i = 0; i < count; i++)
         {
            JsonObject jsonObject = new JsonObject();
            _listValues[i].WriteLight(jsonObject);
            list.Add(jsonObject);
         }

         dictionary[_labelKeyName] = new JsonObject(list);
      }

      public void ReadLight(IDictionary<string, JsonObject> dictionary)
      {
         // Takes the first key as the label name, matching the single entry WriteLight adds. If
         // the entry is not an array, the existing value list is left as it was.
         _labelKeyName = dictionary.Keys.FirstOrDefault();
         if (!string.IsNullOrEmpty(_labelKeyName))
         {
            IList<JsonObject> array = dictionary[_labelKeyName]?.ArrayObject;
            if (array != null)
            {
               int count = array.Count;
               _listValues = new List<FeederLabelValue>(count);
               for (int i = 0; i < count; i++)
               {
                  FeederLabelValue labelValue = new FeederLabelValue();
                  labelValue.ReadLight(array[i]);
                  _listValues.Add(labelValue);
               }
            }
         }
      }

      /// <summary>
      /// Writes nothing at all when there are no values; otherwise one Label node with a name
      /// attribute, and each value adds its own content under that node.
      /// </summary>
      public void WriteLight(XmlNode parent, XmlDocument document)
      {
         int count = _listValues?.Count ?? 0;
         if (count > 0)
         {
            XmlNode labelNode = parent.GetXmlNodeForWriting(document, JsonSubKeyLabel, false);
            labelNode.GetXmlAttributeForWritingValue(document, JsonSubKeyName, _labelKeyName);
            for (int i = 0; i < count; i++)
            {
               _listValues[i].WriteLight(labelNode, document);
            }
         }
      }

      public void ReadLight(XmlNode node)
      {
         if (node != null)
         {
            // Without the name attribute the node is ignored and the label keeps its current name
            // and values.
            XmlNode parametersNode = node.GetXmlAttributeForReading(JsonSubKeyName);
            if (parametersNode != null)
            {
               _labelKeyName = parametersNode.InnerText;
               // Reads child nodes named "Value"; the id is not part of the XML form and keeps its
               // current value.
               XmlNodeList list = node.SelectNodes("Value");
               if (list != null)
               {
                  int count = list.Count;
                  _listValues = new List<FeederLabelValue>(count);
                  for (int i = 0; i < count; i++)
                  {
                     FeederLabelValue value = new FeederLabelValue();
                     value.ReadLight(list[i]);
                     _listValues.Add(value);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Same name and order-sensitive value check as Equals, but uses the values' EqualsLight and
      /// skips the base data and key id.
      /// </summary>
      public bool EqualsLight(FeederLabel other)
      {
         return EqualsLight(other, LightLabelValueComparer);
      }

      /// <summary>
      /// Public entry point that appends the escaped encoding to a caller's builder, e.g. to join
      /// several labels. Empty or blank labels append nothing, which also keeps the static helper
      /// away from null names and lists.
      /// </summary>
      public void AppendStringEncoding(StringBuilder builder, char keySeparator = ':', char labelSeparator = ';', char escapeCharacter = '\\')
      {
         int count = _listValues?.Count ?? 0;
         if (count == 0 || string.IsNullOrWhiteSpace(_labelKeyName))
         {
            return;
         }

         AppendStringEncoding(builder, _labelKeyName, _listValues, keySeparator, labelSeparator, escapeCharacter);
      }

      private static readonly LabelValueComparer LightLabelValueComparer = new LabelValueComparer((x, y) => x.EqualsLight(y));
      private static readonly LabelValueComparer NormalLabelValueComparer = new LabelValueComparer((x, y) => x.Equals(y));

      private bool EqualsLight(FeederLabel other, LabelValueComparer comparer)
      {
         if (_labelKeyName != other._labelKeyName)
         {
            return false;
         }

         // Nullable counts make a null list equal only to another null list; a null list and an
         // empty list differ (null vs 0).
         int? count = _listValues?.Count;
         int? otherCount = other._listValues?.Count;
         bool result = count == otherCount;
         if (result && count.HasValue)
         {
            int c = count.Value;
            List<FeederLabelValue> listOther = other._listValues;
            for (int i = 0; i < c; i++)
            {
               FeederLabelValue value = _listValues[i];
               FeederLabelValue valueOther = listOther[i];
               // Compares positionally and stops at the first mismatch, so the result is the
               // outcome of the last comparison made.
               result = comparer.Equals(value, valueOther);
               if (!result)
               {
                  break;
               }
            }
         }

         return result;
      }

      /// <summary>
      /// Creates the list on first use even when value is null. Null values and any value past the
      /// tenth are dropped silently.
      /// </summary>
      public void AddValue(FeederLabelValue value)
      {
         if (_listValues == null)
         {
            _listValues = new List<FeederLabelValue>();
         }

         if (_listValues.Count < MaxLabelValues)
         {
            if (value != null)
            {
               _listValues.Add(value);
            }
         }
      }

      /// <summary>
      /// Adapts a delegate into an EqualityComparer so the two equality modes can share
      /// EqualsLight(other, comparer).
      /// </summary>
      private class LabelValueComparer : EqualityComparer<FeederLabelValue>
      {
         private readonly Func<FeederLabelValue, FeederLabelValue, bool> _equalsFunc;

         public LabelValueComparer(Func<FeederLabelValue, FeederLabelValue, bool> equalsFunc)
         {
            _equalsFunc = equalsFunc;
         }

         public override bool Equals(FeederLabelValue x, FeederLabelValue y)
         {
            return _equalsFunc(x, y);
         }

         public override int GetHashCode(FeederLabelValue obj)
         {
            // Hashes by the value's own GetHashCode, with null mapping to 0; only Equals is used
            // within this class.
            return obj?.GetHashCode() ?? 0;
         }
      }
   }
}
