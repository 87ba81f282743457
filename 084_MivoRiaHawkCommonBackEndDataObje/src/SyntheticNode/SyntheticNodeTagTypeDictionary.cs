/*
 * Holds per-tag-type synthetic node data in a sorted dictionary keyed by AvailableTagType, plus
 * one redirect count for the whole dictionary. Waterfall metrics arrive one at a time through Add,
 * which caps the number of distinct tag types at MaxTagTypes and sends overflow to the reserved id
 * 0. Whole dictionaries merge through Aggregate. FinalizeResults then finalizes each entry and,
 * given a positive document-complete time, builds impact data across all entries. The same state
 * round-trips through binary, JSON and XML forms, and in each one the read side must follow the
 * keys and order of the write side.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;


namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
   {
   [Serializable]
   [DataContract]
   public class SyntheticNodeTagTypeDictionary :
      BaseVersionedData,
      ICloneable,
      IEquatable<SyntheticNodeTagTypeDictionary>,
      IJsonReaderWriter,
      IJsonReader,
      IJsonWriter,
      IRandomize
      {
      public const byte   CurrentVersionValue                  = 1;

      public const string ClassName                            = "SyntheticNodeTagTypeDictionary";
      public const string RandomizeVersionKey                  = "SyntheticNodeTagTypeDictionary.Version";
      public const string RandomizeCountKey                    = "SyntheticNodeTagTypeDictionary.Count";
      public const string RandomizeCountRedirectsKey           = "SyntheticNodeTagTypeDictionary.CountRedirects";

      /// <summary>
      /// Limit on distinct tag types that Add(tagTypeId, metric) creates. Once 64 other ids are
      /// present, new ids are folded into ReservedOtherTagTypeId, so the dictionary can hold 65
      /// entries when the reserved id came last.
      /// </summary>
      public const int MaxTagTypes                             = 64;
      public const int ReservedOtherTagTypeId                  = 0;

      /// <summary>
      /// Used as the wrapper key for nested JSON and also as the XML element name, so renaming it
      /// changes both formats.
      /// </summary>
      internal const string JsonKeyTagTypes                    = "TagTypes";
      private const string JsonKeyRedirects                    = "Redirects";

      private static readonly RandomizeParameter RandomizeVersion
         = new RandomizeParameter(RandomizeVersionKey, 1L);

      private static readonly RandomizeParameter RandomizeCount
         = new RandomizeParameter(RandomizeCountKey, 1L,  5L);

      private static readonly RandomizeParameter RandomizeCountRedirects
         = new RandomizeParameter(RandomizeCountRedirectsKey, 0L,  20L);

      /// <summary>
      /// A sorted dictionary, so every loop below (ToString, JSON/XML writing, monitor output)
      /// visits tag types in ascending key order.
      /// </summary>
      private SortedDictionary<AvailableTagType,SyntheticNodeTagTypeData> _dictionaryTagTypes
         = new SortedDictionary<AvailableTagType,SyntheticNodeTagTypeData>();
      private Int16 _countRedirects;

      /// <summary>
      /// number of tag types
      /// </summary>
      public int    Count
         {
         get { return _dictionaryTagTypes.Count;  }
         }

      /// <summary>
      /// count redirect urls
      /// </summary>
      [DataMember]
      public  Int16                       CountRedirects
         {
         get { return _countRedirects;  }
         set { _countRedirects = value; }
         }

      /// <summary>
      /// Sums CountRequestFailures over all entries on every read, and gives 0 for an empty
      /// dictionary.
      /// </summary>
      public  int                         CountRequestFailures
         {
         get
            {
            int countRequestFailures = 0;
            foreach (var item in _dictionaryTagTypes)
               {
               countRequestFailures += (item.Value).CountRequestFailures;
               }
            return countRequestFailures;
            }
         }

      /// <summary>
      /// dictionary of tag types
      /// key    = TagTypeId to save memory
      /// value  = tag type data
      /// </summary>
      [DataMember]  
      public  SortedDictionary<AvailableTagType,SyntheticNodeTagTypeData> DictionaryTagTypes
         {
         get { return _dictionaryTagTypes; }
         set { _dictionaryTagTypes = value; }
         }

      public override byte   CurrentVersion
         {
         get { return CurrentVersionValue;  }
         }

      public byte JsonVersion
         {
         get { return CurrentVersionValue; }
         }



      public SyntheticNodeTagTypeDictionary() 
         {
         }

      /// <summary>
      /// Deep copy: each entry is rebuilt through the SyntheticNodeTagTypeData copy constructor, so
      /// changes to the copy do not reach copyFrom's entries. Clone relies on this.
      /// </summary>
      public SyntheticNodeTagTypeDictionary(SyntheticNodeTagTypeDictionary copyFrom) :
         base(copyFrom)
         {
         _countRedirects = copyFrom._countRedirects;
         foreach (var item in copyFrom._dictionaryTagTypes)
            {
            _dictionaryTagTypes.Add(item.Key, new SyntheticNodeTagTypeData(item.Value));
            }
         }

      /// <summary>
      /// Delegates to RandomizeUtility with this class's current version and version key, so
      /// callers get parameters matched to the requested version.
      /// </summary>
      public static IDictionary<string,RandomizeParameter> GetVersionParameters(byte                                      version,
                                                                                IDictionary<string,RandomizeParameter>   parameters)
         {
         return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
         }

      /// <summary>
      /// indexer returns SyntheticNodeTagTypeData associated with tagTypeId
      /// or NULL if not found
      /// </summary>
      public SyntheticNodeTagTypeData this[AvailableTagType tagType]
         {
         get
            {
            SyntheticNodeTagTypeData tagTypeData;
            _dictionaryTagTypes.TryGetValue(tagType, out tagTypeData);
            return tagTypeData;
            }
         }

      public override string ToString()
         {
         var sb = new StringBuilder();
         foreach (var item in _dictionaryTagTypes)
            {
            if (0 < sb.Length) sb.Append("\r\n");
            sb.Append(item.Value.ToString());
            }
         // The redirect count is appended only when it is positive and at least one tag type
         // produced text, so an empty dictionary yields an empty string even with redirects.
         if (0 < _countRedirects && 0 < sb.Length) sb.AppendFormat(CultureInfo.InvariantCulture, "redirects={0}", _countRedirects);
         return sb.ToString();
         }

      #region ICloneable
      /// <summary>
      /// Summary:
      ///     Creates a new object that is a copy of the current instance.
      ///
      /// Returns:
      ///     A new object that is a copy of this instance.
      /// </summary>
      public object      Clone()
         {
         return new SyntheticNodeTagTypeDictionary(this);
         }
      #endregion ICloneable

      #region IBinarySerializable
      /// <summary>
      /// Field order (base, Int16 redirects, dictionary, end-of-record marker) is the binary
      /// format, and Read must consume the fields in exactly this order.
      /// </summary>
      public override void    Write(BinaryWriter writer)
         {
         base.Write(writer);

         writer.Write(_countRedirects);

         BinaryFileUtility.WriteDictionary1(writer, _dictionaryTagTypes);

         //-----------------------------------
         // write end of record character
         //-----------------------------------
         BinaryFileUtility.WriteEndOfRecord(writer);
         }

      /// <summary>
      /// Mirrors Write step for step; the end-of-record check confirms that the reader consumed the
      /// whole record.
      /// </summary>
      public override void    Read(BinaryReader reader)
         {
         base.Read(reader);

         _countRedirects = reader.ReadInt16();

         BinaryFileUtility.ReadDictionary1(reader, _dictionaryTagTypes);

         //-----------------------------------
         // make sure we hit the end of record
         //-----------------------------------
         BinaryFileUtility.ReadEndOfRecord(reader);
         }
      #endregion IBinarySerializable

      #region IJsonReaderWriter
      /// <summary>
      /// Writes redirects and entries straight into a new top-level dictionary with no TagTypes
      /// wrapper, unlike the IDictionary overload.
      /// </summary>
      public void         Write(out JsonObject writer)
         {
         var dictionary = new Dictionary<string,JsonObject>();
         WriteDictionary(dictionary);
         writer = new JsonObject(dictionary);
         }

      /// <summary>
      /// Clears first, so a missing Redirects key leaves the count at 0. This matches
      /// WriteDictionary, which omits the key when the count is zero.
      /// </summary>
      public void         Read(JsonObject reader)
         {
         Clear();
         ReadDictionary(reader.DictionaryObject);
         }
      #endregion IJsonReaderWriter


      #region IJsonWriter
      /// <summary>
      /// Nests the output under the TagTypes key of the supplied writer.
      /// </summary>
      public override void   Write(IDictionary<string,JsonObject> writer)
         {
         IDictionary<string,JsonObject> dictionary = JsonObject.GetJsonDictionaryForWriting(writer, JsonKeyTagTypes);
         WriteDictionary(dictionary);
         }

      private void WriteDictionary(IDictionary<string,JsonObject> writer)
         {
         // Written only when positive, so readers must treat an absent key as zero.
         if (0 < _countRedirects) writer[JsonKeyRedirects] = new JsonObject((long)_countRedirects);

         foreach (var item in _dictionaryTagTypes)
            {
            item.Value.Write(writer);
            }
         }
      #endregion IJsonWriter


      #region IJsonReader
      /// <summary>
      /// Unlike Read(JsonObject) this does not call Clear, so existing entries stay unless the
      /// input has the same key.
      /// </summary>
      public override void   Read(IDictionary<string,JsonObject> reader)
         {
         IDictionary<string,JsonObject> dictionary = JsonObject.GetJsonDictionaryForReading(reader, JsonKeyTagTypes);
         ReadDictionary(dictionary);
         }

      /// <summary>
      /// A null or empty dictionary changes nothing.
      /// </summary>
      private void ReadDictionary(IDictionary<string,JsonObject> reader)
         {
         if ((reader != null) && (0 < reader.Count))
            {
            JsonObject jsonObject;
            if (reader.TryGetValue(JsonKeyRedirects, out jsonObject)) _countRedirects = MathUtility.ValidateShort(jsonObject.IntegerObject);
            // Any key that does not parse as a byte is skipped, which includes the Redirects key
            // read just above.
            foreach (var item in reader)
               {
               byte tagTypeValue;
               // Keys are read as byte tag-type ids, e.g. key "3" becomes (AvailableTagType)3. A
               // later entry with the same id replaces an earlier one.
               if (byte.TryParse(item.Key, out tagTypeValue))
                  {
                  SyntheticNodeTagTypeData tagType = new SyntheticNodeTagTypeData((AvailableTagType)tagTypeValue);

                  tagType.ReadDictionary(item.Value.DictionaryObject);

                  //-------------------------------
                  // succeed or fail, add to the dictionary
                  //-------------------------------
                  _dictionaryTagTypes[tagType.TagTypeId] = tagType;
                  }
               }
            }
         }
      #endregion IJsonReader

      #region IXmlWriter
      public override void    Write(XmlNode        parent,
                                    XmlDocument    document)
         {
         XmlNode nodeTagTypes = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyTagTypes);

         WriteChildren(nodeTagTypes, document);
         }

      /// <summary>
      /// Writes redirects (only when positive) and then one child per tag type in key order;
      /// ReadChildren expects this layout.
      /// </summary>
      public void             WriteChildren(XmlNode      nodeTagTypes,
                                            XmlDocument  document)
         {
         if (0 < _countRedirects) XmlUtility.GetXmlNodeForWritingValue(nodeTagTypes, document, JsonKeyRedirects, _countRedirects);
         foreach (var item in _dictionaryTagTypes)
            {
            item.Value.Write(nodeTagTypes, document);
            }
         }
      #endregion IXmlWriter

      #region IXmlReader
      /// <summary>
      /// Clears before reading, so a missing TagTypes node leaves an empty dictionary with zero
      /// redirects.
      /// </summary>
      public override void    Read(XmlNode parent)
         {
         Clear();
         XmlNode nodeTagTypes = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTagTypes);
         if (nodeTagTypes != null) ReadChildren(nodeTagTypes);
         }

      public void             ReadChildren(XmlNode nodeTagTypes)
         {
         XmlNode nodeRedirect = nodeTagTypes.SelectSingleNode(JsonKeyRedirects);
         if (nodeRedirect != null) _countRedirects = XmlUtility.GetXmlNodeShort(nodeRedirect);
         // Each TagType child is read on its own, and entries are keyed by the id the child itself
         // carries. A duplicate id overwrites the earlier entry.
         XmlNodeList nodeTagTypeList = nodeTagTypes.SelectNodes("TagType");
         int count = nodeTagTypeList.Count;
         if (0 < count)
            {
            SyntheticNodeTagTypeData tagType;
            for (int i=0; i<count; i++)
               {
               nodeRedirect = nodeTagTypeList[i];
               tagType = new SyntheticNodeTagTypeData();
               tagType.ReadNode(nodeRedirect);
               _dictionaryTagTypes[tagType.TagTypeId] = tagType;
               }
            }
         }
      #endregion IXmlReader


      /// <summary>
      /// Builds an HTML key/value table: Count, Redirects only when positive, then the entries
      /// formatted for the requested monitor format.
      /// </summary>
      public override string  GetMonitorContent(MonitorFormat  format)
         {
         var hw = new HtmlWriter();
         hw.TableKeyValueRecord("Count", Count);
         if (0 < _countRedirects) hw.TableKeyValueRecord(JsonKeyRedirects, _countRedirects);
         hw.TableKeyValueRecord("Data", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _dictionaryTagTypes));
         return hw.ToString();
         }

      #region IEquatable<SyntheticNodeTagTypeDictionary>
      /// <summary>
      /// Requires equal base data, redirect counts and entry counts. Because the counts match and
      /// keys are unique, finding every key of this dictionary in other proves both hold the same
      /// key set.
      /// </summary>
      public bool      Equals(SyntheticNodeTagTypeDictionary other)
         {
         if (base.Equals(other) && 
             _countRedirects.Equals(other._countRedirects) &&
            Count.Equals(other.Count)) 
            {
            int count = Count;
            if (0 < count)
               {
               foreach (var item in _dictionaryTagTypes)
                  {
                  SyntheticNodeTagTypeData tagType;
                  if (!other._dictionaryTagTypes.TryGetValue(item.Key, out tagType)) return false;
                  // The comparison runs on other's entry against this one's.
                  if (!tagType.Equals(item.Value)) return false;
                  }
               }
            return true;
            }
         return false;
         }
      #endregion IEquatable<SyntheticNodeTagTypeDictionary>


      #region IRandomize
      /// <summary>
      /// Should only be used with unit tests!
      /// </summary>
      public void      Randomize(IDictionary<string,RandomizeParameter> parameters)
         {
         // Sets the version, fills the dictionary with a count drawn from RandomizeCount (default
         // bounds 1 and 5), then draws the redirect count (default bounds 0 and 20).
         Version = parameters.RandomByte(RandomizeVersion);
         _dictionaryTagTypes.RandomizeDictionary<AvailableTagType,SyntheticNodeTagTypeData>(parameters, parameters.RandomInt(RandomizeCount));
         _countRedirects = parameters.RandomShort(RandomizeCountRedirects);
         }
      #endregion IRandomize

      /// <summary>
      /// The redirects metric is answered from the dictionary-wide count whatever tagTypeId is. Any
      /// other metric goes to the matching entry, and false is returned when that entry is absent
      /// or does not handle the metric.
      /// </summary>
      public bool      AggregateMeasurement(IMeasurement                  measurement,
                                            AvailablePartitionTestReportMetricType   metricType,
                                            int                                      tagTypeId,
                                            ReportAggregationHelperData              helperData)
         {
         bool ret = false;
         if (metricType == AvailablePartitionTestReportMetricType.SynthNodeCountRedirects)
            {
            measurement.Aggregate(_countRedirects);
            ret = true;
            }
         else
            {
            SyntheticNodeTagTypeData tagType;
            if (_dictionaryTagTypes.TryGetValue((AvailableTagType)tagTypeId, out tagType)) ret = tagType.AggregateMeasurement(measurement, metricType, helperData);
            }
         return ret;
         }

      /// <summary>
      /// clear the redirect count and the dictionary of tag types
      /// </summary>
      public void      Clear()
         {
         // Used by the JSON and XML readers so that loaded state replaces old state rather than
         // merging with it.
         _countRedirects = 0;
         _dictionaryTagTypes.Clear();
         }

      /// <summary>
      /// Adds the metric's redirect URLs to the dictionary total, then adds the metric to the entry
      /// for tagTypeId, creating that entry if capacity allows. Example: with 64 entries present
      /// and no entry for id 0, a metric for a new id 7 creates entry 0 and is counted there; if 0
      /// already exists, it is added to entry 0.
      /// </summary>
      public void      Add(AvailableTagType           tagTypeId,
                           SyntheticNodeWaterfallMetric     metric)
         {
         _countRedirects += metric.CountRedirectUrls;

         SyntheticNodeTagTypeData tagType;
         if (!_dictionaryTagTypes.TryGetValue(tagTypeId, out tagType))
            {
            if ((MaxTagTypes > _dictionaryTagTypes.Count) || ((int)tagTypeId == ReservedOtherTagTypeId))
               {
               tagType = new SyntheticNodeTagTypeData(tagTypeId);
               _dictionaryTagTypes.Add(tagTypeId, tagType);
               }
            else
               {
               // The recursive call also adds CountRedirectUrls to _countRedirects, so they are
               // taken back out here. It cannot recurse again, because the reserved id always
               // passes the limit check.
               _countRedirects -= metric.CountRedirectUrls;
               Add(ReservedOtherTagTypeId, metric);
               }
            }
         // tagType stays null when the metric was passed to the reserved id, which prevents a
         // second add to any entry.
         if (tagType != null) tagType.Add(metric);
         }

      /// <summary>
      /// Adds the given instance itself, not a copy, only when its id is absent and the capacity
      /// test passes. An existing entry is never replaced, and false tells the caller the instance
      /// was not stored.
      /// </summary>
      internal bool Add(SyntheticNodeTagTypeData tagType)
         {
         AvailableTagType tagTypeId = tagType.TagTypeId;
         SyntheticNodeTagTypeData tempTagType;
         bool ret = (!_dictionaryTagTypes.TryGetValue(tagTypeId, out tempTagType)) && ((MaxTagTypes > _dictionaryTagTypes.Count) || (tagTypeId.Equals(ReservedOtherTagTypeId)));
         if (ret) _dictionaryTagTypes.Add(tagTypeId, tagType);
         return ret;
         }

      /// <summary>
      /// add a SyntheticNodeTagTypeDictionary to this object
      /// </summary>
      public void      Aggregate(SyntheticNodeTagTypeDictionary     other)
         {
         // Merges other into this dictionary. Missing ids get a copy of other's entry, and
         // existing ids aggregate in place. No MaxTagTypes check is made here, so Count can grow
         // past 64.
         _countRedirects += other._countRedirects;

         SyntheticNodeTagTypeData tagType; 
         foreach (var item in other._dictionaryTagTypes)
            {
            if (!_dictionaryTagTypes.TryGetValue(item.Key, out tagType)) _dictionaryTagTypes.Add(item.Key, new SyntheticNodeTagTypeData(item.Value));
            else tagType.Aggregate(item.Value);
            }
         }

      /// <summary>
      /// Every entry is finalized first. With a positive docCompleteTimeMSec, one impact list is
      /// then created, filled by every entry through PrepareImpact (no threshold), and finalized
      /// once all entries have contributed. Zero or negative values skip impact entirely.
      /// </summary>
      public void      FinalizeResults(int docCompleteTimeMSec)
         {
         foreach (var item in _dictionaryTagTypes)
            {
            item.Value.FinalizeResults();
            }

         if (0 < docCompleteTimeMSec)
            {
            //-------------------------------------
            // create the IMPACT data
            //-------------------------------------
            IList<BaseZoneData.ImpactData> impactDataList = BaseZoneData.ImpactData.CreateImpactData(ref docCompleteTimeMSec);
            foreach (var item in _dictionaryTagTypes)
               {
               item.Value.PrepareImpact(impactDataList, applyThreshold: false);
               }
            //-------------------------------------
            // finalize the impact data
            //-------------------------------------
            BaseZoneData.ImpactData.FinalizeImpactData(impactDataList);
            }
         }
      }
   }
