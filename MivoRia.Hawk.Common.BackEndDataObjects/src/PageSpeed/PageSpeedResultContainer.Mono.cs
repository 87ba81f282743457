using System; // For ArgumentOutOfRangeException
using System.Collections.Generic; // For List, Dictionary
using System.Diagnostics.CodeAnalysis; // For SuppressMessage
using System.Globalization; // For CultureInfo
using System.IO; // For BinaryReader, BinaryWriter
using System.Runtime.Serialization; // For Serializable, DataContract, DataMember
using System.Text; // For StringBuilder
using MivoRia.Common.Core.IO; // For BaseBinaryData
using MivoRia.Common.Core.Randomize; // For IRandomize, RandomizeParameter, RandomizeUtility
using MivoRia.Common.Core.Utility; // For StringUtility
using MivoRia.Common.Core.Web; // For HtmlWriter
using MivoRia.Common.Interfaces.Core; // For MonitorFormat
using MivoRia.Hawk.Common.Interfaces.DataObjects; // For AvailablePageSpeedRule
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode; // For SyntheticNodeUtility

// <summary>
// This file defines PageSpeedResultResult classes that are used in the DB
// and the XMLs.
//
// Change API version!!!!!
// </summary>

namespace MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed {

   /// <summary>
   /// Defines a container of PageSpeed results per rule.
   /// </summary>
   [Serializable]
   [DataContract]
   [SuppressMessage("Microsoft.Design", "CA1036")]
   public class PageSpeedResultContainer : BaseVersionedData, ICloneable, IComparable<PageSpeedResultContainer>, IEquatable<PageSpeedResultContainer>, IJsonReaderWriter, IRandomize {

      /// <summary>
      /// API version
      /// </summary>
      public const byte CurrentVersionValue = 1;

      #region Versioning

      /// <summary>
      /// Returns a Random parameter by version.
      /// </summary>
      private static readonly RandomizeParameter RandomizeVersion =
         new RandomizeParameter("PageSpeedResultContainer.Version", CurrentVersionValue);

      /// <summary>
      /// The class name.
      /// </summary>
      public const string ClassName = "PageSpeedResultContainer";

      /// <summary>
      /// Randomize key for version.
      /// </summary>
      public const string RandomizeVersionKey = "PageSpeedResultContainer.Version";

      /// <summary>
      /// Read and Write file + list implementation depending on the version.
      /// </summary>
      public override byte CurrentVersion {
         get {
            return CurrentVersionValue;
         }
      }

      #endregion

      #region Calculated members

      /// <summary>
      /// Get the number of results per this rule if any.
      /// </summary>
      public int CountResults {
         get {
            if (_listResults == null) {
               return 0;
            }

            return _listResults.Count;
         }
      }

      /// <summary>
      /// Get the number of Result Indexes per this rule if any.
      /// </summary>
      public int CountResourceIndexes {
         get {
            Int32 totalIndexes = 0;

            Int32 count = CountResults;

            if (0 < count) {
               for (int i = 0; i < count; i++) {
                  totalIndexes += _listResults[i].CountResourceIndexes;
               }
            }

            return totalIndexes;
         }
      }

      #endregion

      #region Serialized members

      /// <summary>
      /// result per one or more Hawk page.
      /// </summary>
      [DataMember]
      [SuppressMessage("Microsoft.Design", "CA1002")]
      [SuppressMessage("Microsoft.Usage", "CA2227")]
      public List<PageSpeedResult> ListResults {
         get {
            return _listResults;
         }
         set {
            _listResults = value;
         }
      }

      /// <summary>
      /// PageSpeed rule type.
      /// </summary>
      [DataMember]
      public AvailablePageSpeedRule PageSpeedRule {
         get {
            return _pageSpeedRule;
         }
         set {
            _pageSpeedRule = value;
         }
      }

      /// <summary>
      /// PageSpeed score.
      /// </summary>
      [DataMember]
      public byte? Score {
         get {
            return _score;
         }
         set {
            _score = value;
         }
      }

      #endregion

      #region Constructor

      /// <summary>
      /// Constructor
      /// </summary>
      public PageSpeedResultContainer() {
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="pageSpeedRule">The relative rule</param>
      public PageSpeedResultContainer(AvailablePageSpeedRule pageSpeedRule) {
         _pageSpeedRule = pageSpeedRule;
      }

      /// <summary>
      /// Copy constructor
      /// </summary>
      /// <param name="copyFrom">To copy from</param>
      public PageSpeedResultContainer(PageSpeedResultContainer copyFrom)
         : base(copyFrom)
      {
         _pageSpeedRule = copyFrom._pageSpeedRule;
         _score = copyFrom._score;

         if (0 < copyFrom.CountResults) {
            _listResults = new List<PageSpeedResult>(Math.Max(1, copyFrom._listResults.Count));
            foreach (PageSpeedResult result in copyFrom._listResults) {
               _listResults.Add(new PageSpeedResult(result));
            }
         }
      }

      #endregion

      #region Versioning

      /// <summary>
      /// Returns version appropriate version dictionary.
      /// </summary>
      /// <param name="version">The wanted version</param>
      /// <param name="parameters">The incoming parameters</param>
      /// <returns>The incoming parameters+version</returns>
      public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
         return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
      }

      #endregion

      #region ICloneable

      /// <summary>
      /// Clones this instance.
      /// </summary>
      public object Clone() {
         return new PageSpeedResultContainer(this);
      }

      #endregion

      #region IComparable

      /// <summary>
      /// Compares two instances
      /// </summary>
      /// <param name="other">The object to compare with</param>
      /// <returns>An integer that indicates the relation of the current instance to the 
      /// parameter object</returns>
      public int CompareTo(PageSpeedResultContainer other) {
         // A missing score sorts below any score: (null, 80) gives -1 and (90, 80) gives 1. When
         // both are missing the comparison moves on to the next key.
         Int32 res = _score.HasValue && other._score.HasValue ? _score.Value.CompareTo(other._score.Value) :
            _score.HasValue ? 1 :
            other._score.HasValue ? -1 :
            0;

         if (0 == res) {
            // Arguments are reversed for result counts and resource index counts, so more results
            // sort first: 3 results before 1 when scores tie.
            res = other.CountResults.CompareTo(CountResults);

            if (0 == res) {
               // When the other side has no results the index totals are both 0 after the counts
               // match, so that step is skipped.
               if (0 < other.CountResults) {
                  res = other.CountResourceIndexes.CompareTo(CountResourceIndexes);
               }

               if (0 == res) {
                  // The last tie-break is the rule's enum name, ignoring case, so the order stays
                  // stable for equal scores and counts.
                  res = string.Compare(_pageSpeedRule.ToString(), other._pageSpeedRule.ToString(), StringComparison.OrdinalIgnoreCase);
               }
            }
         }

         return res;
      }

      /// <summary>
      /// Converts the numeric value of this instance to its equivalent string representation.
      /// </summary>
      /// <returns></returns>
      public override string ToString() {
         StringBuilder sb = new StringBuilder();

         // Score is right-aligned to width 3, e.g. " 85=RuleName" or " NA=RuleName" when missing.
         sb.AppendFormat(CultureInfo.InvariantCulture, "{0,3}={1}",
            _score.HasValue ? _score.Value.ToString(CultureInfo.InvariantCulture) : "NA",
            _pageSpeedRule);

         Int32 result = CountResults;

         if (0 < result) {
            sb.AppendFormat(CultureInfo.InvariantCulture, " ({0}", result);

            Int32 indexes = CountResourceIndexes;

            // The index total is shown only when it differs from the result count, e.g. "(2:5)"
            // for 2 results with 5 indexes, but "(3)" for 3 results with 3 indexes.
            if (result != indexes) {
               sb.AppendFormat(CultureInfo.InvariantCulture, ":{0}", indexes);
            }

            if (SyntheticNodeUtility.ShowPageSpeedDetails && 0 < indexes) {
               sb.Append(" - ");

               PageSpeedResult hostResult;

               int count = 0;
               bool overrun = false;
               for (int i = 0; i < result && !overrun; i++) {
                  hostResult = _listResults[i];

                  for (int j = 0; j < hostResult.CountResourceIndexes; j++) {
                     // At most MaxPageSpeedResourceIndexesToDisplay indexes are listed; the next
                     // one prints "..." and the outer loop stops through overrun.
                     if (count++ < SyntheticNodeUtility.MaxPageSpeedResourceIndexesToDisplay) {
                        if (1 < count) {
                           sb.Append(',');
                        }

                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0}",
                           hostResult.ListResourceIndexes[j]);
                     } else {
                        sb.Append("...");
                        overrun = true;
                        break;
                     }
                  }
               }
            }

            sb.Append(')');
         }

         return sb.ToString();
      }

      #endregion

      #region IFileData

      /// <summary>
      /// Write the content to the given File.
      /// </summary>
      /// <param name="writer">binaryWriter to use</param>
      public override void Write(BinaryWriter writer) {
         base.Write(writer);

         // The rule is written as one byte, so enum values must stay within 0..255 to survive a
         // round trip.
         writer.Write((byte)_pageSpeedRule);
         // The score's nullable state is written as well, so a missing score reads back as null
         // and not as 0.
         BinaryFileUtility.WriteNullable(writer, _score);
         BinaryFileUtility.WriteCollection2(writer, _listResults);

         BinaryFileUtility.WriteEndOfRecord(writer);
      }

      /// <summary>
      /// Convert the content to the given JSON
      /// </summary>
      /// <param name="writer">JsonObject to use, filled upon return</param>
      public void Write(out JsonObject writer) {
         // Four JSON slots in fixed order: version, rule as int, score or null, results list. Read
         // depends on this order.
         List<JsonObject> list = new List<JsonObject>(JsonSize);

         list.Add(new JsonObject(Version));
         list.Add(new JsonObject((int)_pageSpeedRule));

         if (_score.HasValue) {
            list.Add(new JsonObject(_score.Value));
         } else {
            list.Add(JsonObject.Null);
         }

         list.Add(JsonObject.ConvertListToJsonObject(_listResults));

         writer = new JsonObject(list);
      }

      /// <summary>
      /// Read the content to the given File.
      /// </summary>
      /// <param name="reader">The reader to use.</param>
      public override void Read(BinaryReader reader) {
         base.Read(reader);

         // The byte is cast straight to the enum; an unknown value is kept as a plain number and
         // not checked.
         _pageSpeedRule = (AvailablePageSpeedRule)reader.ReadByte();
         BinaryFileUtility.ReadNullable(reader, out _score);
         // The list is read through ref, so _listResults can be replaced or set to null by the
         // utility.
         BinaryFileUtility.ReadList2(reader, ref _listResults);

         BinaryFileUtility.ReadEndOfRecord(reader);
      }

      /// <summary>
      /// Convert the content from the given JSON
      /// </summary>
      /// <param name="reader">JsonObject to use</param>
      public void Read(JsonObject reader) {
         reader.ValidateArray(JsonSizeV1);

         IList<JsonObject> readerArray = reader.ArrayObject;

         Int32 index = 0;

         // Clear resets score to null, so a non-integer score slot such as JSON null leaves it
         // missing.
         Clear();

         Version = (Byte)readerArray[index++].IntegerObject;

         _pageSpeedRule = (AvailablePageSpeedRule)(Int32)(readerArray[index++].IntegerObject);

         JsonObject jsonScore = readerArray[index++];

         // Only an integer marks a present score; any other slot type leaves _score null.
         if (jsonScore.IsInteger) {
            _score = (Byte)jsonScore.IntegerObject;
         }

         JsonObject.ConvertJsonObjectToList(readerArray[index++], ref _listResults);
      }

      #endregion

      #region IComparable

      /// <summary>
      /// Compares two instances
      /// </summary>
      /// <param name="other">The object to compare with</param>
      public bool Equals(PageSpeedResultContainer other) {
         // Result counts are compared before the loop, so indexing other._listResults by this
         // count cannot run past its end.
         bool res = base.Equals(other) &&
            _pageSpeedRule.Equals(other._pageSpeedRule) &&
            ObjectUtility.Equals(_score, other._score) &&
            CountResults.Equals(other.CountResults);

         int count = CountResults;
         int i = 0;

         if (res && 0 < count) {
            for (i = 0; i < count; i++) {
               res = _listResults[i].Equals(other._listResults[i]);
               if (!res) {
                  break;
               }
            }
         }

         return res;
      }

      #endregion

      #region IRandomize

      /// <summary>
      /// Randomizes the value for Tests.
      /// </summary>
      /// <param name="parameters">Parameters for randomizing</param>
      public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
         // Clear first: when there is no score, or the score is 100, the results list stays empty.
         Clear();

         Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
         // Rule values are drawn from 1..19 only.
         _pageSpeedRule = (AvailablePageSpeedRule)RandomizeUtility.RandomByte(parameters, RandomizePageSpeedRule);

         // The has-score parameter holds nine 1s and one 0, so about 9 of 10 random containers get
         // a score.
         if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasScore)) {
            _score = RandomizeUtility.RandomByte(parameters, RandomizeScore);

            // The suggestions are only important if not perfect
            if (_score.Value < 100) {
               RandomizeUtility.RandomizeList(ref _listResults, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountResults), true);
            }
         }
      }

      #endregion

      /// <summary>
      /// Return header in HTML form.
      /// </summary>
      /// <param name="format">In which context to use.</param>
      public override string GetMonitorHeader(MonitorFormat format) {
         HtmlWriter writer = new HtmlWriter();

         writer.Table()
            .Tr()
               .Th("Score")
               .Th("Rule")
               .Th("Results")
               .Th("Resources")
            .TrEnd();

         return writer.ToString();
      }

      /// <summary>
      /// Return content of Monitor in HTML form.
      /// </summary>
      /// <param name="format">In which context to use.</param>
      public override string GetMonitorContent(MonitorFormat format) {
         HtmlWriter writer = new HtmlWriter();

         Int32 result = CountResults;

         writer.Tr()
            .Td(_score.HasValue ? _score.Value.ToString(CultureInfo.InvariantCulture) : "NA")
            .Td(_pageSpeedRule)
            .Td(0 < result ? result.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(CountResourceIndexesInfo ?? "&nbsp;")
         .TrEnd();

         return writer.ToString();
      }

      /// <summary>
      /// Validates the version of this instance and of its results.
      /// </summary>
      public override void ValidateVersion() {
         base.ValidateVersion();

         // Each contained result is validated as well as the container.
         BinaryFileUtility.ValidateListVersion(_listResults);
      }

      /// <summary>
      /// Clears all values.
      /// </summary>
      public void Clear() {
         _score = null;

         // The list may be null until a result is created; when it exists, Clear empties it in
         // place.
         if (_listResults != null) {
            _listResults.Clear();
         }
      }

      /// <summary>
      /// Creates a new result to be added to the list.
      /// </summary>
      public PageSpeedResult CreateNewResult() {
         PageSpeedResult res = null;

         // Results stop at 65535; past that null is returned, so callers must check for null.
         if (UInt16.MaxValue > CountResults) {
            if (_listResults == null) {
               _listResults = new List<PageSpeedResult>();
            }

            res = new PageSpeedResult();
            
            _listResults.Add(res);
         }

         return res;
      }

      /// <summary>
      /// Creates a new result to be added to the list.
      /// </summary>
      public PageSpeedResult CreateNewResult(PageSpeedResource resource) {
         // Goes through the waterfall-index overload, so a resource already seen gets no new
         // result; the resource must not be null.
         return CreateNewResult(resource.TestWaterfallItemIndex);
      }

      /// <summary>
      /// Get the # of waterfall indexes, in comma seperated list.
      /// </summary>
      public string CountResourceIndexesInfo {
         get {
            StringBuilder sb = null;
            Int32 count = CountResults;

            if (0 < count) {
               sb = new StringBuilder(); 
               PageSpeedResult result;

               Int32 resourceIndexesCount = 0;
               Int32 countIndexes = 0;

               for (Int32 i = 0; i < count; i++) {
                  result = _listResults[i];
                  resourceIndexesCount = result.CountResourceIndexes;

                  for (Int32 j = 0; j < resourceIndexesCount; j++) {
                     if (0 < sb.Length) {
                        sb.Append(',');
                     }

                     sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", result.ListResourceIndexes[j]);
                  }

                  countIndexes += resourceIndexesCount;
               }
 
               if (0 < countIndexes) {
                  // The total goes first, e.g. indexes 4, 9 and 12 give "3 - 4,9,12"; results with
                  // no indexes give null instead of an empty string.
                  sb.Insert(0, String.Format(CultureInfo.InvariantCulture, "{0} - ", countIndexes));
               } else {
                  sb = null;
               }
            }

            if (sb == null) {
               return null;
            }

            return sb.ToString();
         }
      }

      /// <summary>
      /// Total object size in bytes while converting to JSON
      /// </summary>
      [SuppressMessage("Microsoft.Naming", "CA1704")]
      [SuppressMessage("Microsoft.Performance", "CA1822")]
      public int JsonSize {
         get {
            return JsonSizeV1;
         }
      }

      #region Internal Members

      /// <summary>
      /// Creates a new result to be added to the list.
      /// </summary>
      /// <param name="waterfallIndex">To use</param>
      public PageSpeedResult CreateNewResult(UInt16 waterfallIndex) {
         PageSpeedResult res = null;

         if (UInt16.MaxValue > CountResults) {
            // This dictionary is not copied, serialized or reset by Clear, so duplicate checks
            // apply only to results added through this overload on this instance.
            if (_dictionaryWaterfallIndexes == null) {
               _dictionaryWaterfallIndexes = new Dictionary<UInt16, Boolean>();
            }

            Boolean dummy;

            // Prevent being added multiple times for the same resource
            if (!_dictionaryWaterfallIndexes.TryGetValue(waterfallIndex, out dummy)) {
               // Only the key matters; the value added is always false.
               _dictionaryWaterfallIndexes.Add(waterfallIndex, dummy);

               if (_listResults == null) {
                  _listResults = new List<PageSpeedResult>();
               }

               res = new PageSpeedResult();
               res.AddResourceIndex(waterfallIndex);

               _listResults.Add(res);
            }
         }

         // Returns null for an index already seen, as well as when the result limit is reached.
         return res;
      }

      /// <summary>
      /// The selected rule for this PageSpeed result
      /// </summary>
      private AvailablePageSpeedRule _pageSpeedRule;

      /// <summary>
      /// PageSpeed score.
      /// </summary>
      private byte? _score;

      /// <summary>
      /// Results per page.
      /// </summary>
      private List<PageSpeedResult> _listResults;

      /// <summary>
      /// Returns a Random parameter by PageSpeedRule.
      /// </summary>
      private static readonly RandomizeParameter RandomizePageSpeedRule =
         new RandomizeParameter("PageSpeedResultContainer.PageSpeedRule", 1, 19);

      /// <summary>
      /// Randomize key for PageSpeed Rule parameter.
      /// </summary>
      public const string RandomizePageSpeedRuleKey = "PageSpeedResultContainer.PageSpeedRule";

      /// <summary>
      /// Returns a Random parameter by Count Results.
      /// </summary>
      private static readonly RandomizeParameter RandomizeCountResults =
         new RandomizeParameter("PageSpeedResultContainer.CountResults", 0, 3);

      /// <summary>
      /// Randomize key for Count Results parameter.
      /// </summary>
      public const string RandomizeCountResultsKey = "PageSpeedResultContainer.CountResults";

      /// <summary>
      /// Returns a Random parameter by Score.
      /// </summary>
      private static readonly RandomizeParameter RandomizeScore =
         new RandomizeParameter("PageSpeedResultContainer.Score", 0, 100);

      /// <summary>
      /// Randomize key for Score parameter.
      /// </summary>
      public const string RandomizeScoreKey = "PageSpeedResultContainer.Score";

      /// <summary>
      /// Returns a Random parameter by Has Score.
      /// </summary>
      private static readonly RandomizeParameter RandomizeHasScore =
         new RandomizeParameter("PageSpeedResultContainer.HasScore", 1, 1, 1, 1, 1, 1, 1, 1, 1, 0);

      /// <summary>
      /// Randomize key for HasScore parameter.
      /// </summary>
      public const string RandomizeHasScoreKey = "PageSpeedResultContainer.HasScore";

      /// <summary>
      /// Used to only "cache" previously seen resources indexes. Used as an optimization during data creation prior 
      /// serialization . Not to be serialized.
      /// </summary>
      private Dictionary<UInt16, bool> _dictionaryWaterfallIndexes;

      #region JSON Size

      /// <summary>
      /// JSON Size for V1
      /// </summary>
      private const Int32 JsonSizeV1 = 4;

      #endregion

      #endregion
   }
}
